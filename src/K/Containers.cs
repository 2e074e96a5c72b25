using System;
using System.Collections;
using System.Collections.Generic;

namespace K
{
	/// <summary>
	/// Two values kept together; public fields so Unity serializes them in the Inspector.
	/// </summary>
	[Serializable]
	public class CPair<A, B>
	{
		public A First;
		public B Second;

		public CPair() { }
		public CPair(A inFirst, B inSecond) { First = inFirst; Second = inSecond; }
	}

	[Serializable]
	public class CKeyValuePair<TKey, TValue>
	{
		public TKey Key;
		public TValue Value;
	}

	/// <summary>
	/// A dictionary Unity can serialize: the pairs live in a list (filled in the Inspector or by a load), in order,
	/// and every lookup searches that list, so it is right straight after deserialization.
	/// </summary>
	[Serializable]
	public class CMap<TKVP, TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> where TKVP : CKeyValuePair<TKey, TValue>, new()
	{
		public List<TKVP> KeyValuePairs = new List<TKVP>();

		public int Count { get { return KeyValuePairs.Count; } }

		protected virtual bool KeysEqual(TKey inA, TKey inB) { return EqualityComparer<TKey>.Default.Equals(inA, inB); }

		protected TKVP FindPair(TKey inKey)
		{
			foreach (TKVP kv in KeyValuePairs)
				if (KeysEqual(kv.Key, inKey))
					return kv;
			return null;
		}

		public bool ContainsKey(TKey inKey) { return FindPair(inKey) != null; }

		public TValue this[TKey inKey]
		{
			get
			{
				TKVP kv = FindPair(inKey);
				if (kv == null)
					throw new KeyNotFoundException("CMap: no entry for " + inKey);
				return kv.Value;
			}
		}

		// A key given twice keeps one entry, holding the latest value.
		public void Add(TKey inKey, TValue inValue) { SetOrAdd(inKey, inValue); }

		public void SetOrAdd(TKey inKey, TValue inValue)
		{
			TKVP kv = FindPair(inKey);
			if (kv == null)
			{
				kv = new TKVP();
				kv.Key = inKey;
				KeyValuePairs.Add(kv);
			}
			kv.Value = inValue;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			foreach (TKVP kv in KeyValuePairs)
				yield return new KeyValuePair<TKey, TValue>(kv.Key, kv.Value);
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	[Serializable] public class CStrStrKVP : CKeyValuePair<string, string> { }
	[Serializable] public class CStrStrMap : CMap<CStrStrKVP, string, string> { }

	[Serializable] public class CIStrStrKVP : CKeyValuePair<string, string> { }

	/// <summary>
	/// String map whose keys ignore case.
	/// </summary>
	[Serializable]
	public class CIStrStrMap : CMap<CIStrStrKVP, string, string>
	{
		protected override bool KeysEqual(string inA, string inB) { return string.Equals(inA, inB, StringComparison.OrdinalIgnoreCase); }
	}
}
