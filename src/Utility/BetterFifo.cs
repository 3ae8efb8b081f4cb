// A first-in first-out queue on a ring buffer that grows when full.
// PopFront and PeekFront on an empty queue hand back the default value (null) instead of throwing.
public class BetterFifo<T>
{
	private T[] _buffer;
	private int _head;
	private int _count;

	public BetterFifo(int capacity)
	{
		_buffer = new T[capacity > 0 ? capacity : 8];
	}

	public int Count { get { return _count; } }

	public void PushBack(T item)
	{
		if (_count == _buffer.Length)
		{
			T[] bigger = new T[_buffer.Length * 2];

			for (int i = 0; i < _count; ++i)
			{
				bigger[i] = _buffer[(_head + i) % _buffer.Length];
			}

			_buffer = bigger;
			_head = 0;
		}

		_buffer[(_head + _count) % _buffer.Length] = item;
		++_count;
	}

	public T PopFront()
	{
		if (_count == 0)
		{
			return default(T);
		}

		T item = _buffer[_head];
		_buffer[_head] = default(T);
		_head = (_head + 1) % _buffer.Length;
		--_count;
		return item;
	}

	public T PeekFront()
	{
		return (_count == 0) ? default(T) : _buffer[_head];
	}
}
