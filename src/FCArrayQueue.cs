using System;

/// <summary>
/// A first-in first-out queue over a fixed array. When it is full, a new item pushes out the oldest
/// one, so it never holds more than its capacity.
/// </summary>
public class FCArrayQueue<T>
{
    private readonly T[] _items;
    private int _head;
    private int _count;

    public FCArrayQueue(int capacity)
    {
        _items = new T[capacity];
    }

    public int Count
    {
        get { return _count; }
    }

    public void Enqueue(T item)
    {
        if (_count == _items.Length)
        {
            Dequeue();
        }

        _items[(_head + _count) % _items.Length] = item;
        _count++;
    }

    public T Dequeue()
    {
        if (_count == 0)
        {
            throw new InvalidOperationException("FCArrayQueue is empty");
        }

        T item = _items[_head];
        _items[_head] = default(T);
        _head = (_head + 1) % _items.Length;
        _count--;
        return item;
    }
}
