using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Coin spews: for a time, coins fly from a place to a credit meter, each landing with a coin hit,
/// while the meter counts the amount up over the same time. Tournament points fly the same way.
/// _coinsLoopRunning holds until the last coin has landed.
/// </summary>
public class SpewManager : MonoBehaviour
{
    public static SpewManager instance;

    public Transform _coinPrefab;
    public Transform _pointPrefab;
    public CoinPileController _pile;
    public float _coinsPerSecond = 12f;
    public float _flyTime = 0.5f;
    public int _maxPoints = 20;
    public string _frontSortingLayer = "Front";

    /// <summary>
    /// The volume of the coin hits; lowered while a win sound plays.
    /// </summary>
    [HideInInspector]
    public float _coinHitVolume = 1f;
    [HideInInspector]
    public bool _coinsLoopRunning;

    private readonly List<IEnumerator> _spews = new List<IEnumerator>();
    private int _running;
    private readonly List<CreditBalance> _targets = new List<CreditBalance>();
    private readonly List<Transform> _flying = new List<Transform>();
    private IEnumerator _coinAudioCor;
    private AudioSource _coinLoopSource;

    void Awake()
    {
        instance = this;
    }

    public bool Shown()
    {
        return _coinsLoopRunning || _flying.Count > 0;
    }

    /// <summary>
    /// Coins fly from from (moved by startOffset) to the meter's coin target, or to customOffset
    /// when that is set, for time seconds, while the meter counts amount up. In front of windows
    /// they fly above any window; loopCoinAudio plays the coin loop for the time.
    /// </summary>
    public void SpewCoinsLoop(float time, Transform from, Vector3 startOffset, CreditBalance to, Vector3 customOffset = default(Vector3), double amount = 0, bool inFrontOfWindows = false, bool loopCoinAudio = false)
    {
        Activate();

        Transform target = to._coinTarget != null ? to._coinTarget : to.transform;
        Func<Vector3> targetPos = () => customOffset != Vector3.zero ? customOffset : target.position;

        if (amount != 0)
        {
            to.AddCredits(amount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, time);
            _targets.Add(to);
        }
        if (loopCoinAudio)
        {
            LoopCoinAudio(time);
        }

        StartSpew(SpewCor(time, from.position + startOffset, targetPos, _coinPrefab, inFrontOfWindows, true, 0f, null, target.GetComponentInChildren<CoinHitAnimation>()));
    }

    /// <summary>
    /// Tournament points fly from from to to (or the meter's coin target), more of them for a larger
    /// amount, after delay. The meter, when given, counts the points up with tmProString before them;
    /// with potentiallyUpdateTournamentPoints the machine's tournament panel, if there is one, shows
    /// the score as they land.
    /// </summary>
    public void SpewTournamentPoints(double points, float amount, Transform from, Transform to = null, Action onComplete = null, CreditBalance target = null,
        float delay = 0f, bool potentiallyUpdateTournamentPoints = true, string tmProString = "")
    {
        Activate();

        Transform toT = to != null ? to : (target != null ? target._coinTarget : null);
        Vector3 start = from.position;
        Func<Vector3> targetPos = () => toT != null ? toT.position : start;
        int count = Mathf.Clamp(Mathf.CeilToInt(amount * _maxPoints), 1, _maxPoints);

        Action landed = () =>
        {
            if (target != null)
            {
                target.AddCredits(points, false, false, CreditBalanceModel.Giver.Other, tmProString);
            }
            if (potentiallyUpdateTournamentPoints && TournamentGameUiFCE.instance != null)
            {
                TournamentGameUiFCE.instance.UpdateTexts(true);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        };

        StartSpew(SpewCor(count / _coinsPerSecond, start, targetPos, _pointPrefab, false, false, delay, landed));
    }

    /// <summary>
    /// Ends every spew now: no more coins, the ones in the air are gone, and the meters they fed
    /// show their totals.
    /// </summary>
    public void StopCoinsLoop()
    {
        for (int i = 0; i < _spews.Count; i++)
        {
            StopCoroutine(_spews[i]);
        }
        _spews.Clear();
        _running = 0;

        for (int i = 0; i < _flying.Count; i++)
        {
            DOTween.Kill(_flying[i]);
            if (_flying[i] != null)
            {
                Destroy(_flying[i].gameObject);
            }
        }
        _flying.Clear();

        for (int i = 0; i < _targets.Count; i++)
        {
            if (_targets[i] != null)
            {
                _targets[i].StopCreditsAnimation();
            }
        }
        _targets.Clear();

        _coinsLoopRunning = false;
        StopCoinLoopAudio();
    }

    /// <summary>
    /// The coin loop sound for time seconds: its start, the loop, and its end.
    /// </summary>
    public void LoopCoinAudio(float time)
    {
        Activate();
        StopCoinLoopAudio();
        _coinAudioCor = CoinAudioCor(time);
        StartCoroutine(_coinAudioCor);
    }

    public void StopCoinLoopAudio()
    {
        if (_coinAudioCor != null)
        {
            StopCoroutine(_coinAudioCor);
            _coinAudioCor = null;
        }
        if (_coinLoopSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_coinLoopSource, 0.1f, 0f);
            _coinLoopSource = null;
        }
    }

    /// <summary>
    /// Leaving the machine: the spews end while the screen changes.
    /// </summary>
    public void StartDisabling()
    {
        StopCoinsLoop();
    }

    public void DisableGameObject()
    {
        StopCoinsLoop();
        gameObject.SetActive(false);
    }

    private void Activate()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    private void StartSpew(IEnumerator spew)
    {
        _spews.Add(spew);
        _running++;
        _coinsLoopRunning = true;
        StartCoroutine(spew);
    }

    private IEnumerator CoinAudioCor(float time)
    {
        AudioPlayerGlobalAudio audio = AudioPlayer.instance._globalAudio;
        AudioPlayer.instance.PlaySoundEffect(audio._coinAccentStart);
        AudioPlayer.instance.PlaySoundEffect(audio._coinAccentLoop, 0f, 1f, src => _coinLoopSource = src);
        yield return new WaitForSeconds(time);

        if (_coinLoopSource != null)
        {
            _coinLoopSource.Stop();
            _coinLoopSource = null;
        }
        AudioPlayer.instance.PlaySoundEffect(audio._coinAccentEnd);
        _coinAudioCor = null;
    }

    private IEnumerator SpewCor(float time, Vector3 start, Func<Vector3> target, Transform prefab, bool inFrontOfWindows, bool coinHits, float delay, Action landed, CoinHitAnimation hit = null)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float end = Time.time + time;
        float next = Time.time;
        int inAir = 0;
        do
        {
            if (Time.time >= next)
            {
                next += 1f / _coinsPerSecond;
                inAir++;
                Fly(prefab, start, target(), inFrontOfWindows, () =>
                {
                    inAir--;
                    if (coinHits)
                    {
                        AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0f, _coinHitVolume);
                    }
                    if (hit != null)
                    {
                        hit.Play();
                    }
                });
            }
            yield return null;
        }
        while (Time.time < end);

        while (inAir > 0)
        {
            yield return null;
        }

        if (landed != null)
        {
            landed();
        }

        _running--;
        if (_running == 0)
        {
            _spews.Clear();
            _targets.Clear();
            _coinsLoopRunning = false;
        }
    }

    private void Fly(Transform prefab, Vector3 from, Vector3 to, bool inFrontOfWindows, Action onLanded)
    {
        Transform coin = Instantiate(prefab, transform);
        coin.gameObject.SetActive(true);
        coin.position = from;
        if (inFrontOfWindows)
        {
            UITools.SetSortingLayer(_frontSortingLayer, coin.gameObject);
        }
        _flying.Add(coin);

        coin.DOMove(to, _flyTime).OnComplete(() =>
        {
            _flying.Remove(coin);
            if (coin != null)
            {
                Destroy(coin.gameObject);
            }
            onLanded();
        });
    }
}
