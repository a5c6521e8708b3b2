/*
 * Keeps a long scrolling list on top of the tk2d scrollable area by recycling a fixed set of
 * prefab instances, while the full list of data items is held separately. Init builds the pool and
 * lays it out at evenly spaced positions; AddItem calls Init on first use, appends data and binds
 * it to the next free pool slot while slots remain. As the scroll value changes, OnScrollMethod
 * compares the current first-visible index with the previous one and, for each step, rotates a
 * pool entry from one end to the other, rebinding its data and placing it next to its new
 * neighbour. When _isDeltaStatic is false the position and index helpers return zero; they are
 * virtual so a subclass can supply them.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;


public class ScrollableAreaWithPool <PoolItemType, ItemType>: tk2dUIScrollableArea
    where PoolItemType: ScrollableAreaPoolItem<ItemType>
    where ItemType: ScrollableAreaItem
{
    /// <summary>
    /// Set in Awake, so when several instances exist the last one to wake is the one stored here.
    /// </summary>
    public static ScrollableAreaWithPool<PoolItemType, ItemType> instance;

    public GameObject _poolItemPrefab;
    public Transform _poolItemParent;
    public SizedObject _visibleAreaSize;
    /// <summary>
    /// Number of instances Init creates; AddItem, Clear and the rotation methods all index _pool up
    /// to _poolSize - 1.
    /// </summary>
    public int _poolSize = 50;
    public bool _isDeltaStatic = true;    
    public Vector2 _startingPosition;
    /// <summary>
    /// Spacing along the scroll axis between neighbouring items; lengths use its absolute value, so
    /// a negative spacing lays items out in the opposite direction.
    /// </summary>
    public float _deltaBetweenItems;

    protected List<PoolItemType> _pool = new List<PoolItemType>();
    protected List<ItemType> _items = new List<ItemType>();
    protected Transform _contentContainer;
    /// <summary>
    /// How many items fit in the visible length; _psi uses it to spread the spare pool instances
    /// around the visible window.
    /// </summary>
    private int _visiblePoolSize;
    protected bool _isInitialized = false;
    /// <summary>
    /// First-visible index from the previous scroll callback; the difference from the new index
    /// sets how many rotations run.
    /// </summary>
    protected int _previousPsi;

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void Init()
    {
        if(_isInitialized)        
            return;

        if(contentContainer == null)
        {
            FC.Debug.LogError("ScrollableAreaWithPool.Awake: containContainer can't be null");
            return;
        }

        _contentContainer = contentContainer.transform;

        if(_visibleAreaSize == null)
        {
            FC.Debug.LogError("ScrollableAreaWithPool.Awake: _visibleAreaSize can't be null");
            return;
        }

        _visibleAreaSize.UpdateValues();

        // Visible length is the area size along the scroll axis minus half the starting offset;
        // e.g. height 600 with start y 40 gives 580, and with spacing 100 _visiblePoolSize rounds
        // 5.8 to 6.
        VisibleAreaLength =  scrollAxes == Axes.XAxis ? _visibleAreaSize._dimensions.x - _startingPosition.x * 0.5f : _visibleAreaSize._dimensions.y - _startingPosition.y * 0.5f;
        _visiblePoolSize = Mathf.RoundToInt(VisibleAreaLength/_deltaBetweenItems);

        // The pool must exist before SetupPositions indexes into it; _isInitialized is set only
        // after both, so an early return above lets the next AddItem retry Init.
        GeneratePool(_poolSize, _poolItemPrefab, _poolItemParent);
        SetupPositions();
        _isInitialized = true;
    }

    public virtual void Clear()
    {
        if(_isInitialized == false)
            return;
        
        _items.Clear();

        // Every pooled instance is hidden and its scale restored, but the pool itself is kept so
        // AddItem can refill it.
        for(int i = 0; i < _poolSize; ++i)
        {
            _pool[i]._t.localScale = Vector3.one;
            _pool[i]._go.SetActive(false);
        }

        // Scrolling reorders and moves _pool entries, so positions are rebuilt from slot index to
        // restore the initial layout.
        SetupPositions();

        Value = 0;
        ContentLength = 0;
    }

    private void GeneratePool(int poolSize, GameObject prefab, Transform parent)
    {
        // Only logs; a second call still appends another poolSize instances.
        if(_pool.Count != 0)        
            FC.Debug.LogError("ScrollableAreaWithPool.GeneratePool : someone called generate pool after it was already was generated");
        

        for(int i = 0; i < poolSize; ++i)
        {
            GameObject go = (GameObject)GameObject.Instantiate(prefab);
            PoolItemType it = go.GetComponent<PoolItemType>();

            it._t.parent = parent;
            it._t.localScale = Vector3.one;
            it._go.SetActive(false);
            _pool.Add(it);
            OnItemCreated(it);
        }
    }

    /// <summary>
    /// Hook for subclasses, called once per instance right after it is created, parented and
    /// hidden.
    /// </summary>
    protected virtual void OnItemCreated(PoolItemType item)
    {
    }

    protected virtual void SetupPositions()
    {
        for(int i = _pool.Count - 1; i >= 0; --i)
        {
            _pool[i]._t.localPosition = PositionAtIndex(i);
        }
    }

    /// <summary>
    /// Slot i sits at _startingPosition plus i spacings along the scroll axis; e.g. start y 10 with
    /// spacing -80 on the Y axis puts slot 3 at y -230.
    /// </summary>
    protected virtual Vector3 PositionAtIndex(int index)
    {
        if(_isDeltaStatic == false)
        {
            return Vector3.zero;
        }
        return (scrollAxes == Axes.XAxis) ? _startingPosition.ToVector3() + new Vector3(_deltaBetweenItems * index, 0, 0) : _startingPosition.ToVector3() + new Vector3(0, _deltaBetweenItems * index, 0);
    }

    protected virtual float CalculateContentLength()
    {
        if(_isDeltaStatic)
        {
            // Item count times the absolute spacing; e.g. 12 items at spacing -80 give 960.
            float res = Mathf.Clamp(Mathf.Abs(_deltaBetweenItems) * _items.Count, 0, float.MaxValue);
            return res;
        }
        else
        {
            return 0;
        }
    }

    public virtual PoolItemType AddItem(ItemType user)
    {
        if(!_isInitialized)
        {
            Init();
        }

        // An item equal to one already added is rejected with null, the same result as when the
        // pool is full.
        for(int i = 0, cc = _items.Count; i < cc; ++i)
        {
            if(user.Equals(_items[i]))
            {
                return null;
            }
        }

        _items.Add(user);

        // ContentLength grows for every accepted item, even past the pool size, so the scroll
        // range reaches items that are only shown through rotation.
        ContentLength = CalculateContentLength();

        int idx = _items.Count - 1;
        // Item n is bound to pool slot n only while n is below _poolSize; later items return null
        // and appear when scrolling rotates a slot onto them.
        if(idx < _poolSize)
        {
            PoolItemType it = _pool[idx];
            it._go.SetActive(true);
            it._data = user;
            return it;
        }
        return null;
    }


    /// <summary>
    /// Returns a new list, so callers can't change the internal list through it.
    /// </summary>
    public List<ItemType> GetItems()
    {
        List<ItemType> result = new List<ItemType>();
        for(int i = 0, cc = _items.Count; i < cc; ++i)
        {
            result.Add(_items[i]);
        }

        return result;
    }


    public bool HasItems
    {
        get
        {
            return _items != null && _items.Count > 0;
        }
    }

    /// <summary>
    /// Value is the normalized scroll from the base area; multiplying by the overflow gives the
    /// offset in content units, e.g. Value 0.5 with 960 content and 580 visible gives 190.
    /// </summary>
    protected float _scrollPosition {get { return Value * (ContentLength - VisibleAreaLength); }}

    protected virtual int _psi {
        get {
            if (_isDeltaStatic) {
                // The floor of offset over spacing is the first visible item, then the pool is
                // shifted back by half its spare slots; e.g. offset 190 at spacing 80 gives 2,
                // minus 22 for a pool of 50 with 6 visible, clamped to 0.
                int psi = Mathf.FloorToInt (_scrollPosition / Mathf.Abs (_deltaBetweenItems));
                return Mathf.Clamp (psi - Mathf.RoundToInt ((_poolSize - _visiblePoolSize) * 0.5f), 0, _items.Count);
            } else {
                return 0;
            }
        }
    }
    protected virtual float _valueExtremum {
        get
        {
            if(_isDeltaStatic)
            {
                // Axis position of the last item, the bound OnScrollMethod uses to skip rotations
                // past the end of the list.
                return _deltaBetweenItems * (_items.Count - 1) + (scrollAxes == Axes.XAxis ? _startingPosition.x : _startingPosition.y);
            }
            else
            {
                return 0;
            }
        }

    }

    /// <summary>
    /// Axis position of item index, the same formula as PositionAtIndex without the other axis.
    /// </summary>
    protected virtual float ValueAtIndex(int index)
    {
        if(_isDeltaStatic)
        {
            return _deltaBetweenItems * index + (scrollAxes == Axes.XAxis ? _startingPosition.x : _startingPosition.y);
        }
        else
        {
            return 0;
        }
    }

    protected virtual int Index(int i, int psi, int count)
    {
        // For count > 0 this is psi - i + _poolSize - 1, for count < 0 it is psi + i + _poolSize;
        // e.g. psi 5, forward, i 0 with a pool of 50 gives 54.
        return psi - System.Math.Sign(count) * i + _poolSize - ((count > 0) ? 1 : 0);
    }

    protected override void OnScrollMethod ()
    {
        base.OnScrollMethod ();

        int psi = _psi;
        int dpsi = psi - _previousPsi;
        float valueExtremum = _valueExtremum;

        // One rotation per index the window moved, from the furthest step to the nearest; a jump
        // of 3 runs j = 2, 1, 0.
        for (int j = Mathf.Abs (dpsi) - 1; j >= 0; --j) {
            float valueAtPosition = ValueAtIndex (Index (j, psi, dpsi));
            // Steps whose target position lies beyond the last item are skipped, but _previousPsi
            // still advances below.
            if (valueAtPosition <= valueExtremum) {
                if (dpsi > 0) {
                    // Scrolling forward moves the front instance to the back; scrolling backward
                    // moves the back instance to the front.
                    MoveFirstItemToEnd (psi - j);
                } else if (dpsi < 0) {
                    MoveLastItemToBegining (psi + j);
                }
            }
        }
        _previousPsi = psi;
    }

    protected virtual void MoveFirstItemToEnd(int psi)
    {
        // Rotating the list keeps _pool ordered by displayed position, with index 0 at the low
        // end.
        PoolItemType temp =  _pool[0];
        _pool.RemoveAt(0);
        _pool.Add(temp);
        // Binds item psi + _poolSize - 1 when it exists; otherwise the instance keeps its previous
        // data.
        UpdatePoolItemAtIndex(_poolSize - 1, psi);

        if(_isDeltaStatic)
        {
            Vector3 outDelta = scrollAxes == Axes.XAxis ? new Vector3(_deltaBetweenItems, 0, 0) : new Vector3( 0, _deltaBetweenItems, 0);
            // Placed one spacing past the instance now second to last, using world positions.
            temp._t.position = _pool[_poolSize - 2]._t.position + outDelta;
        }
    }


    protected virtual void MoveLastItemToBegining(int psi)
    {
        PoolItemType temp = _pool[_poolSize - 1];
        _pool.RemoveAt(_poolSize - 1);
        _pool.Insert(0, temp);
        UpdatePoolItemAtIndex(0, psi);

        temp._t.position = _pool[1]._t.position - new Vector3(_deltaBetweenItems, 0, 0);

        if(_isDeltaStatic)
        {
            Vector3 outDelta = scrollAxes == Axes.XAxis ? new Vector3(_deltaBetweenItems, 0, 0) : new Vector3(0, _deltaBetweenItems, 0);
            // Placed one spacing before the instance that is now second in the pool.
            temp._t.position = _pool[1]._t.position - outDelta;
        }

    }

    protected virtual void UpdatePoolItemAtIndex(int index, int psi)
    {
        // Slot index shows item psi + index; when that item is out of range the slot's data is
        // left unchanged.
        int idx = index + psi;
        if(idx >= 0 && idx < _items.Count)
        {
            PoolItemType poolItem = _pool[index];
            poolItem._data = _items[idx];
        }
    }

    public virtual void ScrollTo(float pos)
    {
        // pos is an offset in content units, converted to the normalized Value; with no overflow
        // the value is forced to 0, then the pool is updated at once.
        float range = ContentLength - VisibleAreaLength;
        Value = range > 0 ? pos/range : 0;
        OnScrollMethod();
    }

    public virtual void ScrollTo(float pos, float duration, System.Action cb = null)
    {
        // Tweens Value linearly to pos over the overflow and runs OnScrollMethod on each update so
        // rotations follow the animation; cb runs on completion.
        HOTween.To(this, duration, new TweenParms().Prop("Value", pos/(ContentLength - VisibleAreaLength)).Ease(EaseType.Linear).OnComplete(()=>{if(cb != null)cb();}).OnUpdate(OnScrollMethod));
    }
}
