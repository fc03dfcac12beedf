/*
 * Provides typed list bases that store their items untyped in an ArrayList, plus the enumerator
 * both of them return. BasicListBase wraps one ArrayList and casts each item back to T on read.
 * HashListGeneric also keeps a Hashtable that maps each item's key to its position in its
 * ArrayList, so a lookup by key goes through the table and then indexes into the array. Both
 * return an EnumeratorBase over their own backing ArrayList, and that enumerator throws
 * EnumeratorCurrentOutOfRange if Current is read before MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElneFen
{
	[Serializable()]
	public abstract class BasicListBase<T> : IBasicList<T>, ICollectionBase
	{
		/// <summary>
		/// Items are stored untyped, and the indexer and enumerator cast them back to T on every
		/// read.
		/// </summary>
		private System.Collections.ArrayList m_arrList = new System.Collections.ArrayList();
		protected BasicListBase()
		{ }
		public T this[int Index]
		{
			get { return (T)m_arrList[Index]; }
			set { m_arrList[Index] = value; }
		}
		public virtual void Add(T Item) { m_arrList.Add(Item); }
		public virtual void Insert(int Index, T Item) { m_arrList.Insert(Index, Item); }
		public int IndexOf(T Item) { return m_arrList.IndexOf(Item); }
		public int IndexOf(T Item, int StartIndex) { return m_arrList.IndexOf(Item, StartIndex); }
		public virtual void Remove(T Item) { m_arrList.Remove(Item); }
		public virtual void RemoveAt(int Index) { m_arrList.RemoveAt(Index); }
		public int Count { get { return m_arrList.Count; } }
		public virtual void Clear() { m_arrList.Clear(); }
		public virtual IEnumerator<T> GetEnumerator()
		{
			// The enumerator receives this list object itself rather than a copy, so it sees any
			// changes made while it runs.
			return new EnumeratorBase<T>(m_arrList);
		}
	}

	/// <summary>
	/// Items must implement IHashListItem, because Add, Replace and ReIndex cast each item to it to
	/// read its Key.
	/// </summary>
	public abstract class HashListGeneric<T> : IHashListGeneric<T>
	{
		private System.Collections.ArrayList _arrData = new System.Collections.ArrayList();
		/// <summary>
		/// Maps each item's Key to its position in _arrData, so the two collections have to be
		/// updated together.
		/// </summary>
		private System.Collections.Hashtable _IndexByKey = new System.Collections.Hashtable();
		protected HashListGeneric()
		{ }

		public void Add(T Item)
		{
			IHashListItem ht = (IHashListItem)Item;
			// A duplicate key is ignored without any error, and the item already stored under that
			// key stays.
			if (_IndexByKey.ContainsKey(ht.Key))
			{
				return;
			}
			// The count taken before adding is the new item's index, so with 3 items stored the
			// new one is mapped to 3.
			int nIndex = _arrData.Count;
			_arrData.Add(Item);
			_IndexByKey.Add(ht.Key, nIndex);
		}
		public void Replace(string Key, T Item)
		{
			if (!_IndexByKey.ContainsKey(Key))
			{
				return;
			}
			int nIndex = (int)_IndexByKey[Key];
			// The old key is removed and the new item's key is mapped to the same slot, so the
			// replacement may carry a different key.
			_IndexByKey.Remove(Key);
			_arrData[nIndex] = Item;
			IHashListItem ht = (IHashListItem)Item;
			_IndexByKey.Add(ht.Key, nIndex);
		}
		public void RemoveAt(string Key)
		{
			if (!_IndexByKey.ContainsKey(Key))
			{
				return;
			}
			int nIndex = (int)_IndexByKey[Key];
			_arrData.RemoveAt(nIndex);
			// Removing an item shifts every later item down one place, so the whole key table is
			// rebuilt. For example, removing index 1 of 4 moves the items at 2 and 3 to 1 and 2.
			ReIndex();
		}
		private int GetIndexByKey(string Key)
		{
			if (!_IndexByKey.ContainsKey(Key))
			{
				return -1;
			}
			return (int)_IndexByKey[Key];
		}
		private void ReIndex()
		{
			_IndexByKey.Clear();
			for (int i = 0; i < _arrData.Count; i++)
			{
				IHashListItem ht = (IHashListItem)_arrData[i];
				_IndexByKey.Add(ht.Key, i);
			}
		}
		public void Clear()
		{
			_arrData.Clear();
			_IndexByKey.Clear();
		}
		public bool ContainsKey(string Key)
		{
			return _IndexByKey.ContainsKey(Key);
		}

		public int Count
		{
			get { return _arrData.Count; }
		}
		public T this[int Index]
		{
			get { return (T)_arrData[Index]; }
			set { _arrData[Index] = value; }
		}
		public T this[string Key]
		{
			// An unknown key yields default(T) instead of throwing.
			get { int nIndex = GetIndexByKey(Key); return (nIndex == -1) ? default(T) : this[nIndex]; }
			set { this[GetIndexByKey(Key)] = value; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new EnumeratorBase<T>(_arrData);
		}
	}

	public class EnumeratorBase<T> : IEnumerator<T>
	{
		private System.Collections.ArrayList m_arrList;

		/// <summary>
		/// A value of -1 means the position is before the first element, which is set on creation
		/// and by Reset.
		/// </summary>
		private int m_nCurrentElement = -1;
		public EnumeratorBase(System.Collections.ArrayList List)
		{
			Init(List);
		}
		protected void Init(System.Collections.ArrayList List)
		{
			m_nCurrentElement = -1;
			m_arrList = List;
		}
		public T Current
		{
			get
			{
				if (m_nCurrentElement == -1)
				{
					throw new EnumeratorCurrentOutOfRange();
				}
				return (T)m_arrList[m_nCurrentElement];
			}
		}

		public void Dispose()
		{
			m_arrList = null;
			m_nCurrentElement = -1;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				if (m_nCurrentElement == -1)
				{
					throw new EnumeratorCurrentOutOfRange();
				}
				return (T)m_arrList[m_nCurrentElement];
			}
		}
		public bool MoveNext()
		{
			// Each call advances one step and returns false once the position reaches Count. With
			// 2 items the calls return true, true, false.
			if (m_arrList.Count == 0)
			{
				return false;
			}
			m_nCurrentElement++;
			return (m_nCurrentElement < m_arrList.Count);
		}

		public void Reset()
		{
			m_nCurrentElement = -1;
		}
	}
	public class EnumeratorCurrentOutOfRange : System.Exception
	{
		private const string MESSAGE = "Cannot obtain the Current object from the enumerator.The MoveNext() method was not called or the enumerator was reset.";
		private string m_strMessage = String.Empty;
		public EnumeratorCurrentOutOfRange()
		{
			m_strMessage = MESSAGE;
		}
		public override string Message
		{
			get { return m_strMessage; }
		}
	}
}
