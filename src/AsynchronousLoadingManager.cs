using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads views by their Resources path, on a later frame (or at once when not async), and hands
/// each to its callback, made into a scene object when asked to instantiate. A view that is not
/// there gives the callback null.
/// </summary>
public class AsynchronousLoadingManager : MonoBehaviour
{
    public static AsynchronousLoadingManager _instance;

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// shouldUse, when given, is asked about the loaded view first: false drops it (no object, no
    /// callback), for a caller whose moment has passed while it loaded.
    /// </summary>
    public GameObjectLoadingRequest RequestGameObjectLoad(string path, bool instantiate, Action<GameObject> onLoaded = null, Func<GameObject, bool> shouldUse = null, bool async = true)
    {
        GameObjectLoadingRequest request = new GameObjectLoadingRequest
        {
            _path = path,
            _instantiate = instantiate,
            _onLoaded = onLoaded,
            _shouldUse = shouldUse
        };

        if (async)
        {
            request._coroutine = StartCoroutine(LoadCor(request));
        }
        else
        {
            Finish(request, Resources.Load<GameObject>(path));
        }
        return request;
    }

    public void StopGameObjectLoad(GameObjectLoadingRequest request)
    {
        if (request._coroutine != null)
        {
            StopCoroutine(request._coroutine);
            request._coroutine = null;
        }
        request._loading = false;
    }

    private IEnumerator LoadCor(GameObjectLoadingRequest request)
    {
        ResourceRequest load = Resources.LoadAsync<GameObject>(request._path);
        yield return load;
        request._coroutine = null;
        Finish(request, load.asset as GameObject);
    }

    private void Finish(GameObjectLoadingRequest request, GameObject asset)
    {
        // Done before the callback, so that one that fails does not leave its waiter waiting.
        request._loading = false;

        GameObject go = null;
        if (asset == null)
        {
            FC.Debug.LogError("AsynchronousLoadingManager: no view at " + request._path);
        }
        else if (request._shouldUse != null && !request._shouldUse(asset))
        {
            return;
        }
        else
        {
            go = request._instantiate ? Instantiate(asset) : asset;
        }

        if (request._onLoaded != null)
        {
            request._onLoaded(go);
        }
    }
}
