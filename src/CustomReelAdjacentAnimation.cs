/*
 * Moves and rescales the slot machine's reel holder to the configured values on Awake, saving the
 * old ones, and spawns the animation prefab as a child. OnDestroy puts the saved position and
 * scale back.
 */
using UnityEngine;

public class CustomReelAdjacentAnimation : MonoBehaviour {
  public Vector3 _reelPos;
  public RunningAnimationController _animationPrefab;

  SlotMachine _slotMachine;
  Vector3 _oldPos;
  Vector3 _oldScale;
  public Vector3 _reelScaleAdjustment = Vector3.one;

	void Awake () {
    _slotMachine = SlotMachine.instance;
    _oldPos = _slotMachine._reelsHolder.localPosition;
    _slotMachine._reelsHolder.localPosition = _reelPos;

    _oldScale = _slotMachine._reelsHolder.localScale;
    _slotMachine._reelsHolder.localScale = _reelScaleAdjustment;

    FCUtils.InstantiateAsChild(_animationPrefab.transform, this.transform);
	}

  void OnDestroy() {
    _slotMachine._reelsHolder.localPosition = _oldPos;
    _slotMachine._reelsHolder.localScale = _oldScale;
  }
}
