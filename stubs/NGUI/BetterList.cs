// Stand-in for the NGUI plug-in's BetterList<T>: a list with both size and Count. Not NGUI's code.
using System.Collections.Generic;

public class BetterList<T>
{
    readonly List<T> _items = new List<T>();

    public int size { get { return _items.Count; } }
    public int Count { get { return _items.Count; } }

    public T this[int i] { get { return _items[i]; } set { _items[i] = value; } }

    public void Add(T item) { _items.Add(item); }
    public void RemoveAt(int i) { _items.RemoveAt(i); }
    public void Clear() { _items.Clear(); }
    public T[] ToArray() { return _items.ToArray(); }
}
