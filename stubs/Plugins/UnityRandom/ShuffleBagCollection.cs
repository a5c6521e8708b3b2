// Stand-in for the UnityRandom asset's ShuffleBagCollection (namespace URandom): a bag that deals
// every item as many times as it was added, in an order drawn from the bag's generator, and then
// refills itself with all of them.
using System;
using System.Collections.Generic;

namespace URandom
{
    public class ShuffleBagCollection<T>
    {
        readonly List<T> _items;
        readonly Random _rand;
        // Items [0, _left) are still to be dealt in this round; the rest have been dealt.
        int _left;

        public ShuffleBagCollection(Random rand)
            : this(0, rand)
        {
        }

        public ShuffleBagCollection(int capacity, Random rand)
        {
            _items = new List<T>(capacity);
            _rand = rand;
        }

        /// <summary>How many items the bag holds in a full round.</summary>
        public int Size
        {
            get { return _items.Count; }
        }

        public void Add(T item)
        {
            Add(item, 1);
        }

        /// <summary>Adds count copies of the item to those still to be dealt in this round.</summary>
        public void Add(T item, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _items.Add(item);
                Swap(_left++, _items.Count - 1);
            }
        }

        /// <summary>The next item; the bag refills when a round is done. An empty bag gives default(T).</summary>
        public T Next()
        {
            if (_items.Count == 0)
                return default(T);
            if (_left == 0)
                _left = _items.Count;
            Swap(_rand.Next(_left), --_left);
            return _items[_left];
        }

        void Swap(int a, int b)
        {
            T t = _items[a];
            _items[a] = _items[b];
            _items[b] = t;
        }
    }
}
