/*
 * Keeps items in an array that Add doubles when full; the indexer, enumeration and ToArray all
 * stop at Count, not at the buffer length.
 */
using System.Collections;
using System.Collections.Generic;

// A growable array that hands back its items by index, with a cheap Clear (the buffer is kept).
public class BetterList<T> : IEnumerable<T>
{
	private T[] _buffer;
	private int _count;

	public BetterList() : this(8)
	{
	}

	public BetterList(int capacity)
	{
		// A capacity of zero or less falls back to 8, so the doubling in Add never starts from
		// zero.
		_buffer = new T[capacity > 0 ? capacity : 8];
	}

	public int Count { get { return _count; } }

	public T this[int i]
	{
		get { return _buffer[CheckIndex(i)]; }
		set { _buffer[CheckIndex(i)] = value; }
	}

	public void Add(T item)
	{
		if (_count == _buffer.Length)
		{
			System.Array.Resize(ref _buffer, _buffer.Length * 2);
		}

		_buffer[_count++] = item;
	}

	public void Clear()
	{
		// Clears only the used slots, dropping their references while the buffer keeps its size.
		System.Array.Clear(_buffer, 0, _count);
		_count = 0;
	}

	public T[] ToArray()
	{
		T[] result = new T[_count];
		System.Array.Copy(_buffer, result, _count);
		return result;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < _count; ++i)
		{
			yield return _buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private int CheckIndex(int i)
	{
		if (i < 0 || i >= _count)
		{
			throw new System.ArgumentOutOfRangeException("i", "BetterList index " + i + " out of range (count " + _count + ")");
		}

		return i;
	}
}
