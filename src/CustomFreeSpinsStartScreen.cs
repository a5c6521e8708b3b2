/*
 * Shows a full-screen selection window before free spins start, using a pick screen, a lights
 * wheel or a static screen according to _type. Awake wires the matching slot machine events and
 * mechanics. OnStartFreeSpinsBlocking runs as a coroutine that shows the chosen screen and waits
 * while it stays open. Selection callbacks store the picked option or the wheel winnings, and
 * these are applied once the window hides. End-of-free-spins handlers restore the wild skin or the
 * theme music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsStartScreen : MonoBehaviour
{
    /// <summary>
    /// Raised only for the Generic type, with this screen and the picked button, so other
    /// components can react to the choice.
    /// </summary>
    public Action<CustomFreeSpinsStartScreen, OptionPickScreenButton> OnOptionSelect;

    /// <summary>
    /// Chooses which prefab is shown and which mechanic and events are wired; None makes Awake
    /// remove this object.
    /// </summary>
    public FreeSpinSelectionType _type;
    public OptionPickScreen _pickScreenPrefab;
    public LightsWheelSelection _lightsWheelPrefab;
    public StaticFreeSpinStartScreen _staticScreenPrefab;
    public string _defaultSkinName;
    /// <summary>
    /// Seconds waited after the window hides and before it is reported hidden and destroyed;
    /// StaticScreen skips this wait.
    /// </summary>
    public float _startShowDelay = 2f;

    /// <summary>
    /// Option id picked on the Multiplier screen, used as the Hi_Wild skin name; it stays null
    /// until a pick is reported.
    /// </summary>
    private string _selectedOption;
    private FreeSpinsWithMultipliers.Multipliers _selectedMultiplier;
    private SlotMachine _slotMachine;
    private FreeSpinsWithMultipliers _freeSpinsWithMultipliers;
    private CustomFreeSpinSymbolReward _freeSpinSymbolReward;

    private void Awake()
    {
        // Without a type there is no screen to show, so the component removes itself before
        // subscribing to anything.
        if (_type == FreeSpinSelectionType.None)
        {
            FC.Debug.LogError("CustomFreeSpinsStartScreen: NO FreeSpinSelectionType SET! ABORT!");
            Destroy(gameObject);
            return;
        }

        _slotMachine = SlotMachine.instance;

        // Each type fetches only the mechanic it later writes to; a missing mechanic is only
        // logged here.
        if (_type == FreeSpinSelectionType.Multiplier)
        {
            _freeSpinsWithMultipliers = _slotMachine._model.GetCustomMechanics<FreeSpinsWithMultipliers>();
            if(_freeSpinsWithMultipliers == null)
            {
                FC.Debug.LogError("CustomFreeSpinsStartScreen: FreeSpinsWithMultipliers not set.");
            }
            // Resets the wild skin when free spins end, undoing the skin set after the pick.
            _slotMachine.OnEndFreeSpins += OnEndFreeSpinsMultiplier;
        }
        else if (_type == FreeSpinSelectionType.BonusPrize)
        {
            _freeSpinSymbolReward = _slotMachine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();
            if(_freeSpinSymbolReward == null)
            {
                FC.Debug.LogError("CustomFreeSpinsStartScreen: CustomFreeSpinSymbolReward not set.");
            }
        }
        else if (_type == FreeSpinSelectionType.StaticScreen)
        {
            // StaticScreen replays the theme music when free spins end.
            _slotMachine.OnEndFreeSpins += OnEndFreeSpinsStatic;
        }

        _slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
    }

    private void OnDestroy()
    {
        // Branches on _type the same way Awake does, so each removal matches a handler that was
        // added.
        _slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;

        if (_type == FreeSpinSelectionType.Multiplier)
        {
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpinsMultiplier;
        }
        else if (_type == FreeSpinSelectionType.StaticScreen)
        {
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpinsStatic;
        }
    }

    private IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins)
    {
        GameObject selectionScreen = null;

        // Multiplier and Generic share the pick screen and differ only in which handler receives
        // the selection.
        if (_type == FreeSpinSelectionType.Multiplier || _type == FreeSpinSelectionType.Generic)
        {
            if (_pickScreenPrefab == null)
            {
                FC.Debug.LogError("Pick screen not set.");
                yield break;
            }

            // Displays the free-spin paylines of the current spin result before the pick screen
            // opens.
            var fsPaylines = _slotMachine._model._currentSpinResultSummary._freeSpinsPaylines;
            PaylineController.instance.ShowPaylineResults(fsPaylines, false);

            OptionPickScreen ps = Instantiate(_pickScreenPrefab);

            if (_type == FreeSpinSelectionType.Multiplier)
            {
                ps.OnOptionSelect += OptionOnSelect;
            }
            else if (_type == FreeSpinSelectionType.Generic)
            {
                ps.OnOptionSelect += GenericOptionOnSelect;
            }


            selectionScreen = ps.gameObject;

            ps.Show();
        }
        else if(_type == FreeSpinSelectionType.BonusPrize)
        {
            if (_lightsWheelPrefab == null)
            {
                FC.Debug.LogError("LightsWheelSelection not set.");
                yield break;
            }
            // The callback keeps the playing source in LightsWheelSelection's static field.
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bonusEntranceBgm, 0f, 1f, (aSrc) => { LightsWheelSelection._entranceBgmSource = aSrc; });
            // Lets the entrance sound play for a second before the wheel appears.
            yield return new WaitForSeconds(1);
            LightsWheelSelection lightsWheel = Instantiate(_lightsWheelPrefab);

            selectionScreen = lightsWheel.gameObject;

            // The wheel's computed winnings reach the symbol reward mechanic through
            // OnSpinResultsCalculated.
            lightsWheel.OnSpinResultsCalculated += OnSpinResultsCalculated;

            lightsWheel.Show();
        }
        else if (_type == FreeSpinSelectionType.StaticScreen)
        {
            if(_staticScreenPrefab == null)
            {
                FC.Debug.LogError("StaticFreeSpinStartScreen not set.");
                yield break;
            }

            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bonusEntranceBgm, 0f, 1f);

            yield return new WaitForSeconds(1);

            StaticFreeSpinStartScreen staticScreen = Instantiate(_staticScreenPrefab);

            selectionScreen = staticScreen.gameObject;

            staticScreen.Show(false);
        }

        // The shown screen is tracked through its iWindow, and the loop yields once per frame
        // until Shown() turns false.
        iWindow selectionWindow = selectionScreen.GetComponent<iWindow>();
        FullScreenWindow.WindowIsShowing(selectionWindow, true);
        while (selectionWindow.Shown())
        {
            yield return 1;
        }

        // Tells the symbol reward mechanic the wheel has finished once its window closes.
        if (_type == FreeSpinSelectionType.BonusPrize)
        {
            _freeSpinSymbolReward.InvokeBonusSpinsDone();
        }

        selectionWindow.Hide();
        FullScreenWindow.WindowIsHiding(selectionWindow);

        // Applies the pick only after the window hides: the multiplier is persisted and passed to
        // the mechanic as its starting option, and the option id becomes the wild's skin.
        if (_type == FreeSpinSelectionType.Multiplier)
        {
            PersistedDataChangeInfoCustomFreeSpinsMultiplier.SetMultipliers(Brain.instance, _selectedMultiplier);

            _freeSpinsWithMultipliers.SetStartingOption(_selectedMultiplier);
            SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _selectedOption);
        }

        // Every type except StaticScreen waits _startShowDelay seconds, 2 by default, before the
        // window is reported hidden.
        if (_type != FreeSpinSelectionType.StaticScreen)
        {
            yield return new WaitForSeconds(_startShowDelay);
        }


        FullScreenWindow.WindowIsHidden(selectionWindow);
        // A new screen is instantiated each time free spins start, so it is destroyed here rather
        // than reused.
        Destroy(selectionScreen);
    }

    private void OnEndFreeSpinsMultiplier(double freeSpinPayout)
    {
        // Restores the wild skin that the pick replaced.
        SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _defaultSkinName);
    }

    private void OnEndFreeSpinsStatic(double freeSpinPayout)
    {
        // Music restarts only when the theme defines a music clip.
        if(_slotMachine._themeConfig._music != null)
        {
            MusicController.instance.PlayMusic();
        }
    }    

    private void OptionOnSelect(OptionPickScreenButton option)
    {
        // Stores the choice; OnStartFreeSpinsBlocking applies it after the pick window closes.
        _selectedOption = option._pickOptionId;
        _selectedMultiplier = option._multiplier;
    }

    private void GenericOptionOnSelect(OptionPickScreenButton option)
    {
        // Forwards the pick to external listeners; with none attached, the choice is ignored.
        if(OnOptionSelect != null)
        {
            OnOptionSelect(this, option);
        }
    }

    private void OnSpinResultsCalculated(double totalWinnings)
    {
        // Stores the wheel's total winnings as the coin reward for the symbol reward mechanic.
        _freeSpinSymbolReward._coinRewardForSymbol = totalWinnings;
    }

    private FreeSpinsWithMultipliers.Multipliers OptionToModel(string id)
    {
        switch (id)
        {
            case "white":
                return FreeSpinsWithMultipliers.Multipliers.x10x15x30;
            case "blue":
                return FreeSpinsWithMultipliers.Multipliers.x8x10x15;
            case "black":
                return FreeSpinsWithMultipliers.Multipliers.x5x8x10;
            case "red":
                return FreeSpinsWithMultipliers.Multipliers.x3x5x8;
            case "yellow":
                return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
            default:
                return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
        }
    }
}
