/*
 * Moves a transform along a payline's positions at a capped speed, emitting one particle from each
 * system every frame, and repeats the path a set number of runs. PlayParticle resets the path,
 * colours and run count, and Update reads the payline it stores. When the last run ends, Update
 * calls done at once and starts StopParticle. StopParticle waits one particle lifetime, stops the
 * systems, disables the component and then calls totallyDone.
 */
using System;
using System.Collections;
using UnityEngine;

public class PaylineParticle : MonoBehaviour
{
    /// <summary>
    /// Units per second; at 60 fps each frame moves at most about 33.3 units.
    /// </summary>
    private const float MAX_SPEED = 2000f;
    private event Action<PaylineParticle> _done, _totallyDone;

    public PaylineSymbolPositions _payline;
    public ParticleSystem[] _p;
    public Transform _t;

    private int _runsLeft;
    private int _currentTarget;
    private bool _enabled = true;

    public void PlayParticle(PaylineSymbolPositions payline, Action<PaylineParticle> done,
        Action<PaylineParticle> totallyDone, int runs,
        Color c)
    {
        _payline = payline;
        _t.position = _payline._positions[0];
        // Heading for the second point means the payline needs at least two positions.
        _currentTarget = 1;
        _t.LookAt(_payline._positions[_currentTarget]);
        _done = done;
        _totallyDone = totallyDone;

        // set the runs, set the colors
        _runsLeft = runs;
        foreach (var a in _p)
        {
            a.startColor = c;
            a.Simulate(0.0001f);
            a.Play();
        }

        _enabled = true;
        enabled = true;
    }

    public IEnumerator StopParticle()
    {
        // Cleared first so Update stops moving and emitting during the wait below.
        _enabled = false;

        if (_payline != null)
        {
            yield return new WaitForSeconds(_p[0].startLifetime);
        }


        foreach (var p in _p)
        {
            p.Stop();
        }

        enabled = false;

        if (_totallyDone != null)
            _totallyDone(this);
    }

    void Update()
    {
        if (!_enabled)
            return;

        foreach (var a in _p)
        {
            a.Emit(1);
        }

        _t.localPosition = Vector3.MoveTowards(
            _t.localPosition,
            _payline._positions[_currentTarget],
            MAX_SPEED*Time.deltaTime);
        // Exact comparison works because MoveTowards returns the target itself once it is within
        // one step.
        if (_t.localPosition == _payline._positions[_currentTarget])
        {
            _currentTarget++;
            // exceeded the array
            if (_currentTarget >= _payline._positions.Length)
            {
                // With runs = 2 the first pass leaves 1 and restarts, and the second leaves 0 and
                // finishes; runs of 0 or 1 finish after one pass.
                _runsLeft--;
                if (_runsLeft > 0) // set back to original
                {
                    _t.localPosition = _payline._positions[0];
                    _currentTarget = 1;
                    _t.LookAt(_payline._positions[_currentTarget]);
                }
                else // we're completely done
                {
                    StartCoroutine(StopParticle());
                    _done(this);
                }
            }
            else
            {
                // look at the next target
                _t.LookAt(_payline._positions[_currentTarget]);
            }
        }
    }
}
