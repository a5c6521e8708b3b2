/*
 * Moves shared UI pieces (the credit balance, the experience manager and the options button)
 * between anchor transforms in the lobby and in the slot machine. Awake subscribes to slot machine
 * and lobby events and resolves the lobby anchors by name from the top and bottom bars. Loading
 * slot machine UI adds its anchors and resolves their counterparts, and unloading removes them.
 * Entering either state reparents the pieces through PlaceInSlot, shows the matching child
 * variants of the options button and switches every registered CustomGameStateObjects. Entering
 * the slot machine also applies theme part colors and then defaults.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomUILayout : MonoBehaviour
{
    [System.Serializable]
    public class Slot
    {
        public RectTransform _slotMachine;
        public RectTransform _lobby;

        public bool isValid = true;
    }

    private Transform _vipButton;

    private Slot _slotCreditBalance = new Slot();
    private Slot _slotExpManager = new Slot();
    private Slot _slotOptions = new Slot();
    private Slot _slotJackpot = new Slot();

    private List<Transform> _slots = new List<Transform>();

    private RectTransform _optionsButton;
    private tk2dFcButtonWrapper _backButton;
    private RectTransform _expManager;
    private CreditBalance _balance;

    /// <summary>
    /// The set is static, so it is shared by every instance. Each entry is switched to the target
    /// state on every lobby or slot machine transition.
    /// </summary>
    public static HashSet<CustomGameStateObjects> _customGameStateObjects = new HashSet<CustomGameStateObjects>();

    private void Awake()
    {
        SlotMachine.instance.OnLoad += OnEnterSlotMachine;
        UiManager.instance._onLobbyShow += OnEnterLobby;
        SlotMachine.instance.AddOnUiLoadCallback(OnLoadUi);
        SlotMachine.instance.OnUnloadUi += OnUnloadUi;

        // The anchors of both bars go into one list, so a single name lookup searches them all.
        // This must happen before the LinkLobbySlot calls.
        _slots.AddRange(LobbyTopBar.instance._uiSlots);
        _slots.AddRange(LobbyBottomBar.instance._uiSlots);
        
        LinkLobbySlot(_slotCreditBalance, "credit_balance");
        LinkLobbySlot(_slotExpManager, "exp_manager");
        LinkLobbySlot(_slotJackpot, "jackpot");
        LinkLobbySlot(_slotOptions, "options");

        _vipButton = LobbyTopBar.instance._vipButton;
        _optionsButton = LobbyTopBar.instance._optionsButton as RectTransform;
        _backButton = LobbyTopBar.instance._backButton;
        _expManager = ExpManager.instance.transform as RectTransform;
        _balance = LobbyTopBar.instance._creditBalance;
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnLoad -= OnEnterSlotMachine;
        UiManager.instance._onLobbyShow -= OnEnterLobby;
        SlotMachine.instance.OnLoadUi -= OnLoadUi;
        SlotMachine.instance.OnUnloadUi -= OnUnloadUi;
    }

    private void OnUnloadUi(UiManagerSlotMachine uiManagerSlotMachine)
    {
        // Each anchor of the unloading slot machine UI is removed. List.Remove drops only the
        // first occurrence of a transform.
        for (int i = 0; i < uiManagerSlotMachine._uiSlots.Length; i++)
        {
            _slots.Remove(uiManagerSlotMachine._uiSlots[i]);
        }
    }

    private void OnLoadUi(UiManagerSlotMachine uiManagerSlotMachine)
    {
        // The lobby anchors stay in the list, so the name lookups below search both the lobby and
        // the slot machine anchors.
        _slots.AddRange(uiManagerSlotMachine._uiSlots);

        LinkSlotMachineSlot(_slotCreditBalance, "credit_balance");
        LinkSlotMachineSlot(_slotExpManager, "exp_manager");
        LinkSlotMachineSlot(_slotJackpot, "jackpot");
        LinkSlotMachineSlot(_slotOptions, "options");
    }

    private bool _prevFullLoaded;
    private void Update()
    {
        // This detects a rising edge of Brain._fullyLoaded. For values false, false, true, true on
        // successive frames, OnEnterLobby runs only on the third frame.
        if (!_prevFullLoaded && Brain._fullyLoaded)
        {
            OnEnterLobby();
        }

        _prevFullLoaded = Brain._fullyLoaded;
    }

    private void OnEnterLobby()
    {
        if (_vipButton != null)
        {
            _vipButton.gameObject.SetActive(true);
        }
        _balance.OnReParent();
        PlaceInSlot(_slotCreditBalance, _balance, inSlotMachine: false, updateAnchors: true);
        PlaceInSlot(_slotExpManager, _expManager, inSlotMachine: false, updateAnchors: true);
        // The options button keeps its own anchors because updateAnchors is false. It is only
        // reparented and its anchored position is zeroed.
        PlaceInSlot(_slotOptions, _optionsButton, inSlotMachine: false, updateAnchors: false);
        ExpManager.instance.OnReParent();
        StyleObject(_optionsButton, false);

        foreach (var customGameStateObjects in _customGameStateObjects)
        {
            customGameStateObjects.SetState(CustomGameStateObjects.TargetState.Lobby);
        }
    }

    private void OnEnterSlotMachine(SlotMachineThemeConfig themeConfig)
    {
        if (_vipButton != null)
        {
            _vipButton.gameObject.SetActive(false);
        }
        _balance.OnReParent();
        PlaceInSlot(_slotCreditBalance, _balance, inSlotMachine: true, updateAnchors: true);
        PlaceInSlot(_slotExpManager, _expManager, inSlotMachine: true, updateAnchors: true);
        PlaceInSlot(_slotOptions, _optionsButton, inSlotMachine: true, updateAnchors: false);
        ExpManager.instance.OnReParent();
        StyleObject(_optionsButton, true);

        foreach (var customGameStateObjects in _customGameStateObjects)
        {
            customGameStateObjects.SetState(CustomGameStateObjects.TargetState.SlotMachine);
        }
        
        // Each theme setting is applied and its name is recorded, so the defaults then skip those
        // groups. For example, if the theme colors "reels", the default for "reels" is not
        // applied.
        var prts = UiManagerLights.instance == null ? null : UiManagerLights.instance._customSlotMachineParts;
        if (prts != null && SlotMachine.instance._themeConfig != null && themeConfig._partsSettings != null)
        {
            List<string> excludeNames = new List<string>();

            foreach (var settings in themeConfig._partsSettings)
            {
                prts.ApplySettings(settings);
                excludeNames.Add(settings._name);
            }

            prts.ApplyDefaults(excludeNames);
        }
    }

    private void LinkLobbySlot(Slot slot, string comp)
    {
        // The searched name is built from comp, for example "options" gives "slot-options-lobby".
        // Find returns the first match or null, and the as cast also yields null for a transform
        // that is not a RectTransform.
        slot._lobby = _slots.Find(a => a.name == "slot-" + comp + "-lobby") as RectTransform;
        if (slot._lobby == null)
        {
            FC.Debug.LogError("Bad slot:lobby: " + comp);
            slot.isValid = false;
        }
    }

    private void LinkSlotMachineSlot(Slot slot, string comp)
    {
        slot._slotMachine = _slots.Find(a => a.name == "slot-" + comp + "-slotmachine") as RectTransform;
        if (slot._slotMachine == null)
        {
            FC.Debug.LogError("Bad slot:slotmachine: " + comp);
            slot.isValid = false;
        }
    }

    private void PlaceInSlot(Slot slot, MonoBehaviour component, bool inSlotMachine, bool updateAnchors)
    {
        PlaceInSlot(slot, component.transform as RectTransform, inSlotMachine, updateAnchors);
    }

    /// <summary>
    /// Once isValid is false, nothing in this class sets it back to true. A slot that failed a
    /// lookup or placement is therefore never placed again.
    /// </summary>
    private void PlaceInSlot(Slot slot, RectTransform src, bool inSlotMachine, bool updateAnchors)
    {
        RectTransform target = inSlotMachine ? slot._slotMachine : slot._lobby;

        if (src == null || target == null)
        {
            slot.isValid = false;
            return;
        }

        if (!slot.isValid)
        {
            return;
        }
        
        src.gameObject.SetActive(true);
        src.SetParent(target);
        src.anchoredPosition = Vector2.zero;
        // The moved hierarchy takes the layer of its new parent, so it is drawn on the same layer
        // as the anchor it now sits under.
        HelperMethods.ChangeLayersRecursively(src, LayerMask.LayerToName(target.gameObject.layer));
                
        if (updateAnchors)
        {
            // Zero offsets with anchors at 0 and 1 stretch the object to fill its parent exactly.
            src.anchorMin = Vector2.zero;
            src.anchorMax = Vector2.one;
            src.offsetMin = Vector2.zero;
            src.offsetMax = Vector2.zero;
        }
    }

    private void StyleObject(MonoBehaviour component, bool inSlotMachine)
    {
        StyleObject(component.transform, inSlotMachine);
    }

    /// <summary>
    /// Only direct children are toggled, by name suffix. In the slot machine, a child ending in
    /// "-slotmachine" is shown and one ending in "-lobby" is hidden; in the lobby it is the
    /// reverse. Children with neither suffix are left as they are.
    /// </summary>
    private void StyleObject(Transform tr, bool inSlotMachine)
    {
        if (tr == null)
        {
            return;    
        }
        
        for (int i = 0; i < tr.childCount; i++)
        {
            Transform child = tr.GetChild(i);

            if (child.name.EndsWith("-lobby"))
            {
                child.gameObject.SetActive(!inSlotMachine);
            }

            if (child.name.EndsWith("-slotmachine"))
            {
                child.gameObject.SetActive(inSlotMachine);
            }
        }
    }
}
