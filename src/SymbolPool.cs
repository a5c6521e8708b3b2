/*
 * Keeps reusable SymbolAnimation instances for one pool index in a circular buffer. CreatePool
 * must run first to set the prefab and both lists. GetFromPool takes an instance from the head, or
 * instantiates a new one when none remain. ReturnToPool deactivates an instance and writes it at
 * the tail. _poolAll records every instance created so that DestroyPool can destroy them all.
 */
using UnityEngine;
using System.Collections.Generic;
using FC;

public class SymbolPool {
    public List<SymbolAnimation> _pool;
    public List<SymbolAnimation> _poolAll; // backup to ensure we can destroy all of them when SlotMachine exits
    public SymbolAnimation _prefab;
    int _head;
    int _tail;
    int _capacity;
    /// <summary>
    /// _remaining counts the free instances between head and tail, while _capacity counts every
    /// slot in _pool.
    /// </summary>
    int _remaining;
    public int _index;

    public SymbolPool(int index) {
        this._index = index;
    }

    public void CreatePool(SymbolAnimation prefab, int initialPoolSize = 0) {
        _prefab = prefab;
        _pool = new List<SymbolAnimation>();
        _poolAll = new List<SymbolAnimation>();
        
        for(int i = 0; i < initialPoolSize; i++) {
            SymbolAnimation anim = GameObject.Instantiate(_prefab);
            anim._poolIndex = this._index;
            anim.gameObject.SetActive(false);
            _pool.Add(anim);
            _poolAll.Add(anim);
            ++_capacity;
            ++_remaining;
        }
    }

    public void DestroyPool() {
        if(_poolAll != null) {
            for(int i = 0; i < _poolAll.Count; i++) {
                if(_poolAll[i] != null) {
                    GameObject.Destroy(_poolAll[i].gameObject);
                }
            }
        }
        _poolAll = null;
    }

    public SymbolAnimation GetFromPool() {    
    
        // none left in pool? allocate a new one
        if(_remaining == 0) {
            SymbolAnimation anim = GameObject.Instantiate(_prefab);
            anim._poolIndex = this._index;
            _pool.Add(anim);
			_poolAll.Add(anim);
            // The new instance raises capacity but not _remaining, since it goes straight to the
            // caller and counts as free only once returned.
            ++_capacity;
            return anim;
        }
        else {
            // allocate from list
            SymbolAnimation anim = _pool[_head++];
            if(_head >= _capacity) {
                _head = 0;
            }
            --_remaining;
            anim.gameObject.SetActive(true);
            return anim;
        }
    }
    
    public void ReturnToPool(SymbolAnimation symbolAnimation) {

        // Equal indices while items remain means every slot is already free. For example, with
        // capacity 3, one get moves head to 1 and one return moves tail to 1, leaving remaining at
        // 3 again. Another return would overwrite a slot.
        if(_tail == _head && _remaining != 0) {
            FC.Debug.LogError(string.Format("SymbolPool.ReturnToPool: invalid operation; head and tail are equal! {0}", ToString()));
            return; // nothing to be done
        }

        symbolAnimation.gameObject.SetActive(false);
        _pool[_tail++] = symbolAnimation;
        if(_tail >= _capacity) {
            _tail = 0;
        }
        ++_remaining;
    }

    public override string ToString() {
        return string.Format("symbol({0}) size({1} / {2}) head({3}) tail({4})", _prefab.name, _remaining, _capacity, _head, _tail);
    }
}
