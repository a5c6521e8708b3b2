/*
 * Holds the runtime state of one spin block on one reel and the settings that drive spins and
 * their sounds. ReelSpinInfo is built from a timed block, its base block and a movement config. It
 * works out the block's duration (snapped to whole symbols), cut settings, VFX and SFX lists,
 * speed and an optional reel position. PlaySFX picks landing sounds by scanning the reel's visible
 * symbols, and it shares scatter counts and a per-frame sound stamp across reels through ref
 * parameters. ReelSpinList is a component that holds the sequence pools, tuning numbers and
 * symbol-override rules that PlaySFX reads.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class ReelSpinInfo
{
    /// <summary>
    /// Static callbacks shared by every instance; PlaySFX passes them to AudioPlayer for clips from
    /// sfxDict and custom landing sounds, but passes null for the voice cues.
    /// </summary>
    public static System.Action<AudioSource> AddAudioSource;
    public static System.Action<AudioSource> RemoveAudioSource;
    public float _elapsedTime;
	public float _totalTime;
	public float _sfxTime;
	public float _elapsedDistance;
	public ReelSpinMovement _movement;
	public List<ReelSpinVFXConfiguration> _vfx;
	public List<ReelSpinSFX> _sfx;
	public ReelSpinMovementConfiguration _config;
	public float _cutTime;
	public bool _cut;
	public bool _started;
	public float _speed;
	public float _checkOutcomeTime;
	public bool _quickStop;

	/// <summary>
	/// Static table of clip lists keyed by SFX id. PlaySFX reads it directly, so it must be
	/// assigned before the first PlaySFX call.
	/// </summary>
	public static Dictionary<ReelSpinSFX, List<FCSoundClip>> sfxDict;

	/// <summary>
	/// -1 means not set; _reelPos is set only when the timed block lists positions.
	/// </summary>
	public int _setPos = -1;
	public int _reelPos = -1;

	public ReelSpinInfo (float totalTime)
	{
		_totalTime = totalTime;
		_movement = ReelSpinMovement.None;
	}

	public ReelSpinInfo (SingleReelSequence.TimedReelSpinBlock timedBlock, ReelSpinMovementConfiguration config, ReelSpinMovement movement, float timeOverride)
	{
		ReelSpinBlock block = timedBlock._block;

		_movement = movement;
		// A positive time on the timed block wins over the base block's time, and a positive
		// timeOverride wins over both.
		_totalTime = timedBlock._time > 0f ? timedBlock._time : block._time;
		if (timeOverride > 0f)
        {
            _totalTime = timeOverride;
        }
        // Snaps the duration to a whole number of symbols: 1.25s at 10 symbols/s gives
        // floor(12.5)/10 = 1.2s. Floor rounds down, so at -10 it gives -13/-10 = 1.3s. Rates
        // between -1 and 1 are left unsnapped.
        if (config._symbolsPerSecond > 1f || config._symbolsPerSecond < -1f) {
			_totalTime = Mathf.Floor(_totalTime * config._symbolsPerSecond) / config._symbolsPerSecond;
		}
		_cut = timedBlock._cut || block._cut;
		_cutTime = timedBlock._cutTime > 0f ? timedBlock._cutTime : block._cutTime;

		// A non-empty VFX list on the timed block is used by reference. Otherwise a new list
		// copies the block's configs, so _vfx may be empty but is not null.
		if (timedBlock._vfx != null && timedBlock._vfx.Count > 0) {
			_vfx = timedBlock._vfx;
		} else {
			List<ReelSpinVFXConfiguration> vfx = new List<ReelSpinVFXConfiguration> ();
			if (block._vfxConfigs != null && block._vfxConfigs.Length > 0) {
				vfx.AddRange (block._vfxConfigs);
			}
			_vfx = vfx;
		}

		// Copies into a new list, block sounds first and then timed-block sounds, keeping
		// duplicates. PlaySFX rewrites entries of this list in place, so the source arrays stay
		// unchanged.
		_sfx = block._sfx.ToList();
		_sfx.AddRange(timedBlock._sfx.ToList());
		_config = timedBlock._block._configOverride ?? config;
		_speed = _config.GetSpeed();

		if (timedBlock._reelPos != null && timedBlock._reelPos.Count > 0) {
			// Next's upper bound is exclusive, so any listed position can be drawn.
			_reelPos = timedBlock._reelPos [Brain.instance._rnd._rand.Next (0, timedBlock._reelPos.Count)];
		}

		// Looping clips only play while this is positive.
		_sfxTime = _totalTime;

		if (_movement == ReelSpinMovement.Constant) {
			// Random fraction 0.00–0.99 per cycle: a draw of 50 with _timePerCycle 2 gives a speed
			// of 0.25.
			_speed = Brain.instance._rnd._rand.Next (0, 100) / 100f / _config._timePerCycle;
		}
	}

	/// <summary>
	/// DoQuickStop reads this to decide whether the distance needs moving to the end.
	/// </summary>
	public bool DoesPassSymbols()
	{
		if (_movement == ReelSpinMovement.ReverseBounceStop
			|| _movement == ReelSpinMovement.BounceStop
			|| _movement == ReelSpinMovement.BreatheUp
			|| _movement == ReelSpinMovement.Constant
			|| _movement == ReelSpinMovement.None) {
			return false;
		}
		return true;
	}

	public void DoQuickStop()
	{
		_quickStop = true;
		_elapsedTime = _totalTime;
		if (DoesPassSymbols ()) {
			// Jumps to the full travel, minus the gap left in the current symbol. With speed 10,
			// time 1.2 and distance 3.4, this gives 12 - (1 - 0.4) = 11.4. The sign is then
			// restored for negative speed.
			_elapsedDistance = Mathf.Abs(_speed * _totalTime) - (1f - Mathf.Abs(_elapsedDistance % 1f));
			if (_speed < 0f) {
				_elapsedDistance *= -1f;
			}
		}
	}

	public bool ContainsSFX(ReelSpinSFX sfxToCheck)
	{
		if (_sfx != null && _sfx.Count > 0) {
			for (int a = 0; a < _sfx.Count; a++) {
				if (_sfx[a] == sfxToCheck) {
					return true;
				}
			}
		}
		return false;
	}

	public void PlaySFX (int index, ReelSpinList reelSpinList, ReelSpinSequence currentSequence, ref int[] scatterCount, ref float lastLandingSoundTime)
	{
		// Each entry may be rewritten in place, for example to BonusLand or WildLand, so later
		// calls on this info see the new id. j keeps the scatter count from before this reel,
		// which picks a clip further down.
		for (int a = 0, aLen = _sfx.Count; a < aLen; a++) {
			int j = -1;

			ReelSymbol[] symbols = null;

			if (_sfx[a] == ReelSpinSFX.ScatterLand || _sfx[a] == ReelSpinSFX.CommonLandingSound) {
				// These two arrays match by index with scatterCount, so scatterCount must have no
				// more than two entries.
				SymbolValue[] scatterValues = new SymbolValue[]{SymbolValue.Hi_Scatter, SymbolValue.Hi_Bonus};
				ReelSpinSFX[] scatterSound = new ReelSpinSFX[]{ReelSpinSFX.ScatterLand, ReelSpinSFX.BonusLand};
				for (int k = 0; k < scatterCount.Length; k ++) {
					int numScatters = 0;
					if (symbols == null) {
						// Symbols are fetched once per SFX entry and then reused by the wild and
						// custom-sound checks.
						symbols = ReelManagerView.instance.GetSymbols (index, false);
					}
					for (int i = 0; i < symbols.Length; i++) {
						SymbolSpriteData ssd = symbols [i]._SpriteData;
						// With _useOverride on, any searched-for symbol counts toward every k, not
						// just the matching scatter value.
						if ((ssd != null && ssd._symbolValue == scatterValues[k])
						|| (ssd != null && reelSpinList._useOverride && reelSpinList.IsSearchedForSymbolValue(ssd._symbolValue))) {
							numScatters ++;
						}
					}
					if (numScatters > 0) {
						_sfx[a] = scatterSound [k];
						j = scatterCount[k];
						// During a quick stop, landed scatters are not added to the shared count.
						if (!_quickStop)
						{
							scatterCount [k] += numScatters;
						}
						// lastLandingSoundTime is shared by ref, so only one landing sound plays
						// per frame across all reels.
						if (lastLandingSoundTime != Time.time) {
							FCSoundClip sound = null;
							if (!_quickStop && numScatters > 0 && index < reelSpinList._oneMoreSoundReelCutoff) {
								if ((currentSequence._type == ReelSpinSequence.ReelSpinSequenceType.FeatureAnticipate 
								|| currentSequence._type == ReelSpinSequence.ReelSpinSequenceType.NormalSpin))
                                {
									// With a win count of 5 and 3 scatters counted, 5-3 = 2 picks
									// the two-more cue. With a count of 3 and 2 counted, the
									// one-more cue plays. Each cue uses the first clip in its
									// list.
									if (SlotMachine.instance._themeConfig._scatterWinCount > 3 && SlotMachine.instance._themeConfig._scatterWinCount - scatterCount[k] == 2) {
										if (sfxDict.ContainsKey(ReelSpinSFX.VOTwoMore)) {
											List<FCSoundClip> clips = sfxDict[ReelSpinSFX.VOTwoMore];
											if (clips != null && clips.Count > 0) {
												sound = clips[0];
											}
										}
									} else if (SlotMachine.instance._themeConfig._scatterWinCount - scatterCount[k] == 1) {
										if (sfxDict.ContainsKey(ReelSpinSFX.VOOneMore)) {
											List<FCSoundClip> clips = sfxDict[ReelSpinSFX.VOOneMore];
											if (clips != null && clips.Count > 0) {
												sound = clips[0];
											}
										}
									}
								}
							}
							if (sound != null && sound._audioClip != null) {
								AudioPlayer.instance.PlaySoundEffectForTime (sound, 0f, null, null);
							}
							// The stamp is set even when no cue played, so the wild and custom
							// checks below skip this entry this frame.
							lastLandingSoundTime = Time.time;
						}
					}
				}
			}

			if (_sfx[a] == ReelSpinSFX.WildLand || _sfx[a] == ReelSpinSFX.CommonLandingSound) {
				// Also skips the sfxDict playback for this entry.
				if (lastLandingSoundTime == Time.time) {
					continue;
				}
				if (symbols == null) {
					symbols = ReelManagerView.instance.GetSymbols (index, false);
				}
				for (int i = 0; i < symbols.Length; i++) {
					SymbolSpriteData ssd = symbols [i]._SpriteData;
					if (ssd != null && ssd._symbolValue == SymbolValue.Hi_Wild) {
						// The entry becomes WildLand and is played from sfxDict below.
						_sfx[a] = ReelSpinSFX.WildLand;
						lastLandingSoundTime = Time.time;
						break;
					}
				}
			}

			// Applies only to entries still marked CommonLandingSound. The stamp is not checked
			// again inside the k loop, so each matching custom sound plays.
			if (reelSpinList._customLandingSounds != null && reelSpinList._customLandingSounds.Length > 0 && _sfx[a] == ReelSpinSFX.CommonLandingSound) {
				if (lastLandingSoundTime == Time.time) {
					continue;
				}
				if (symbols == null) {
					symbols = ReelManagerView.instance.GetSymbols (index, false);
				}
				for (int k = 0, kLen = reelSpinList._customLandingSounds.Length; k < kLen; k ++) {
					for (int i = 0; i < symbols.Length; i++) {
						SymbolSpriteData ssd = symbols [i]._SpriteData;
						if (ssd != null && ssd._symbolValue == reelSpinList._customLandingSounds[k]._value) {
                            AudioPlayer.instance.PlaySoundEffectForTime(reelSpinList._customLandingSounds[k]._sound, 0f, AddAudioSource, RemoveAudioSource);
							lastLandingSoundTime = Time.time;
							break;
						}
					}
				}
			}

			if (sfxDict.ContainsKey(_sfx[a])) {
				List<FCSoundClip> clips = sfxDict[_sfx[a]];

				if (clips != null) {
					if (clips.Count > 0) {
						// A scatter-driven index is clamped to the last clip: j=5 with 3 clips
						// gives clip 2. Otherwise the clip is chosen at random.
						int n = j != -1 ? Mathf.Min(j, clips.Count - 1) : Random.Range(0, clips.Count);
						FCSoundClip clip = clips[n];

						if (clip != null && clip._audioClip != null) {
							if (!clip._looping || _sfxTime > 0f) {
								AudioPlayer.instance.PlaySoundEffectForTime (clip, _sfxTime, AddAudioSource, RemoveAudioSource);
							}
						}
					}
				}
			}
			else {
                // there are sound clip ids we cant change , because its used for themeconfigs too. we need these as a failsafe
                if (_sfx[a] == ReelSpinSFX.ThemeLaughingHead && CustomLightsUiSetup.useLaughingHead) {
					Debug.LogError("NO SFX found for ID: " + _sfx[a]);
				}
				else if(_sfx[a] == ReelSpinSFX.ThemeReelAnimation && CustomLightsUiSetup.useReelAnimation)
                {
                    Debug.LogError("NO SFX found for ID: " + _sfx[a]);
                }
			}
		}
	}

	/// <summary>
	/// True when the cut time is longer than the block itself.
	/// </summary>
	public bool GetRandomCutTime ()
	{
		return _cutTime > _totalTime;
	}

	/// <summary>
	/// A non-empty cutTimes table must contain this name, and a value longer than the block is
	/// reset to 0. Otherwise the cut comes from a RandomCutInfo shared by name. The loop keeps the
	/// last match, and a new one is created with this reel as its master. Only the master reel
	/// draws a new random cut; other reels read the shared value.
	/// </summary>
	public void OverrideCutTime(string name, int reelId, ReelSpinInfoContainer reelSpinInfos, Dictionary<string, float> cutTimes)
	{
		if (cutTimes != null && cutTimes.Count > 0) {
			if (cutTimes.ContainsKey(name)) {
				_cutTime = cutTimes[name];
				if (_cutTime > _totalTime) {
					Debug.LogError("THIS SHOULD DEFINITELY NEVER HAPPEN");
					_cutTime = 0f;
				}
			} else {
				Debug.LogError("THIS SHOULD ALSO DEFINITELY NEVER HAPPEN");
			}
		} else {
			RandomCutInfo cutInfo = null;
            if (reelSpinInfos._randomCutInfos == null)
                reelSpinInfos._randomCutInfos = new List<RandomCutInfo>();
			for (int a = 0, aLen = reelSpinInfos._randomCutInfos.Count; a < aLen; a ++) {
				if (reelSpinInfos._randomCutInfos[a]._name == name) {
					cutInfo = reelSpinInfos._randomCutInfos[a];
				}
			}

			if (cutInfo == null) {
				cutInfo = new RandomCutInfo(name, this, reelId);
				reelSpinInfos._randomCutInfos.Add(cutInfo);
			}

			if (cutInfo._masterReelId == reelId && cutInfo.HasMoreCuts()) {
				cutInfo.SetRandomCutTime ();
			}

			_cutTime = cutInfo.GetCutTime ();
		}
	}
}

/// <summary>
/// Serializable pairing of a sequence with its weight and win-ratio bounds, for editing in the
/// inspector.
/// </summary>
[System.Serializable]
public class ReelSpinSequenceWithProbability
{
	public float probability;
	public double minWinRatio;
	public double maxWinRatio;
	public ReelSpinSequence sequence;
	public ReelSpinSequenceWithProbability(float prob, ReelSpinSequence seq)
	{
		probability = prob;
		sequence = seq;
	}
}

/// <summary>
/// Component holding the spin sequence pools, suspense and win tuning values, and the symbol
/// override lists.
/// </summary>
public class ReelSpinList : MonoBehaviour 
{
	public List<ReelSpinSequenceWithProbability> _genericSequences;
	public List<ReelSpinSequenceWithProbability> _genericSequences2;
	public List<ReelSpinSequenceWithProbability> _scatterSequences;
	public List<ReelSpinSequenceWithProbability> _scatterMissSequences;
	public List<ReelSpinSequenceWithProbability> _normalMissSequences;
	public List<ReelSpinSequenceWithProbability> _backupMissSequences;

	public SingleReelSequence _appendFiller;
	public SingleReelSequence _appendSequence;

	public ReelSpinSequence _normalSpinNoSuspense;

	public ReelSpinSequence _freeSpinSequence;
	public ReelSpinSequence _specialSpinSequence;

	public ReelSpinSequence _quickStop;
	public ReelSpinSequence _quickStopFreeSpins;
	public ReelSpinSequence _quickStopSpecialSpins;

	[Header("Suspense tuning numbers")]
	public float _suspenseWinLevel;
	public float _percentNoSuspenseWhenShouldBe;
	public float _percentSuspenseWhenShouldNotBe;
	public float _percentTryGenericSequences2 = 1f;

	public float _suspenseOnMissPercent;
	public float _suspenseOnBackupMissPercent;
	public float _suspenseOnScatterMissPercent;
	public float _suspenseOnScatterHitPercent;
	public ReelSpinConditionBlock[] _scatterAnticipateConditions;

	public ReelSpinResultsWriter _reelSpinResultsWriter;

	public bool _useOverride;
	public bool _useBoth;

	public List<SymbolValue> _suspenseOverrideFind;
	public SymbolValue _suspenseOverrideReplace = SymbolValue.Hi_Scatter;

	public VfxOverride[] _vfxOverrides;
	public CustomLandingSound[] _customLandingSounds;

	/// <summary>
	/// PlaySFX plays voice cues only for reel indices below this value, so the default 4 covers
	/// reels 0–3.
	/// </summary>
	public int _oneMoreSoundReelCutoff = 4;
	public CustomMovementConfig[] _customMovementConfigs;

	[Header("Win sequence numbers")]
	public float _bigWinAmount;
	public float _megaWinAmount;
	public float _epicWinAmount;
	public float _fiveOfAKindAudioAmount;

	public float _randomExclamationAmount;

	[System.Serializable]
	public class CustomMovementConfig {
		public ReelSpinMovement _movement;
		public float _time;
	}

	[System.Serializable]
	public class CustomLandingSound {
		public SymbolValue _value;
		public FCSoundClip _sound;
	}

	[System.Serializable]
	public class VfxOverride {
		public ReelSpinVFXConfiguration _oldVfx;
		public ReelSpinVFXConfiguration _newVfx;
	}

	/// <summary>
	/// Replaces the first occurrence of the replace value with the first find value and appends the
	/// other find values. For example, [A, Scatter] with find [X, Y] gives [A, X, Y]. If there is
	/// no match or the find list is empty, the same array comes back.
	/// </summary>
	public SymbolValue[] GetConvertedSymbolValues(SymbolValue[] values)
	{
		if (_suspenseOverrideFind.Count == 0) {
			return values;
		}
		for (int a = 0, aLen = values.Length; a < aLen; a ++) {
			if (values[a] == _suspenseOverrideReplace) {
				List<SymbolValue> newValues = values.ToList ();
				newValues [a] = _suspenseOverrideFind [0];
				for (int b = 1; b < _suspenseOverrideFind.Count; b ++) {
					newValues.Add (_suspenseOverrideFind [b]);
				}
				return newValues.ToArray ();
			}
		}
		return values;
	}

	/// <summary>
	/// Linear check of the find list; PlaySFX uses it to count override symbols as scatters.
	/// </summary>
	public bool IsSearchedForSymbolValue(SymbolValue value)
	{
		for (int a = 0, aLen = _suspenseOverrideFind.Count; a < aLen; a ++) {
			if (_suspenseOverrideFind[a] == value) {
				return true;
			}
		}
		return false;
	}
}
