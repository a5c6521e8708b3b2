/*
 * Plays the reel-stop audio through ReelSpinManager each time the slot machine reports that its
 * reels have stopped. The normal delay is 0.3 seconds, and a one-shot custom delay can override
 * it. Awake also fills unassigned clips from the global voice-over pack. These are the
 * five-of-a-kind clip and the first three ranged win sounds, which take the big, mega and epic win
 * lines.
 */
using System;
using UnityEngine;

public class ReelStopSounds : MonoBehaviour
{
	public FCSoundClip _5OfAKind;

	public GenericBigWinSounds.RangedSound[] _winSounds;

	private SlotMachine _slotMachine;

	/// <summary>
	/// One-shot override: a positive value is used for the next reel stop and then reset to 0, so
	/// later stops go back to 0.3 seconds.
	/// </summary>
	public float _customDelay
	{
		get;
		set;
	}

	private void Awake()
	{
		this._customDelay = 0f;
		this._slotMachine = SlotMachine.instance;
		this._slotMachine.OnReelsStopped += new Action(this.PlayReelStopSound);
		if (this._5OfAKind._audioClip == null && AudioPlayer.instance._globalVo != null)
		{
			this._5OfAKind = AudioPlayer.instance._globalVo._lights_VO_five_of_a_kind;
		}
		for (int i = 0; i < this._winSounds.Length; i++)
		{
			if (this._winSounds[i]._clip._audioClip == null && AudioPlayer.instance._globalVo != null)
			{
				// Only indices 0, 1 and 2 have fallbacks. An unassigned clip at index 3 or above
				// stays empty.
				switch (i)
				{
				case 0:
					this._winSounds[i]._clip = AudioPlayer.instance._globalVo._lights_VO_big_win;
					break;
				case 1:
					this._winSounds[i]._clip = AudioPlayer.instance._globalVo._lights_VO_mega_win;
					break;
				case 2:
					this._winSounds[i]._clip = AudioPlayer.instance._globalVo._lights_VO_epic_win;
					break;
				}
			}
		}
	}

	private void OnDestroy()
	{
		this._slotMachine.OnReelsStopped -= new Action(this.PlayReelStopSound);
	}

	private void PlayReelStopSound()
	{
		float customDelay = 0.3f;
		if (this._customDelay > 0f)
		{
			customDelay = this._customDelay;
			this._customDelay = 0f;
		}
		ReelSpinManager.instance._audio.PlayReelStopAudio(customDelay);
	}

	private bool TryPlayRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winWager, bool bigWin)
	{
		GenericBigWinSounds.RangedSound rangedSound = this.GetRangedSound(sounds, winWager);
		if (rangedSound != null)
		{
			AudioPlayer.instance.PlaySoundEffect(rangedSound._clip, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike GenericBigWinSounds, winWager is used as given with no division by the bet, and the
	/// bound is exclusive. With _end 10, a winWager of 10 does not match and lookup moves on to the
	/// next entry.
	/// </summary>
	private GenericBigWinSounds.RangedSound GetRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winWager)
	{
		GenericBigWinSounds.RangedSound[] array = sounds;
		for (int i = 0; i < array.Length; i++)
		{
			GenericBigWinSounds.RangedSound result = array[i];
			if (winWager < (double)result._end || result._end == -1f)
			{
				return result;
			}
		}
		return null;
	}
}
