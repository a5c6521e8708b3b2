using UnityEngine;

/// <summary>
/// A ring that flew to the runner: once landed it drops to the ground and scrolls away with it,
/// and is gone once it is well behind the runner.
/// </summary>
public class RingController : MonoBehaviour
{
    public float _fallSpeed = 200f;
    public float _despawnDistance = 300f;

    private RunningAnimationController _runner;
    private float _runnerX;

    public void Init(RunningAnimationController runner, float runnerX)
    {
        _runner = runner;
        _runnerX = runnerX;
    }

    public void OnGroundMove(float distance)
    {
        Transform t = transform;
        Vector3 pos = t.position;
        pos.x += distance;
        pos.y = Mathf.MoveTowards(pos.y, _runner._finalRingFallYPos, _fallSpeed * Time.deltaTime);
        t.position = pos;

        if (pos.x < _runnerX - _despawnDistance)
        {
            _runner._onGroundMoved -= OnGroundMove;
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (_runner != null)
        {
            _runner._onGroundMoved -= OnGroundMove;
        }
    }
}
