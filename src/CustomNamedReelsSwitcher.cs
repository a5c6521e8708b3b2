/*
 * Switches the machine to a named reel set for free spins chosen from an option. Picking an option
 * on the free spins start screen looks up its reel name and free spin count, sets the free spins
 * and arms the special reels. Before each final board generation the armed name is pushed to the
 * symbol collection manager. Both before and after generation, the reels are disarmed once the
 * model is no longer free spinning or holding won free spins.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CustomNamedReelsSwitcher : CustomMechanics {
  [System.Serializable]
  public class NamedReels {
    public string _option;
    public string _reelsName;
    public int _freeSpinsCount;
  }
  
  public List<NamedReels> _optionToReels = new List<NamedReels>();

  private bool _useSpecialReels;
  private string _specialReelsName;
  private SymbolCollectionManagerModel _scmm;

  protected override void Init() {
    _scmm = _model._symbolCollectionManagerModel;
    _model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
    _model.OnAfterFinalBoardGeneration += OnAfterFinalBoardGeneration;
    // Expects a CustomFreeSpinsStartScreen on the same GameObject, and feeds it the selected
    // option's id.
    GetComponent<CustomFreeSpinsStartScreen>().OnOptionSelect += (screen, option) => SetOption(option._pickOptionId);
  }

  public override void Unload() {
    _model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
    _model.OnAfterFinalBoardGeneration -= OnAfterFinalBoardGeneration;
    // Also clears the manager's flag, so the named reels stay off after this mechanic is unloaded.
    _scmm._useSpecialReels = false;
  }

  /// <summary>
  /// The first entry whose option matches is used. An unknown option, or an entry with an empty
  /// reel name, leaves both fields cleared and logs an error.
  /// </summary>
  public void SetOption(string option) {
    _specialReelsName = string.Empty;
    _useSpecialReels = false;

    int freeSpins = 0;
    foreach (var optionReel in _optionToReels) {
      if (optionReel._option == option) {
        _specialReelsName = optionReel._reelsName;
        freeSpins = optionReel._freeSpinsCount;
        break;
      }
    }

    if(_specialReelsName != string.Empty) {
      _useSpecialReels = true;
      _model.SetFreeSpins(freeSpins);
      if (!_model.SimulatorRunning()) {
        // Outside the simulator, the spin button is set to show the new free spin count.
        SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(freeSpins);
      }
    }
    else {
      Debug.LogError("Bad option value : " + option);
    }
  }

  /// <summary>
  /// The reel set is applied just before each final board generation, once free spinning is checked:
  /// the spin after the last free spin is a paid one, on the normal reels.
  /// </summary>
  private void OnBeforeFinalBoardGeneration() {
    OnAfterFinalBoardGeneration();
    if (_useSpecialReels) {
      _scmm._useSpecialReels = true;
      _scmm._specialReelsName = _specialReelsName;
    }
  }

  private void OnAfterFinalBoardGeneration() {
    if (!_model._isFreeSpinningOrWonFreeSpins) {
      _scmm._useSpecialReels = false;
      _useSpecialReels = false;
    }
  }
}
