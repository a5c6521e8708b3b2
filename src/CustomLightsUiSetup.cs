/*
 * Applies this theme's visuals once ReelSpinManager reports it is set up for a machine. It applies
 * the material settings first, then sets the background, laughing head, reel animations, theme
 * colours and side cabinets through UiManagerLights. If no UiManagerLights instance exists, only
 * the materials are applied. The laughing-head animation and its sound can then play after
 * _startDelay seconds.
 */
using System;
using UnityEngine;

public class CustomLightsUiSetup : MonoBehaviour
{
    public MaterialContainer[] _materials;
    public Sprite _background;
    public GameObject _reelAnimation;
    /// <summary>
    /// One reel animation is created per entry, with the array index as its slot.
    /// </summary>
    public Vector2[] _reelAnimationPos;
    public SkeletonAnimation _laughingHead;
    public Vector2 _laughingHeadPos;
    public Vector2 _laughingHeadScale = Vector2.one;
    public static bool useReelAnimation = false;
    public static bool useLaughingHead = false;
    public bool _playLaughingHeadOnMachineLoad;
    public float _startDelay;

    public Texture2D _machineColors;
    public Texture2D _reelColors;
    public Texture2D _symbolColors;

    public UiManagerLights.Cabinet.Styles _cabinetStyle;

    private void Awake()
    {
        ReelSpinManager.instance.OnReelSpinManagerSetUpForMachine += OnReelSpinManagerSetUpForMachine;
    }

    private void OnReelSpinManagerSetUpForMachine()
    {
        for (int i = 0, size = _materials.Length; i < size; i++)
        {
            MaterialContainer mat = _materials[i];
            mat.SetMaterialSettings();
        }

        UiManagerLights uiMgr = UiManagerLights.instance;

        if(uiMgr != null)
        {
            uiMgr.SetBackground(_background);
            uiMgr.SetLaughingHead(_laughingHead == null ? null : _laughingHead.gameObject, _laughingHeadPos, _laughingHeadScale, SlotMachine.instance._themeConfig._laughingHead);
            // Sizes the animation slots before the loop fills slot i with the position at index i;
            // an empty array sets up no reel animations.
            uiMgr.SetupReelAnimations(_reelAnimationPos.Length);
            for (int i = 0; i < _reelAnimationPos.Length; i++)
            {
                uiMgr.SetReelAnimation(_reelAnimation, Vector3.one, SlotMachine.instance._themeConfig._reelAnimation, _reelAnimationPos[i], i);
            }
            uiMgr.SetThemeVfx(_machineColors, _reelColors, _symbolColors, SlotMachine.instance._themeConfig._vfxColorSecondaryReels);
            uiMgr.SetSideCabinets(_cabinetStyle);

            // The delayed call is always scheduled but plays nothing unless
            // _playLaughingHeadOnMachineLoad is set; the sound is the first clip listed for
            // ThemeLaughingHead.
            HelperMethods.CallAfterDelay(() => 
            {
                if(_playLaughingHeadOnMachineLoad)
                {
                    uiMgr.PlayLaughingHeadAnimation();
                    AudioPlayer.instance.PlaySoundEffect(ReelSpinManager.instance._audio._sfxDict[ReelSpinSFX.ThemeLaughingHead][0]);
                }
            }, _startDelay);            
        }
    }

    private void OnDestroy()
    {
        ReelSpinManager.instance.OnReelSpinManagerSetUpForMachine -= OnReelSpinManagerSetUpForMachine;
    }

    [Serializable]
    public class MaterialContainer
    {
        public Mat _material;
        public Texture _texture;
        public Vector2 _tiling = new Vector2(1, 1);
        public Vector2 _offset;

        /// <summary>
        /// The reel background is the only setting so far; it passes the texture, tiling and offset
        /// to the reel view.
        /// </summary>
        public void SetMaterialSettings()
        {
            switch (_material)
            {
                case Mat.ReelBg:
                    ReelManagerView.instance.SetReelBackground(_texture, _tiling, _offset);
                    break;
            }
        }

        public enum Mat
        {
            ReelBg,
        }
    }
}
