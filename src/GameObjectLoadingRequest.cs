using System;
using UnityEngine;

/// <summary>
/// A view that AsynchronousLoadingManager is loading: _loading until it is loaded (or stopped),
/// _coroutine while the load runs.
/// </summary>
public class GameObjectLoadingRequest
{
    public string _path;
    public bool _instantiate;
    public Action<GameObject> _onLoaded;
    public Func<GameObject, bool> _shouldUse;
    public bool _loading = true;
    public Coroutine _coroutine;
}
