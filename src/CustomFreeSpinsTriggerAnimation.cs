/*
 * Spawns a short-lived trigger animation over the reels whenever free spins start. It exposes
 * _triggered, which stays true from that start until the next reels-stopped event.
 */
using UnityEngine;

public class CustomFreeSpinsTriggerAnimation : MonoBehaviour
{
    public Transform _animationPrefab;

    public bool _triggered { get; private set; }

    private Transform _animation;

    private SlotMachine _slotMachine;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
    }

    private void OnDestroy()
    {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
    }

    private void OnReelsStopped()
    {
        _triggered = false;
    }

    private void OnStartFreeSpins(int numSpins)
    {
        if (_animationPrefab != null)
        {
            // Centres the animation on the reel holder's x and y with z forced to 0; it is
            // parented here and destroyed after 3 seconds.
            Vector3 pos = new Vector3(_slotMachine._reelsHolder.position.x, _slotMachine._reelsHolder.position.y, 0);
            _animation = Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
            _animation.parent = transform;
            Destroy(_animation.gameObject, 3);
            _triggered = true;
        }
        else
        {
            FC.Debug.LogError("Animation not set.");
        }
    }
}
