/*
 * Picks and plays reel-spin audio for the ReelSpinManager on the same object. It keeps a list of
 * registered AudioSources that StopAllSfx fades out and then forgets. When reels stop, it plays a
 * voice line chosen by win size after a delay. It also builds the ReelSpinSFX-to-clip table and
 * publishes it to ReelSpinInfo.sfxDict. Start must run before the other methods, because it
 * creates the source list and fetches the manager that holds the win thresholds. SetupSoundDict
 * must run before PotentiallyExtendSounds, which reads that table to merge looping sound time
 * across consecutive spin-info entries.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(ReelSpinManager))]
public class ReelSpinAudioAssistant : MonoBehaviour
{
    /// <summary>
    /// Optional hook, asked just before a random exclamation in the smallest win tier; returning
    /// true cancels the built-in voice line. With several subscribers, Invoke returns only the last
    /// one's result.
    /// </summary>
    public System.Func<bool> PlayingCustomStopSoundEvent;
        
    private List<AudioSource> _sfxSources;
    private List<FCSoundClip> _customScatterLandSounds;
    private List<FCSoundClip> _customBonusLandSounds;
    private List<FCSoundClip> _customWildLandSounds;
    ReelSpinManager _reelSpinManager;

    public Dictionary<ReelSpinSFX, List<FCSoundClip>> _sfxDict { get; set; }
    /// <summary>
    /// One-shot flag: the next PlayReelStopAudio call sees it, clears it and plays nothing.
    /// </summary>
    public bool _ignoreReelStopSoundsThisSpinTrigger { get; set; }

    private readonly ReelSpinSFX[] _scatterSfx = new ReelSpinSFX[] { ReelSpinSFX.VOOneMore, ReelSpinSFX.VOTwoMore };

    /// <summary>
    /// Starts _sfxDict as an empty map; SetupSoundDict replaces it with the filled table.
    /// </summary>
    void Start() 
    {
        _reelSpinManager = GetComponent<ReelSpinManager>();
        _sfxDict = new Dictionary<ReelSpinSFX, List<FCSoundClip>>();
        _sfxSources = new List<AudioSource>();
    }
    
    public void AddAudioSource(AudioSource source)
    {
        _sfxSources.Add(source);
    }

    public void RemoveAudioSource(AudioSource source)
    {
        if (_sfxSources.Contains(source))
        {
            _sfxSources.Remove(source);
        }
    }

    /// <summary>
    /// Fades each registered source over 0.5 seconds, then empties the list, so a source must be
    /// added again before a later call can stop it.
    /// </summary>
    public void StopAllSfx()
    {
        for (int i = 0; i < _sfxSources.Count; i++)
        {
            AudioPlayer.instance.FadeAudioSource(_sfxSources[i], 0.5f, 0f, 0f, false);
        }

        _sfxSources.Clear();
    }

    public void PlayReelStopAudio(float delay)
    {
        StartCoroutine(PlayReelStopAudioCor(delay));
    }

    private IEnumerator PlayReelStopAudioCor(float delay)
    {
        if (_ignoreReelStopSoundsThisSpinTrigger)
        {
            _ignoreReelStopSoundsThisSpinTrigger = false;
            yield break;
        }

        // The win ratio is read before the wait, so the voice line reflects the result as it stood
        // when the call was made.
        double ratio = SlotMachine.instance.GetWinRatio();
        yield return new WaitForSeconds(delay);

        // A free-spin win skips the voice line entirely.
        if (SlotMachine.instance.WonFreeSpins() || SlotMachine.instance.WonMoreFreeSpins()) {
            yield break;
        }

        if(AudioPlayer.instance._globalVo != null)
        {
            FCSoundClip audio = null;

            // Tiers are checked from highest to lowest with strict greater-than. For example, with
            // big, mega and epic amounts of 10, 20 and 50, a ratio of 25 picks the mega line and
            // exactly 20 falls to the big-win tier. A ratio at or below the exclamation amount
            // plays nothing.
            if (ratio > _reelSpinManager._reelSpinList._epicWinAmount)
            {
                audio = AudioPlayer.instance._globalVo._lights_VO_epic_win;
            }
            else if (ratio > _reelSpinManager._reelSpinList._megaWinAmount && ratio <= _reelSpinManager._reelSpinList._epicWinAmount)
            {
                audio = AudioPlayer.instance._globalVo._lights_VO_mega_win;
            }
            else if(ratio > _reelSpinManager._reelSpinList._bigWinAmount)
            {
                // A roll under 0.4 swaps the big-win line for a random exclamation.
                if (_reelSpinManager.GetRandomPercent() < 0.4)
                {
                    audio = AudioPlayer.instance._globalVo.GetRandomExclamation();
                }
                else
                {
                    audio = AudioPlayer.instance._globalVo._lights_VO_big_win;
                }
            }
            else if(ratio > _reelSpinManager._reelSpinList._randomExclamationAmount)
            {
                // Five in a row takes priority over both the custom hook and the exclamation.
                if(SlotMachine.instance.WonXInARow(5, true))
                {
                    audio = AudioPlayer.instance._globalVo._lights_VO_five_of_a_kind;
                }
                else
                {
                    //Allow others to play a custom stop sounds
                    if (PlayingCustomStopSoundEvent != null && PlayingCustomStopSoundEvent.Invoke())
                        yield break;
                    
                    audio = AudioPlayer.instance._globalVo.GetRandomExclamation();
                }
            }

            // Play the audio
            if(audio != null)
            {
                // audio stays null when the ratio falls in no tier, or when the chosen _globalVo
                // field holds null.
                AudioPlayer.instance.PlaySoundEffect(audio);
            }
        }
    }

    public void PlayRandomExclamation(float delay = 0)
    {
        // Plays whatever the win size, and passes the delay to the player instead of waiting in a
        // coroutine.
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalVo.GetRandomExclamation(), delay);
    }

    public void SetupSoundDict()
    {
        // Each key maps to a list so callers can choose among several clips. The bonus, wild and
        // scatter landing keys use the custom lists when set, and the global defaults otherwise.
        // Scatter landing falls back to the five nudge clips when the default scatter array is
        // empty.
        _sfxDict = new Dictionary<ReelSpinSFX, List<FCSoundClip>>()
        {
            {ReelSpinSFX.Build1, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_SFX_Riser_1}},
            {ReelSpinSFX.BonusLand, _customBonusLandSounds ?? AudioPlayer.instance._globalAudio._defaultBonusSymbolHits.ToList()},
            {ReelSpinSFX.ScatterTrigger, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_bonus_trigger}},
            {ReelSpinSFX.NormalReelStop, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_normal_stop}},
            {ReelSpinSFX.Shing, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_shing}},
            {ReelSpinSFX.WildLand, _customWildLandSounds ?? new List<FCSoundClip>(){AudioPlayer.instance._globalAudio._defaultWildSymbolHit} },
            {ReelSpinSFX.Nudge1, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_nudge_1}},
            {ReelSpinSFX.Nudge2, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_nudge_2}},
            {ReelSpinSFX.Nudge3, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_nudge_3}},
            {ReelSpinSFX.Nudge4, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_nudge_4}},
            {ReelSpinSFX.Nudge5, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_nudge_5}},
            {ReelSpinSFX.Rumble, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_rumble}},
            {ReelSpinSFX.Cascade, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_cascade}},
            {ReelSpinSFX.RiserEnd, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_riser_end}},
            {ReelSpinSFX.RumbleV2, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_rumble_v2}},
            {ReelSpinSFX.RumbleV3, new List<FCSoundClip>(){ AudioPlayer.instance._globalAudio._lights_rumble_v3}},
            {ReelSpinSFX.ScatterLand, _customScatterLandSounds ?? (AudioPlayer.instance._globalAudio._defaultScatterSymbolHits.Length > 0 
                ? AudioPlayer.instance._globalAudio._defaultScatterSymbolHits.ToList() 
                : new List<FCSoundClip> { AudioPlayer.instance._globalAudio._lights_nudge_1, AudioPlayer.instance._globalAudio._lights_nudge_2, AudioPlayer.instance._globalAudio._lights_nudge_3, AudioPlayer.instance._globalAudio._lights_nudge_4, AudioPlayer.instance._globalAudio._lights_nudge_5})}
        };

        // Voice keys are added in both branches, so a lookup by key finds an entry whether or not
        // a voice set is loaded. Without one, the value is null rather than an empty list. VOBonus
        // and VOFreeSpins share the same bonus clip.
        if (AudioPlayer.instance._globalVo != null)
        {
            _sfxDict.Add(ReelSpinSFX.VOBonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_bonus });
            _sfxDict.Add(ReelSpinSFX.VOFreeSpins, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_bonus });
            _sfxDict.Add(ReelSpinSFX.VOOneMore, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_onemore });
            _sfxDict.Add(ReelSpinSFX.VOChance, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_chance });
            _sfxDict.Add(ReelSpinSFX.VODoubleWildChance, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_doublewildchance });
            _sfxDict.Add(ReelSpinSFX.VO1Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_1_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO2Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_2_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO3Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_3_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO4Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_4_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO5Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_5_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO6Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_6_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO7Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_7_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO8Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_8_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO9Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_9_Bonus });
            _sfxDict.Add(ReelSpinSFX.VO10Bonus, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_10_Bonus });
            _sfxDict.Add(ReelSpinSFX.VORetrigger, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_Retrigger });
            _sfxDict.Add(ReelSpinSFX.VOTwoMore, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_twomore });
            _sfxDict.Add(ReelSpinSFX.VOBonusToWild, new List<FCSoundClip>() { AudioPlayer.instance._globalVo._lights_VO_bonus_to_wild });
        }
        else
        {
            // Each voice key from the branch above is added here mapped to null.
            _sfxDict.Add(ReelSpinSFX.VOFreeSpins, null);
            _sfxDict.Add(ReelSpinSFX.VOBonus,  null);
            _sfxDict.Add(ReelSpinSFX.VOOneMore, null);
            _sfxDict.Add(ReelSpinSFX.VOChance, null);
            _sfxDict.Add(ReelSpinSFX.VODoubleWildChance, null);
            _sfxDict.Add(ReelSpinSFX.VO1Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO2Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO3Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO4Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO5Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO6Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO7Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO8Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO9Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VO10Bonus, null);
            _sfxDict.Add(ReelSpinSFX.VORetrigger, null);
            _sfxDict.Add(ReelSpinSFX.VOTwoMore, null);
            _sfxDict.Add(ReelSpinSFX.VOBonusToWild, null);
        }

        // overriden sfx
        var themeConfig = SlotMachine.instance._themeConfig;
        // Theme overrides come last, so they win over everything above. Each one replaces the
        // key's list with a single clip, or adds the key if it is absent. A later override for the
        // same key replaces an earlier one.
        if (themeConfig != null)
        {
            var themeOverrideSfx = themeConfig._sfxOverrides;
            if (themeOverrideSfx != null && themeOverrideSfx.Length > 0)
            {
                for (int i = 0, count = themeOverrideSfx.Length; i < count; i++)
                {
                    if (_sfxDict.ContainsKey(themeOverrideSfx[i].sfx))
                    {
                        _sfxDict[themeOverrideSfx[i].sfx] = new List<FCSoundClip>() { themeOverrideSfx[i].clip };
                    }
                    else
                    {
                        _sfxDict.Add(themeOverrideSfx[i].sfx, new List<FCSoundClip>() { themeOverrideSfx[i].clip });
                    }
                }
            }
        }

        // The table is shared through a static field, so the most recent SetupSoundDict call
        // decides what every ReelSpinInfo sees.
        ReelSpinInfo.sfxDict = _sfxDict;
    }
    
    /// <summary>
    /// Lengthens looping sounds so one clip covers a run of entries instead of restarting. For each
    /// entry with sounds and positive time, each looping key absorbs the time of the directly
    /// following entries that carry the same key, and those entries drop to zero time. The list is
    /// changed in place.
    /// </summary>
    public void PotentiallyExtendSounds(List<ReelSpinInfo> singleReelInfo)
    {
        for (int i = 0; i < singleReelInfo.Count; i++)
        {
            ReelSpinInfo current = singleReelInfo[i];
            if (current._sfx != null && current._sfx.Count > 0 && current._sfxTime > 0f)
            {
                for (int s = 0; s < current._sfx.Count; s++)
                {
                    if (_sfxDict.ContainsKey(current._sfx[s]))
                    {
                        List<FCSoundClip> clips = _sfxDict[current._sfx[s]];
                        FCSoundClip clip = null;
                        // Only the first clip decides whether the key loops; a key with an empty
                        // list is skipped.
                        if (clips.Count > 0)
                        {
                            // Retrieve the first one, because we're not going to play a random one
                            // This could only be a problem if there was a looping sound that had a non looping sound and now the non looping will be longer
                            clip = clips[0];
                        }
                        else
                        {
                            continue;
                        }

                        if (clip._looping)
                        {
                            // Check ahead to see if any other reels have that particular sfx
                            // start at i + 1 because i'm trying to see how long this sfx can last
                            for (int k = i + 1; k < singleReelInfo.Count; k++)
                            {
                                if (singleReelInfo[k]._sfxTime > 0f && singleReelInfo[k].ContainsSFX(current._sfx[s]))
                                {
                                    current._sfxTime += singleReelInfo[k]._sfxTime;
                                    singleReelInfo[k]._sfxTime = 0f;
                                }
                                else
                                {
                                    // we can't extend it anymore
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
