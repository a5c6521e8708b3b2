/*
 * Splits the configured stop sounds in Awake. Entries for other events are grouped by bonus,
 * scatter and wild symbol, ordered by _count, and handed to ReelSpinManager as landing sound
 * lists. _stopSounds is then cut down to OnStopAndWin entries only. After each spin result
 * calculation, if a payline result's symbol matches one of those entries, its sound is played once
 * in the Important group. OnDestroy unsubscribes and clears the landing sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Custom stop sounds definition
/// </summary>

public class CustomStopSounds : MonoBehaviour
{
    [Serializable]
    public class CustomStopSound
    {
        public SymbolValue _symbol;
        public FCSoundClip _sound;
        public SoundEvent _event;
        public bool _wholeReel;
        public bool _freeSpinsOnly;
        public List<int> _reels;
        public int _count = -1;
    }

	public enum SoundEvent
    {
        OnReelStop,
        OnBounceBack,
	    OnStopAndWin
    }

    public CustomStopSound[] _stopSounds;

    SlotMachine _slotMachine;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;

        // Only Hi_Bonus, Hi_Scatter and Hi_Wild entries go on to become landing sounds; other
        // symbols are dropped from this path.
        var customStoppedSounds = _stopSounds.Where(s => s._event != SoundEvent.OnStopAndWin).ToArray();

        var customStoppedSounds0 = (from s in customStoppedSounds
            where s._symbol == SymbolValue.Hi_Bonus
            orderby s._count
            select s._sound).ToList();
        var customStoppedSounds1 = (from s in customStoppedSounds
            where s._symbol == SymbolValue.Hi_Scatter
            orderby s._count
            select s._sound).ToList();
        var customStoppedSounds2 = (from s in customStoppedSounds
            where s._symbol == SymbolValue.Hi_Wild
            orderby s._count
            select s._sound).ToList();

        // An empty group is passed as null, not as an empty list.
        customStoppedSounds0 = customStoppedSounds0.Count == 0 ? null : customStoppedSounds0;
        customStoppedSounds1 = customStoppedSounds1.Count == 0 ? null : customStoppedSounds1;
        customStoppedSounds2 = customStoppedSounds2.Count == 0 ? null : customStoppedSounds2;

        // The arguments go in the order scatter, bonus, wild, which differs from the order the
        // lists were built.
        ReelSpinManager.instance.SetCustomLandingSounds(customStoppedSounds1, customStoppedSounds0, customStoppedSounds2);


        // From here on the array holds only win sounds, so the spin handler sees no landing
        // entries.
        _stopSounds = (from s in _stopSounds
            where s._event == SoundEvent.OnStopAndWin
            select s).ToArray();
    }

    private void OnDestroy()
    {
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
		ReelSpinManager.instance.SetCustomLandingSounds(null, null, null);
    }

	void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        // When the spin has no results, no sound plays.
        if (results.Count == 0) return;

        FCSoundClip sound = null;

		for (int c = 0, cMax = _stopSounds.Length; c < cMax; ++c)
        {
            if (_stopSounds[c]._event != SoundEvent.OnStopAndWin)
                continue;
            // The break leaves only the inner loop, so a later matching entry overwrites sound.
            // The last match in array order wins, and at most one sound plays per spin.
            for (int i = 0; i < results.Count; ++i) {
				if ( _stopSounds[c]._symbol == results[i]._symbol ) {
                    sound = _stopSounds[c]._sound;
                    break;
                }
            }
        }

		if (sound != null)
        {
            AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }
	}
}
