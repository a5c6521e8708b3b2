/*
 * At reel stop, if the payline rewards mechanic triggered this spin and a clip is set, plays the
 * sound and holds the blocking sequence for two seconds. Without the mechanic, an error is logged
 * once in Awake and the handler returns straight away.
 */
using System.Collections;
using UnityEngine;

public class CustomPaylineRewardsSounds : MonoBehaviour {
  public FCSoundClip _sound;

  private CustomPaylineRewards _customPaylineRewards;
  private SlotMachine _slotMachine;

  void Awake() {
    _slotMachine = SlotMachine.instance;
    _customPaylineRewards = _slotMachine._model.GetCustomMechanics<CustomPaylineRewards>();
    if(_customPaylineRewards == null) {
      FC.Debug.LogError("CustomPaylineRewards mechanics not found.");
    }

    _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
  }

  private void OnDestroy() {
    _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
  }

  IEnumerator OnReelsStopBlocking() {
    if(_customPaylineRewards == null) {
      yield break;
    }

    if (_sound._audioClip != null && _customPaylineRewards._triggered) {
      AudioPlayer.instance.PlaySoundEffect(_sound, 0.5f);
      yield return new WaitForSeconds(2);
    }
  }
}
