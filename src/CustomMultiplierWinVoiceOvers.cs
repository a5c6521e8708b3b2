/*
 * When the reel audio raises its custom stop sound event, may play a voice-over for a multiplied
 * win. That happens only if the win ratio exceeds _multiplierWinVoiceOverAmount and the last
 * payline results include a multiplier above 1. The largest multiplier picks one of ten clip
 * fields. The handler returns true only when a clip was actually played. Awake subscribes and
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomMultiplierWinVoiceOvers : MonoBehaviour
{
    public float _multiplierWinVoiceOverAmount;
    public FCSoundClip _2TimesVO;
    public FCSoundClip _3TimesVO;
    public FCSoundClip _4TimesVO;
    public FCSoundClip _5TimesVO;
    public FCSoundClip _6TimesVO;
    public FCSoundClip _8TimesVO;
    public FCSoundClip _10TimesVO;
    public FCSoundClip _12TimesVO;
    public FCSoundClip _16TimesVO;
    public FCSoundClip _20TimesVO;

    private void Awake()
    {
        ReelSpinManager.instance._audio.PlayingCustomStopSoundEvent += PlayVoiceOverForMultiplier;
    }

    private void OnDestroy()
    {
        ReelSpinManager.instance._audio.PlayingCustomStopSoundEvent -= PlayVoiceOverForMultiplier;
    }

    private bool PlayVoiceOverForMultiplier()
    {
        if(SlotMachine.instance.GetWinRatio() > _multiplierWinVoiceOverAmount)
        {
            List<PaylineResult> paylines = SlotMachine.instance._lastPaylineResults;

            // Starting at 1 means only multipliers above 1 count; an empty result list leaves it
            // at 1 and nothing plays.
            int biggestMult = 1;
            for(int i = 0, n = paylines.Count; i < n; i++)
            {
                if(paylines[i]._multiplier > biggestMult)
                {
                    biggestMult = paylines[i]._multiplier;
                }
            }

            if(biggestMult > 1)
            {
                FCSoundClip voiceOver = GetVoiceOverForClip(biggestMult);
                // An unassigned field or one without an audio clip returns false instead of
                // playing.
                if(voiceOver != null && voiceOver._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(voiceOver);
                    return true;
                }
            }
        }

        return false;
    }

    private FCSoundClip GetVoiceOverForClip(int multiplier)
    {
        // Only 2, 3, 4, 5, 6, 8, 10, 12, 16 and 20 have clips. Example: a largest multiplier of 7
        // logs an error, returns null, and no voice-over plays.
        switch (multiplier)
        {
            case 2:
                return _2TimesVO;
            case 3:
                return _3TimesVO;
            case 4:
                return _4TimesVO;
            case 5:
                return _5TimesVO;
            case 6:
                return _6TimesVO;
            case 8:
                return _8TimesVO;
            case 10:
                return _10TimesVO;
            case 12:
                return _12TimesVO;
            case 16:
                return _16TimesVO;
            case 20:
                return _20TimesVO;
            default:
                FC.Debug.LogError("CustomMultiplierWinVoiceOvers.GetVoiceOverForClip: No multiplier voice over found for multiplier of value:" + multiplier);
                return null;
        }
    }
}
