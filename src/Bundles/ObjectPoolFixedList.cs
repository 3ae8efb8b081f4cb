using System;

namespace Pooling
{
	// Free-slot list of one pool: the indices of ObjectPoolBundleData.objects that are free, taken and given back in O(1).
	[Serializable]
	public class ObjectPoolFixedList
	{
		int[] _freeSlots;
		int _numFree;

		public ObjectPoolFixedList(int size)
		{
			_freeSlots = new int[size];
			for (int i = 0; i < size; i++)
			{
				_freeSlots[i] = size - 1 - i;	// slot 0 is handed out first
			}
			_numFree = size;
		}

		public int _pNumFree { get { return _numFree; } }

		// -1 when every slot is taken
		public int Take()
		{
			if (_numFree == 0)
			{
				return -1;
			}
			return _freeSlots[--_numFree];
		}

		public void GiveBack(int slot)
		{
			if (_numFree < _freeSlots.Length)
			{
				_freeSlots[_numFree++] = slot;
			}
		}

		// one more slot, free: its index is the old pool size
		public void Grow()
		{
			Array.Resize(ref _freeSlots, _freeSlots.Length + 1);
			_freeSlots[_numFree++] = _freeSlots.Length - 1;
		}
	}
}
