/*
 * Moves with the ground tile it is parented to. It jumps the runner high, or runs
 * _overrideOnCollide instead, when it passes the runner's x. It destroys itself once past the
 * off-screen x.
 */
using UnityEngine;
using System;

public class SpringBoardController : MonoBehaviour
{
    RunningAnimationController _rac;
    public Animator _animator;

    float _runnerXPos;
    float _offScreenXPos;

    bool _triggered;

    Transform _t;

    public Transform _root;

    public int _collisionAdjustment;

    public Action _overrideOnCollide;

    void Awake()
    {
        _t = transform;
    }

    public void Init(RunningAnimationController rac, float offScreenXPos, float runnerXPos)
    {
        _rac = rac;
        // _collisionAdjustment shifts the trigger point, so the bounce can fire before or after
        // the runner's exact x.
        _runnerXPos = runnerXPos + _collisionAdjustment;
        _offScreenXPos = offScreenXPos;
    }

    void Update()
    {
        if (!_triggered)
        {
            // _triggered makes the collision fire only once.
            if (_t.position.x < _runnerXPos)
            {
                _triggered = true;
                OnCollideWithRunner();
            }
        }

        if (_t.position.x < _offScreenXPos)
        {
            Destroy(gameObject);
        }
    }

    void OnCollideWithRunner()
    {
        if (_overrideOnCollide != null)
        {
            _overrideOnCollide();
        }
        else
        {
            _rac.Jump(true, 26f);
        }

        _animator.SetTrigger("Bounce");
    }
}
