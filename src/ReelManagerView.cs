using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the reels of the machine that is loaded, one ReelController each from the reel view, hands
/// them to the ReelSpinManager, fills them with symbols once the machine has loaded, and tells the
/// slot machine as each reel stops. It answers which symbols each reel shows.
/// </summary>
public class ReelManagerView : MonoBehaviour
{
    private const string REEL_VIEW = "reel-controller";

    public static ReelManagerView instance;

    public ReelController _reelPrefab;

    private readonly List<ReelController> _reels = new List<ReelController>();
    private SlotMachine _slotMachine;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (_slotMachine != null)
        {
            _slotMachine.OnLoad -= OnSlotMachineLoad;
        }
    }

    /// <summary>
    /// Replaces the reels with new ones for this machine, under its reels holder. They get their
    /// symbols when the machine has loaded (the symbols are not loaded yet).
    /// </summary>
    public void CreateReels(SlotMachine slotMachine, ReelsConfig config)
    {
        DestroyReels();

        if (_reelPrefab == null)
        {
            _reelPrefab = Resources.Load<ReelController>(REEL_VIEW);
        }

        if (_slotMachine != null)
        {
            _slotMachine.OnLoad -= OnSlotMachineLoad;
        }
        _slotMachine = slotMachine;
        _slotMachine.OnLoad += OnSlotMachineLoad;

        for (int i = 0; i < config._NumReels; i++)
        {
            ReelController reel = Instantiate(_reelPrefab);
            reel.Init(i, config, slotMachine._reelsHolder, config._SymbolWidth, config._ReelPadding);
            reel.AddReelStoppedCallback(slotMachine.ReelHasStopped);
            _reels.Add(reel);
        }

        ReelSpinManager.instance.SetReels(_reels.ToArray());
    }

    private void OnSlotMachineLoad(SlotMachineThemeConfig themeConfig)
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].OnMachineLoad(themeConfig);
        }
    }

    private void DestroyReels()
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            if (_reels[i] != null)
            {
                _reels[i].OnMachineDisable();
                Destroy(_reels[i].gameObject);
            }
        }
        _reels.Clear();
    }

    /// <summary>
    /// The symbols the reel shows, top row first. The reel keeps the same array up to date as it
    /// spins; with copy the caller gets what it shows now, which stays as it is.
    /// </summary>
    public ReelSymbol[] GetSymbols(int reel, bool copy = true)
    {
        ReelSymbol[] symbols = _reels[reel]._symbolsVisible;
        return copy ? (ReelSymbol[])symbols.Clone() : symbols;
    }

    /// <summary>
    /// Where the reel's rows are on screen, top row first, as GetSymbols gives its symbols.
    /// </summary>
    public Vector3[] GetSymbolPositions(int reel, bool copy = true)
    {
        Vector3[] positions = _reels[reel]._symbolPositions;
        return copy ? (Vector3[])positions.Clone() : positions;
    }

    public void SetReelEdit(bool enable)
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].SetReelEdit(enable);
        }
    }

    public void UpdateReelLocks()
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].UpdateReelLock();
        }
    }

    public void SetReelBackground(Texture texture, Vector2 tiling, Vector2 offset)
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].SetReelBackground(texture, tiling, offset);
        }
    }

    public void ShowReels()
    {
        SetReelsActive(true);
    }

    public void HideReels()
    {
        SetReelsActive(false);
    }

    private void SetReelsActive(bool active)
    {
        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].gameObject.SetActive(active);
        }
    }
}
