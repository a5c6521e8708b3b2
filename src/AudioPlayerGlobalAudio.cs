/*
 * Holds the inspector-assigned clip references for global lobby, UI, coin, level-up, bonus and
 * default slot sounds, and answers two lookups over them. GetSoundForPrize maps a prize type to
 * one of the reward clips. GetVoPack picks the voice-over pack whose container matches the
 * requested VoPack value. Other components read the public fields directly; for example,
 * GenericBigWinSounds copies the two ranged win-sound arrays into its own lists at Awake.
 */
using ZENLANIX;
using System;
using UnityEngine;
using UnityEngine.Audio;

public class AudioPlayerGlobalAudio : MonoBehaviour
{
	/// <summary>
	/// None is a valid request: GetVoPack returns null for it without logging an error.
	/// </summary>
	public enum VoPack
	{
		None,
		Male,
		Female
	}

	/// <summary>
	/// One entry in _voPacks; GetVoPack matches on type and returns vo.
	/// </summary>
	[Serializable]
	public class VoPackContainer
	{
		public AudioPlayerGlobalAudio.VoPack type;

		public AudioVoPack vo;
	}

	public AudioPlayerGlobalAudio.VoPack _defaultVoPack;

	public AudioPlayerGlobalAudio.VoPackContainer[] _voPacks;

	[Header("Lobby and UI")]
	public FCSoundClip _lobbyAmbience;

	public FCMusicClip _inGameAmbience;

	public FCSoundClip _menuSlideOpenIn;

	public FCSoundClip _menuSlideClosedOut;

	public FCSoundClip _uiButtonClick;

	public FCSoundClip _themeLockedSound;

	public FCSoundClip _themeEnterSound;

	public FCSoundClip _unlockKeyHit;

	public FCSoundClip _unlockPopUp;

	public FCSoundClip _unlockMusic;

	public FCSoundClip _unlockLockSpin;

	public FCSoundClip _unlockUnlock;

	public FCSoundClip[] _starAccent;

	[Header("Coin Sounds")]
	public FCSoundClip[] _coinHit;

	public FCSoundClip _coinAccentStart;

	public FCSoundClip _coinAccentEnd;

	public FCSoundClip _coinAccentLoop;

	public FCSoundClip _coinRainSound;

	public FCSoundClip _coinBurstSound;

	public FCSoundClip _coinRainSound2;

	public FCSoundClip _coinBurstSound2;

	public FCSoundClip _diamondAccent;

	[Header("Level Up Sounds")]
	public FCMusicClip _levelUpMainMusic;

	public FCSoundClip _levelUpSecondaryMusic;

	public FCSoundClip _levelUpTrigger;

	public FCSoundClip _levelUpReward;

	[Header("Daily Bonus Sounds")]
	public FCMusicClip _dailyBonusMusic;

	public FCSoundClip _dailyBonusTrigger;

	public FCSoundClip _dailyBonusWooshFail;

	public FCSoundClip[] _dailyBonusWooshWins;

	public FCSoundClip _dailyBonusWooshTotal;

	public FCSoundClip _dailyBonusCounter;

	public FCSoundClip _dailyBonusCollect;

	[Header("Prize Sounds")]
	public FCSoundClip _rewardCoins;

	public FCSoundClip _rewardXp;

	public FCSoundClip _rewardVip;

	public FCSoundClip _rewardMaxBet;

	public FCSoundClip _rewardKey;

	[Header("Default Slot Machine Sounds")]
	public FCSoundClip[] _defaultReelSpinLoops;

	public FCSoundClip _defaultReelStart;

	public FCSoundClip _defaultReelStop;

	public FCSoundClip _defaultSuspenseSound;

	public FCSoundClip _defaultExpandingWildSound;

	public FCSoundClip[] _defaultBonusSymbolHits;

	public FCSoundClip[] _defaultScatterSymbolHits;

	public FCSoundClip _defaultWildSymbolHit;

	public FCSoundClip _defaultToScatterSound;

	public FCSoundClip _defaultToBonusSound;

	public FCSoundClip _bigWinSound;

	public FCSoundClip[] _winLineWoosh;

	public FCSoundClip _jackpotWinner;

	[Header("Default Bonus Game Sounds")]
	public FCSoundClip[] _goodPickSounds;

	public FCSoundClip[] _badPickSounds;

	public FCSoundClip[] _pachinkoPegHit;

	public FCSoundClip[] _pachinkoBasketHit;

	[Header("Generic Big Win Sounds")]
	public GenericBigWinSounds.RangedSound[] _rangedWinSounds;

	/// <summary>
	/// Used as the big-win list only when a machine's GenericBigWinSounds has no special sounds of
	/// its own. It is also appended after _rangedWinSounds in that component's combined list.
	/// </summary>
	public GenericBigWinSounds.RangedSound[] _rangedBigWinSounds;

	[Header("Reel Spin Sounds")]
	public FCSoundClip _lights_SFX_Riser_1;

	public FCSoundClip _lights_normal_stop;

	public FCSoundClip _lights_shing;

	public FCSoundClip _lights_bonus_trigger;

	public FCSoundClip _lights_scatter_trigger;

	public FCSoundClip _lights_nudge_1;

	public FCSoundClip _lights_nudge_2;

	public FCSoundClip _lights_nudge_3;

	public FCSoundClip _lights_nudge_4;

	public FCSoundClip _lights_nudge_5;

	public FCSoundClip _lights_rumble;

	public FCSoundClip _lights_cascade;

	public FCSoundClip _lights_rumble_v2;

	public FCSoundClip _lights_riser_end;

	public FCSoundClip _lights_rumble_v3;

	public FCSoundClip _lights_wild_chance;

	[Header("Lights Bonus Game Sounds")]
	public FCSoundClip _bonusEntranceBgm;

	public FCMusicClip _bonusMusicClip;

	public FCSoundClip _textWooshIn;

	public FCSoundClip _textWooshOut;

	public FCSoundClip _twinkle;

	public FCSoundClip[] _prizeSpinnerTones;

	public FCSoundClip _prizeSelectSound;

	public FCSoundClip _prizeWinSound;

	public FCSoundClip[] _selectionsRemainingVO;

	public FCSoundClip _prizeSpinWhoosh;

	public FCSoundClip _startBurst;

	[Header("Misc")]
	public FCSoundClip _winnerBonusOnFireSound;

	/// <summary>
	/// Prize types without a case fall through to the coin reward clip, so the result is always one
	/// of the five reward fields. It is null only when that field is unassigned.
	/// </summary>
	public FCSoundClip GetSoundForPrize(TreasurePrizeType type)
	{
		switch (type)
		{
		case TreasurePrizeType.CoinVariableAmount:
			return this._rewardCoins;
		case TreasurePrizeType.ExperienceVariableAmount:
			return this._rewardXp;
		case TreasurePrizeType.VIPPoints:
			return this._rewardVip;
		case TreasurePrizeType.MaxBet:
			return this._rewardMaxBet;
		case TreasurePrizeType.Key:
			return this._rewardKey;
		default:
			return this._rewardCoins;
		}
	}

	/// <summary>
	/// A null array gives null silently. Otherwise the scan is linear and the first container with
	/// a matching type wins, so a duplicate type later in the array is never returned. A request
	/// with no match also returns null, but it logs an error unless the request was None.
	/// </summary>
	public AudioVoPack GetVoPack(AudioPlayerGlobalAudio.VoPack type)
	{
		if (this._voPacks == null)
		{
			return null;
		}
		for (int i = 0; i < this._voPacks.Length; i++)
		{
			if (this._voPacks[i].type == type)
			{
				return this._voPacks[i].vo;
			}
		}
		if (type != AudioPlayerGlobalAudio.VoPack.None)
		{
			ZENLANIX.Debug.LogError("AudioPlayerGlobalAudio: No Vo Pack found for type: " + type);
		}
		return null;
	}
}
