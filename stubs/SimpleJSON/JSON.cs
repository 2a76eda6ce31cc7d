// Stand-in for the SimpleJSON library: JSON.Parse into JSONNode trees (JSONObject, JSONArray, JSONString,
// JSONNumber, JSONBool, JSONNull) over System.Text.Json. A missing key or index reads as null, and a null node
// casts to a null string.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			using var doc = JsonDocument.Parse(aJSON, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			return JSONNode.from(doc.RootElement);
		}
	}

	public abstract class JSONNode
	{
		public virtual JSONNode this[int aIndex] => null;
		public virtual JSONNode this[string aKey] => null;
		public virtual int Count => 0;
		/// <summary>The text of a string, number or bool.</summary>
		public virtual string Value => "";
		public JSONObject AsObject => this as JSONObject;
		public JSONArray AsArray => this as JSONArray;
		public static implicit operator string(JSONNode d) => d?.Value;

		internal static JSONNode from(JsonElement e)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object: {
					var o = new JSONObject();
					foreach (var p in e.EnumerateObject()) o.add(p.Name, from(p.Value));
					return o;
				}
				case JsonValueKind.Array: {
					var a = new JSONArray();
					foreach (var item in e.EnumerateArray()) a.add(from(item));
					return a;
				}
				case JsonValueKind.String: return new JSONString(e.GetString());
				case JsonValueKind.Number: return new JSONNumber(e.GetRawText());
				case JsonValueKind.True: return new JSONBool(true);
				case JsonValueKind.False: return new JSONBool(false);
				default: return new JSONNull();
			}
		}
	}

	public class JSONObject : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();
		internal void add(string key, JSONNode value)
		{
			_items.RemoveAll(p => p.Key == key);
			_items.Add(new KeyValuePair<string, JSONNode>(key, value));
		}
		/// <summary>
		/// A missing key gives null here; SimpleJSON gives a placeholder node that compares equal
		/// to null.
		/// </summary>
		public override JSONNode this[string aKey] => _items.FirstOrDefault(p => p.Key == aKey).Value;
		public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < _items.Count ? _items[aIndex].Value : null;
		public override int Count => _items.Count;
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> _items = new List<JSONNode>();
		internal void add(JSONNode value) => _items.Add(value);
		public override JSONNode this[int aIndex] => aIndex >= 0 && aIndex < _items.Count ? _items[aIndex] : null;
		public override int Count => _items.Count;
	}

	public class JSONString : JSONNode
	{
		readonly string _value;
		public JSONString(string value) { _value = value; }
		public override string Value => _value;
	}

	public class JSONNumber : JSONNode
	{
		readonly string _raw;
		public JSONNumber(string raw) { _raw = raw; }
		/// <summary>
		/// The number's text is kept as written, so 1.50 reads "1.50"; SimpleJSON stores a double
		/// and gives "1.5".
		/// </summary>
		public override string Value => _raw;
	}

	public class JSONBool : JSONNode
	{
		readonly bool _value;
		public JSONBool(bool value) { _value = value; }
		public override string Value => _value ? "true" : "false";
	}

	public class JSONNull : JSONNode
	{
		/// <summary>
		/// A JSON null's Value is null here, where SimpleJSON's JSONNull gives the text "null".
		/// </summary>
		public override string Value => null;
	}
}
