using UnityEngine;

/// <summary>
/// One reusable row of a ScrollableAreaWithPool, showing the item in _data.
/// </summary>
public class ScrollableAreaPoolItem<T> : MonoBehaviour where T : ScrollableAreaItem
{
    public T _data;

    public Transform _t
    {
        get { return transform; }
    }

    public GameObject _go
    {
        get { return gameObject; }
    }
}
