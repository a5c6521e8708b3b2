/*
 * Counts a TextMeshProUGUI label up from zero to a target amount while a counter sound plays.
 * StartCounting arms the count, and Update waits out the delay, then lerps over _finishCountTimer
 * seconds (1.5). In stepped mode it advances in coin-sound-sized jumps. The sound fades when the
 * target is reached or the object is destroyed.
 */
using UnityEngine;
using TMPro;
using FC;

public class BonusAmountCounter : MonoBehaviour {

    private bool _startCounting;
    private float _finishCountTimer = 1.5f;
    private float _maxAmt, _currentAmt, _delay, _delayTimer, _countTimer;

    private bool _stepped;
    private float _steppedDelta;

    private AudioSource _counterSound;

    void Update()
    {
        if (_startCounting)
        {
            if (_delayTimer >= _delay)
            {
                if (_currentAmt < _maxAmt)
                {
                    // Starts the sound only while no source is held; the callback stores the
                    // source so later frames don't start it again.
                    if (_counterSound == null)
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._dailyBonusCounter, audioSourceCallback: delegate (AudioSource aSrc) { _counterSound = aSrc; });

                    // Uses the timer value from before this frame's advance. Mathf.Lerp clamps t
                    // at 1, so the amount lands exactly on _maxAmt once the timer passes 1.5. For
                    // example, maxAmt 1000 at timer 0.75 shows 500.
                    _currentAmt = Mathf.Lerp(0f, _maxAmt, _countTimer / _finishCountTimer); 
                    // In stepped mode, time is added only once the gathered delta exceeds the coin
                    // sound length, so the label jumps in steps timed to the sound.
                    if (_stepped)
                    {
                        // Update our delta
                        _steppedDelta += Time.deltaTime;

                        // SHOW MORE COIN
                        if (_steppedDelta > AudioPlayer.CLASSIC_COIN_SOUND_LENGTH)
                        {
                            // Update our timer
                            _countTimer += _steppedDelta;

                            // Reset delta
                            _steppedDelta = 0;
                        }
                    }
                    else
                    {
                        // Update our timer
                        _countTimer += Time.deltaTime;
                    }

                    if (_currentAmt >= _maxAmt)
                    {
                        _currentAmt = _maxAmt;

                        if (_counterSound != null)
                        {
                            AudioPlayer.instance.FadeAudioSource(_counterSound);
                            _counterSound = null;
                        }

                        _startCounting = false;
                    }

                    GetComponent<TextMeshProUGUI>().text = _currentAmt.ToString("N0");
                }                
            }
            else
            {
                _delayTimer += Time.deltaTime;
            }
        }
    }
    //Starts the counter
    public void StartCounting(float maxAmt, float delay, bool stepped = false)
    {
        if (maxAmt > 0f)
        {
            _maxAmt = maxAmt;
            // Adds 0.2 seconds to the caller's delay before counting begins.
            _delay = delay + 0.2f;
            _startCounting = true;
            _stepped = stepped;
            _steppedDelta = 0f;
        }
        else
        {
            // A zero or negative amount clears the label instead of counting.
            GetComponent<TextMeshProUGUI>().text = string.Empty;
        }
    }

    // Clean up
    void OnDestroy() 
    {
        // Fades a counter sound that is still playing so it does not outlive the label.
        if (_counterSound != null)
        {
            AudioPlayer.instance.FadeAudioSource(_counterSound);
            _counterSound = null;
        }
    }
}
