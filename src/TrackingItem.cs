/*
 * Steps through one family of ordered thresholds. AddIntItem or AddFloatItem queue objectives with
 * their amounts, and SetReady pops the first one into the current slot and stores the untrack
 * action. Each Track call compares a counter with the current amount. On a match it completes the
 * objective through Tracking, runs that objective's extra action once, and moves to the next
 * objective, or runs the untrack action when none remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FC;
using UnityEngine;

public class TrackingItem
{
	private Queue<TrackingObjective> _objectives = new Queue<TrackingObjective>();
	private TrackingObjective _currentObjective;

	private int _intValue;
	/// <summary>
	/// This stays in step with _objectives: each AddIntItem enqueues one entry into both, and they
	/// are dequeued together.
	/// </summary>
	private Queue<int> _intValues;

	private float _floatValue;
	private Queue<float> _floatValues;

	private Action _unTrackFunction;

	private Dictionary<TrackingObjective, Action> _extraCompleteObjectiveFunction = new Dictionary<TrackingObjective, Action>();

	public int ObjectivesLeft {
		get {
			return _objectives.Count;
		}
	}

	/// <summary>
	/// Must come after SetReady, since it invokes the stored untrack action.
	/// </summary>
	public void Destroy()
	{
		_unTrackFunction();
		_unTrackFunction = null;
	}

	public void SetReady(Action unTrackFunction)
	{
		// The current objective leaves the queue here, so ObjectivesLeft no longer counts it.
		if (_objectives.Count > 0)
		{
			_currentObjective = _objectives.Dequeue();
			FC.Debug.Log("objective ready: " + _currentObjective);
			if (_intValues != null) {
				_intValue = _intValues.Dequeue();
			} else if (_floatValues != null) {
				_floatValue = _floatValues.Dequeue();
			}
		}
		_unTrackFunction = unTrackFunction;
	}

	public void AddIntItem(TrackingObjective objective, int amt, Action completeObjectiveFunc = null)
	{
		if (_intValues == null)
		{
			_intValues = new Queue<int>();
		}
		this._objectives.Enqueue(objective);
		this._intValues.Enqueue(amt);
		if (completeObjectiveFunc != null)
		{
			// Dictionary.Add throws if the same objective is added twice with an action.
			_extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
		}
	}

	public void AddFloatItem(TrackingObjective objective, float amt, Action completeObjectiveFunc = null)
	{
		if (_floatValues == null)
		{
			_floatValues = new Queue<float>();
		}
		this._objectives.Enqueue(objective);
		this._floatValues.Enqueue(amt);
		if (completeObjectiveFunc != null)
		{
			_extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
		}
	}

	public void Track(int counter)
	{
		FC.Debug.Log(_currentObjective + ": " + counter + " vs " + _intValue);
		// At most one objective completes per call. For example, with thresholds 1 and 10, a
		// counter of 12 completes only the first now, and the second on the next call with 10 or
		// more.
		if (counter >= _intValue)
		{
			Tracking.CompleteObjective(_currentObjective);
			if (_extraCompleteObjectiveFunction.ContainsKey(_currentObjective)) {
				_extraCompleteObjectiveFunction[_currentObjective]();
				_extraCompleteObjectiveFunction.Remove(_currentObjective);
			}
			if (_objectives.Count > 0)
			{
				_intValue = _intValues.Dequeue();
				_currentObjective = _objectives.Dequeue();
			} else {
				FC.Debug.Log("out of objectives (" + _currentObjective + "). running untrack.");
				_unTrackFunction();
			}
		}
	}

	public void Track(float counter)
	{
		if (counter >= _floatValue)
		{
		}
	}
}
