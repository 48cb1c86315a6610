using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A parsed JSON value. Reading a key that an object lacks gives a JSONNull, which compares equal to null, so
	/// chained lookups never throw.
	/// </summary>
	public class JSONNode
	{
		public virtual JSONNode this [string aKey] {
			get { return new JSONNull (); }
			set { }
		}

		public virtual JSONNode this [int aIndex] {
			get { return new JSONNull (); }
			set { }
		}

		public virtual string Value {
			get { return ""; }
		}

		public virtual bool IsNull {
			get { return false; }
		}

		public virtual int AsInt {
			get {
				double v;
				return double.TryParse (Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
			}
		}

		public virtual float AsFloat {
			get {
				float v;
				return float.TryParse (Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
			}
		}

		public virtual bool AsBool {
			get {
				bool v;
				return bool.TryParse (Value, out v) ? v : AsFloat != 0f;
			}
		}

		public JSONClass AsObject {
			get { return this as JSONClass; }
		}

		public JSONArray AsArray {
			get { return this as JSONArray; }
		}

		public static implicit operator JSONNode (string s)
		{
			return new JSONData (s);
		}

		public static implicit operator string (JSONNode d)
		{
			return (d == null) ? null : d.Value;
		}

		public static bool operator == (JSONNode a, object b)
		{
			bool aNull = ReferenceEquals (a, null) || a.IsNull;
			bool bNull = b == null || (b is JSONNode && ((JSONNode)b).IsNull);
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals (a, b);
		}

		public static bool operator != (JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals (object obj)
		{
			return this == obj;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		internal static string Escape (string aText)
		{
			StringBuilder result = new StringBuilder ();
			foreach (char c in aText) {
				switch (c) {
				case '\\': result.Append ("\\\\"); break;
				case '\"': result.Append ("\\\""); break;
				case '\n': result.Append ("\\n"); break;
				case '\r': result.Append ("\\r"); break;
				case '\t': result.Append ("\\t"); break;
				case '\b': result.Append ("\\b"); break;
				case '\f': result.Append ("\\f"); break;
				default:
					if (c < ' ') {
						result.Append ("\\u" + ((int)c).ToString ("x4"));
					} else {
						result.Append (c);
					}
					break;
				}
			}
			return result.ToString ();
		}

		/// <summary>
		/// Reads one JSON document; anything left over after it, or a document cut short, throws a FormatException.
		/// </summary>
		public static JSONNode Parse (string aJSON)
		{
			int i = 0;
			JSONNode node = ParseValue (aJSON, ref i);
			SkipWhiteSpace (aJSON, ref i);
			if (i != aJSON.Length) {
				throw new FormatException ("JSON: unexpected text at " + i);
			}
			return node;
		}

		static void SkipWhiteSpace (string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace (s [i])) {
				i++;
			}
		}

		static void Expect (string s, ref int i, char c)
		{
			SkipWhiteSpace (s, ref i);
			if (i >= s.Length || s [i] != c) {
				throw new FormatException ("JSON: expected '" + c + "' at " + i);
			}
			i++;
		}

		static JSONNode ParseValue (string s, ref int i)
		{
			SkipWhiteSpace (s, ref i);
			if (i >= s.Length) {
				throw new FormatException ("JSON: unexpected end");
			}
			switch (s [i]) {
			case '{':
				JSONClass obj = new JSONClass ();
				i++;
				SkipWhiteSpace (s, ref i);
				if (i < s.Length && s [i] == '}') {
					i++;
					return obj;
				}
				do {
					SkipWhiteSpace (s, ref i);
					string key = ParseString (s, ref i);
					Expect (s, ref i, ':');
					obj [key] = ParseValue (s, ref i);
					SkipWhiteSpace (s, ref i);
				} while (i < s.Length && s [i] == ',' && ++i > 0);
				Expect (s, ref i, '}');
				return obj;
			case '[':
				JSONArray array = new JSONArray ();
				i++;
				SkipWhiteSpace (s, ref i);
				if (i < s.Length && s [i] == ']') {
					i++;
					return array;
				}
				do {
					array.Add (ParseValue (s, ref i));
					SkipWhiteSpace (s, ref i);
				} while (i < s.Length && s [i] == ',' && ++i > 0);
				Expect (s, ref i, ']');
				return array;
			case '"':
				return new JSONData (ParseString (s, ref i));
			default:
				int start = i;
				while (i < s.Length && (char.IsLetterOrDigit (s [i]) || s [i] == '-' || s [i] == '+' || s [i] == '.')) {
					i++;
				}
				string token = s.Substring (start, i - start);
				double number;
				if (token == "null") {
					return new JSONNull ();
				}
				if (token == "true" || token == "false" || double.TryParse (token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
					return new JSONData (token, false);
				}
				throw new FormatException ("JSON: unexpected '" + token + "' at " + start);
			}
		}

		static string ParseString (string s, ref int i)
		{
			Expect (s, ref i, '"');
			StringBuilder result = new StringBuilder ();
			while (i < s.Length && s [i] != '"') {
				char c = s [i++];
				if (c == '\\' && i < s.Length) {
					c = s [i++];
					switch (c) {
					case 'n': c = '\n'; break;
					case 'r': c = '\r'; break;
					case 't': c = '\t'; break;
					case 'b': c = '\b'; break;
					case 'f': c = '\f'; break;
					case 'u':
						c = (char)int.Parse (s.Substring (i, 4), NumberStyles.AllowHexSpecifier);
						i += 4;
						break;
					}
				}
				result.Append (c);
			}
			Expect (s, ref i, '"');
			return result.ToString ();
		}
	}

	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly List<KeyValuePair<string, JSONNode>> m_Dict = new List<KeyValuePair<string, JSONNode>> ();

		public override JSONNode this [string aKey] {
			get {
				foreach (KeyValuePair<string, JSONNode> kvp in m_Dict) {
					if (kvp.Key == aKey) {
						return kvp.Value;
					}
				}
				return new JSONNull ();
			}
			set {
				int index = m_Dict.FindIndex (kvp => kvp.Key == aKey);
				KeyValuePair<string, JSONNode> item = new KeyValuePair<string, JSONNode> (aKey, value ?? new JSONNull ());
				if (index >= 0) {
					m_Dict [index] = item;
				} else {
					m_Dict.Add (item);
				}
			}
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator ()
		{
			return m_Dict.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		public override string ToString ()
		{
			return "{" + string.Join (",", m_Dict.Select (kvp => "\"" + Escape (kvp.Key) + "\":" + kvp.Value.ToString ())) + "}";
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		readonly List<JSONNode> m_List = new List<JSONNode> ();

		public override JSONNode this [int aIndex] {
			get { return (aIndex < 0 || aIndex >= m_List.Count) ? new JSONNull () : m_List [aIndex]; }
			set { m_List [aIndex] = value; }
		}

		public int Count {
			get { return m_List.Count; }
		}

		public void Add (JSONNode aItem)
		{
			m_List.Add (aItem);
		}

		public IEnumerator<JSONNode> GetEnumerator ()
		{
			return m_List.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		public override string ToString ()
		{
			return "[" + string.Join (",", m_List.Select (n => n.ToString ())) + "]";
		}
	}

	/// <summary>
	/// A string, number or boolean; numbers and booleans are written back without quotes.
	/// </summary>
	public class JSONData : JSONNode
	{
		readonly string m_Data;
		readonly bool m_Quoted;

		public JSONData (string aData) : this (aData, true)
		{
		}

		public JSONData (int aData) : this (aData.ToString (CultureInfo.InvariantCulture), false)
		{
		}

		public JSONData (float aData) : this (aData.ToString ("R", CultureInfo.InvariantCulture), false)
		{
		}

		internal JSONData (string aData, bool aQuoted)
		{
			m_Data = aData;
			m_Quoted = aQuoted;
		}

		public override string Value {
			get { return m_Data; }
		}

		public override string ToString ()
		{
			return m_Quoted ? "\"" + Escape (m_Data) + "\"" : m_Data;
		}
	}

	/// <summary>
	/// The JSON null literal, and what a missing key or index reads as: equal to null, its string null, its numbers 0.
	/// </summary>
	public class JSONNull : JSONNode
	{
		public override string Value {
			get { return null; }
		}

		public override bool IsNull {
			get { return true; }
		}

		public override int AsInt {
			get { return 0; }
		}

		public override float AsFloat {
			get { return 0f; }
		}

		public override bool AsBool {
			get { return false; }
		}

		public override string ToString ()
		{
			return "null";
		}
	}
}
