/*
 * Every value is stored as text and converted on each read and write, so values set by type and
 * values read from a file share one format. Setters write invariant-culture text and getters parse
 * it back the same way. A getter returns the caller's default when the key is missing or its text
 * does not parse. GetVarListStr turns the whole map back into key=value lines.
 */
using System;
using System.Globalization;
using System.Text;

namespace K
{
	/// <summary>
	/// Named variables kept as text in a case-insensitive map, read and written as strings, bools, ints and floats.
	/// The settings and the gameplay variables share it.
	/// </summary>
	[Serializable]
	public class CMultiVarContainer
	{
		public CIStrStrMap _Values = new CIStrStrMap();

		public bool HasKey(string inKey) { return _Values.ContainsKey(inKey); }

		public string GetStr(string inKey, string inDefault = "")
		{
			return _Values.ContainsKey(inKey) ? _Values[inKey] : inDefault;
		}

		public bool GetBool(string inKey, bool inDefault = false)
		{
			if (!_Values.ContainsKey(inKey))
				return inDefault;
			// Any text other than true or 1, after trimming and lowercasing, reads as false rather
			// than the default: "yes" gives false, while only a missing key gives inDefault.
			string v = _Values[inKey].Trim().ToLower();
			return v == "true" || v == "1";
		}

		public int GetInt(string inKey, int inDefault)
		{
			int v;
			// The invariant culture makes "3" and "-2" parse the same under any system locale;
			// text such as "3.5" fails NumberStyles.Integer, so inDefault comes back.
			return _Values.ContainsKey(inKey) && int.TryParse(_Values[inKey].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : inDefault;
		}

		public float GetFloat(string inKey, float inDefault)
		{
			float v;
			// NumberStyles.Float with the invariant culture reads "0.5" with a dot whatever the
			// locale; "0,5" fails to parse and gives inDefault.
			return _Values.ContainsKey(inKey) && float.TryParse(_Values[inKey].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : inDefault;
		}

		public void SetStr(string inKey, string inValue) { _Values.SetOrAdd(inKey, inValue); }
		public void SetBool(string inKey, bool inValue) { SetStr(inKey, inValue ? "true" : "false"); }
		public void SetInt(string inKey, int inValue) { SetStr(inKey, inValue.ToString(CultureInfo.InvariantCulture)); }
		/// <summary>
		/// The invariant culture writes a dot decimal, matching what GetFloat parses.
		/// </summary>
		public void SetFloat(string inKey, float inValue) { SetStr(inKey, inValue.ToString(CultureInfo.InvariantCulture)); }

		public string GetVarListStr()
		{
			StringBuilder sb = new StringBuilder();
			// Pairs come out in insertion order, since the map keeps them in a list, one key=value
			// per line; this is the format CConfig.Load reads back.
			foreach (CIStrStrKVP kv in _Values.KeyValuePairs)
				sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
			return sb.ToString();
		}
	}
}
