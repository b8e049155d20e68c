// Stand-in for the NGUI plug-in's BetterList<T>: a list with both size and Count. Not NGUI's code.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
    public delegate int CompareFunc(T left, T right);

    readonly List<T> _items = new List<T>();

    public int size { get { return _items.Count; } }
    public int Count { get { return _items.Count; } }

    public T this[int i] { get { return _items[i]; } set { _items[i] = value; } }

    public void Add(T item) { _items.Add(item); }
    public bool Remove(T item) { return _items.Remove(item); }
    public void RemoveAt(int i) { _items.RemoveAt(i); }
    public bool Contains(T item) { return _items.Contains(item); }
    public void Clear() { _items.Clear(); }
    public T[] ToArray() { return _items.ToArray(); }

    /// <summary>Removes and returns the last item.</summary>
    public T Pop()
    {
        T last = _items[_items.Count - 1];
        _items.RemoveAt(_items.Count - 1);
        return last;
    }

    public void Sort(CompareFunc comparer) { _items.Sort((a, b) => comparer(a, b)); }

    public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
}
