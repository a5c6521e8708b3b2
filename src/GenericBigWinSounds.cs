/*
 * Plays a win sound chosen by the ratio of a win to the last bet, in response to SlotMachine and
 * BigWinText events, and silences those sounds on spin reset, click or disable. Awake subscribes
 * to the events and builds two arrays. _allWinSounds holds the global ranged win sounds followed
 * by the big-win sounds. _bigWinSounds holds the machine-specific sounds, or the global big-win
 * sounds if there are none. Credit assignment draws from the combined array, while free-spin and
 * minigame endings draw from the big-win array. Play callbacks keep _playingSources current so
 * later resets can fade whatever is still sounding. SlotMachine, BigWinText and AudioPlayer
 * instances must already exist when Awake runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GenericBigWinSounds : MonoBehaviour
{
	/// <summary>
	/// _end is the inclusive upper bound of the win-to-bet ratio this clip covers. The value -1
	/// means no upper bound.
	/// </summary>
	[Serializable]
	public class RangedSound
	{
		public FCSoundClip _clip;

		public float _end = -1f;
	}

	/// <summary>
	/// When non-empty, replaces the global big-win sounds for this machine.
	/// </summary>
	public GenericBigWinSounds.RangedSound[] _machineSpecialWinSounds;

	/// <summary>
	/// Lets the credit-assign sound play even on spins that also award free spins or minigame
	/// plays.
	/// </summary>
	public bool _playSoundOnFreeSpinsAvailable;

	private SlotMachine _slotMachine;

	private BigWinText _bigWin;

	private AudioSource _bigWinMusicSource;

	private AudioSource _normalWinMusicSource;

	private GenericBigWinSounds.RangedSound[] _allWinSounds;

	private GenericBigWinSounds.RangedSound[] _bigWinSounds;

	/// <summary>
	/// Sources started by this component whose end callback has not yet run.
	/// </summary>
	private List<AudioSource> _playingSources = new List<AudioSource>();

	private void Awake()
	{
		this._slotMachine = SlotMachine.instance;
		this._bigWin = BigWinText.instance;
		this._slotMachine.OnBeforeDisable += new Action(this.OnBeforeDisable);
		this._slotMachine.OnResetForSpin += new Action(this.OnResetForSpin);
		this._slotMachine.OnBeforeCreditsAssign += new Action(this.OnBeforeCreditsAssign);
		this._slotMachine.OnEndFreeSpins += new Action<double>(this.OnEndFreeSpins);
		this._slotMachine.OnEndMinigame += new Action<MiniGameBase, TreasurePrize>(this.OnEndMinigame);
		this._bigWin.ShouldPlayBigWinSound += new Func<bool>(this.BigWinShouldPlayBigWinSound);
		this._bigWin.OnStopScoreAnimation += new Action(this.BigWinOnStopScoreAnimation);
		this._bigWin.OnUserClicked += new Action(this.BigWinOnUserClicked);
		// Order matters because lookup stops at the first covering entry. For example, a global
		// win entry with _end -1 matches every ratio, so the big-win entries appended after it
		// could never be chosen from this combined array.
		List<GenericBigWinSounds.RangedSound> list = new List<GenericBigWinSounds.RangedSound>();
		if (AudioPlayer.instance._globalAudio._rangedWinSounds != null)
		{
			list.AddRange(AudioPlayer.instance._globalAudio._rangedWinSounds);
		}
		if (this._machineSpecialWinSounds.Length != 0)
		{
			this._bigWinSounds = this._machineSpecialWinSounds;
			list.AddRange(this._machineSpecialWinSounds);
		}
		else
		{
			this._bigWinSounds = AudioPlayer.instance._globalAudio._rangedBigWinSounds;
			list.AddRange(AudioPlayer.instance._globalAudio._rangedBigWinSounds);
		}
		this._allWinSounds = list.ToArray();
	}

	private void OnDestroy()
	{
		// Removal works with fresh delegate instances because delegate equality compares target
		// and method.
		this._slotMachine.OnBeforeDisable -= new Action(this.OnBeforeDisable);
		this._slotMachine.OnResetForSpin -= new Action(this.OnResetForSpin);
		this._slotMachine.OnBeforeCreditsAssign -= new Action(this.OnBeforeCreditsAssign);
		this._slotMachine.OnEndFreeSpins -= new Action<double>(this.OnEndFreeSpins);
		this._slotMachine.OnEndMinigame -= new Action<MiniGameBase, TreasurePrize>(this.OnEndMinigame);
		this._bigWin.ShouldPlayBigWinSound -= new Func<bool>(this.BigWinShouldPlayBigWinSound);
		this._bigWin.OnStopScoreAnimation -= new Action(this.BigWinOnStopScoreAnimation);
		this._bigWin.OnUserClicked -= new Action(this.BigWinOnUserClicked);
	}

	/// <summary>
	/// Besides fading tracked sources, clears both music-source references and the list. A later
	/// end callback then only removes from an empty list.
	/// </summary>
	private void OnBeforeDisable()
	{
		if (this._bigWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(this._bigWinMusicSource, 1f, 0f, 0f, false);
			this._bigWinMusicSource = null;
		}
		if (this._normalWinMusicSource != null)
		{
			AudioPlayer.instance.FadeAudioSource(this._normalWinMusicSource, 1f, 0f, 0f, false);
			this._normalWinMusicSource = null;
		}
		foreach (AudioSource current in this._playingSources)
		{
			AudioPlayer.instance.FadeAudioSource(current, 1f, 0f, 0f, false);
		}
		this._playingSources.Clear();
	}

	/// <summary>
	/// Fades and forgets the tracked sources. The two music-source fields are left to be cleared by
	/// each sound's end callback.
	/// </summary>
	private void OnResetForSpin()
	{
		foreach (AudioSource current in this._playingSources)
		{
			AudioPlayer.instance.FadeAudioSource(current, 1f, 0f, 0f, false);
		}
		this._playingSources.Clear();
	}

	private void OnBeforeCreditsAssign()
	{
		SpinResultSummary currentSpinResultSummary = this._slotMachine._model._currentSpinResultSummary;
		// Without the flag, a sound plays only when the spin produced neither free spins nor
		// minigame plays.
		if ((currentSpinResultSummary._freeSpins == 0 && currentSpinResultSummary._minigamePlays == 0) || this._playSoundOnFreeSpinsAvailable)
		{
			// The payout is first passed through TournamentDataManager. Only a positive result
			// plays a sound, and this result is what GetRangedSound divides by the bet.
			double powerBetMultiplier = TournamentDataManager.instance.CheckPointsToCoinsGuam(currentSpinResultSummary._totalPayout);
			if (powerBetMultiplier > 0.0)
			{
				this.TryPlayRangedSound(this._allWinSounds, powerBetMultiplier, false);
			}
		}
	}

	private void OnEndFreeSpins(double winAmount)
	{
		if (winAmount > 0.0)
		{
			this.TryPlayRangedSound(this._bigWinSounds, winAmount, false);
		}
	}

	private void OnEndMinigame(MiniGameBase game, TreasurePrize prize)
	{
		if (prize == null)
		{
			return;
		}
		// The prize quantity is treated as the win amount for the ratio lookup.
		this.TryPlayRangedSound(this._bigWinSounds, (double)prize._quantity, false);
	}

	/// <summary>
	/// Answers BigWinText's ShouldPlayBigWinSound query with false in every case.
	/// </summary>
	private bool BigWinShouldPlayBigWinSound()
	{
		return false;
	}

	private void BigWinOnStopScoreAnimation()
	{
	}

	/// <summary>
	/// A click stops the tracked win sounds through the same path as a spin reset.
	/// </summary>
	private void BigWinOnUserClicked()
	{
		this.OnResetForSpin();
	}

	/// <summary>
	/// Returns true whenever a range matched, even if its clip is missing and only an error is
	/// logged. Every caller shown passes bigWin false, so it is the normal-win source field that
	/// gets set.
	/// </summary>
	private bool TryPlayRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winAmount, bool bigWin)
	{
		GenericBigWinSounds.RangedSound rangedSound = this.GetRangedSound(sounds, winAmount);
		if (rangedSound != null)
		{
			// BigWinText hears the clip length only when the persisted sounds setting is on.
			if (DataPersister.instance._data.sounds && rangedSound._clip._audioClip != null)
			{
				BigWinText.instance.NotifyBigWinSoundStarted(rangedSound._clip._audioClip.length);
			}
			if (rangedSound._clip._audioClip != null)
			{
				// The start callback records the source, lowers coin-hit volume to 0.4 and delays
				// the free-spins banner by the clip length. The end callback restores the volume
				// to 1, notifies BigWinText and forgets the source.
				AudioPlayer.instance.PlaySoundEffect(rangedSound._clip, 0f, 1f, delegate(AudioSource obj)
				{
					this._playingSources.Add(obj);
					if (bigWin)
					{
						this._bigWinMusicSource = obj;
					}
					else
					{
						this._normalWinMusicSource = obj;
					}
					SpewManager.instance._coinHitVolume = 0.4f;
					SlotMachine.instance._freeSpinsBannerShowDelay = obj.clip.length;
				}, delegate(AudioSource obj)
				{
					BigWinText.instance.NotifyBigWinSoundFinished();
					SpewManager.instance._coinHitVolume = 1f;
					if (bigWin)
					{
						this._bigWinMusicSource = null;
					}
					else
					{
						this._normalWinMusicSource = null;
					}
					this._playingSources.Remove(obj);
				}, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
			}
			else
			{
				ZENLANIX.Debug.LogError("Sound is null");
			}
			return true;
		}
		return false;
	}

	private GenericBigWinSounds.RangedSound GetRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winAmount)
	{
		// Example: a win of 500 on a bet of 50 gives a ratio of 10. Against ends 5, 20 and -1, 10
		// <= 5 fails and 10 <= 20 matches, so the second entry is chosen. A zero bet makes the
		// ratio infinite, which only a -1 entry matches.
		double num = winAmount / (double)SlotMachine.instance._model._lastBetAmount;
		GenericBigWinSounds.RangedSound[] array = sounds;
		for (int i = 0; i < array.Length; i++)
		{
			GenericBigWinSounds.RangedSound result = array[i];
			// The -1 sentinel is compared exactly, so any other negative end can match only a
			// ratio at or below it.
			if (num <= (double)result._end || result._end == -1f)
			{
				return result;
			}
		}
		return null;
	}
}
