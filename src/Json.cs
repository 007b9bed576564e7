/*
 * Holds one JSON value as a Kind tag plus the fields that kind uses, and reads it from text
 * through the nested Parser, which fills a fresh null Json in place and descends into containers.
 * The read accessors never throw on a wrong kind: a name lookup gives null, str gives null, n
 * gives zero and b gives false. The builders turn a null value into an object or array on first
 * use through MakeKind, and refuse to change any other kind. Print walks the tree back out as
 * compact JSON.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

/// <summary>
/// A small JSON value: null, string, number (float), bool, object or array. It parses JSON text,
/// can be built up with AddField/SetField/Add, and ToString prints it back as compact JSON
/// (this is how progress.json is saved). Objects keep their field order, as a list of names and
/// a list of values; arrays use the same list of values.
/// </summary>
public class Json {
	enum Kind { Null, String, Number, Bool, Object, Array }

	/// <summary>
	/// A new value is Null; names exists only for an Object and items only for an Object or an
	/// Array, and for an Object the two lists line up by index.
	/// </summary>
	Kind kind = Kind.Null;
	string strValue;
	float numValue;
	bool boolValue;
	List<string> names;
	List<Json> items;

	public Json() {
	}

	/// Parses JSON text; throws FormatException when the text is not valid JSON.
	public Json(string text) {
		Parser parser = new Parser(text);
		parser.SkipSpace();
		parser.ParseValue(this);
		parser.SkipSpace();
		if (!parser.AtEnd) {
			throw parser.Error("unexpected text after the value");
		}
	}

	Json(Kind kind, string s, float f, bool flag) {
		// A null string passed as a String becomes a JSON null, so AddField("a", (string)null)
		// prints "a":null and its str reads null.
		this.kind = s == null && kind == Kind.String ? Kind.Null : kind;
		strValue = s;
		numValue = f;
		boolValue = flag;
	}

	public Json this[string name] {
		get {
			if (kind != Kind.Object) {
				return null;
			}
			// IndexOf finds the first field with the name, so after a duplicate AddField the older
			// value wins; a missing name or a non-object gives null rather than an exception.
			int idx = names.IndexOf(name);
			return idx < 0 ? null : items[idx];
		}
	}

	/// <summary>
	/// This indexer also works by position on objects, returning the value of the nth field; an
	/// index out of range throws from the list.
	/// </summary>
	public Json this[int index] {
		get {
			if (items == null) {
				throw new InvalidOperationException("Json value is not an array");
			}
			return items[index];
		}
	}

	public string str { get { return kind == Kind.String ? strValue : null; } }

	public float n { get { return kind == Kind.Number ? numValue : 0f; } }

	public bool b {
		get { return kind == Kind.Bool && boolValue; }
		set {
			// Setting b turns any value into a Bool and drops its children; the parser relies on
			// this for true and false.
			kind = Kind.Bool;
			boolValue = value;
			names = null;
			items = null;
		}
	}

	/// <summary>
	/// For an object this is the live name list, not a copy; any other kind gets a new empty list.
	/// </summary>
	public List<string> keys { get { return kind == Kind.Object ? names : new List<string>(); } }

	public int Count { get { return items == null ? 0 : items.Count; } }

	public bool HasField(string name) {
		return kind == Kind.Object && names.Contains(name);
	}

	public void AddField(string name, string value) {
		AddField(name, new Json(Kind.String, value, 0f, false));
	}

	public void AddField(string name, int value) {
		// The int is stored as a float, which holds integers exactly only up to 16777216; 16777217
		// reads back as 16777216.
		AddField(name, new Json(Kind.Number, null, value, false));
	}

	public void AddField(string name, bool value) {
		AddField(name, new Json(Kind.Bool, null, 0f, value));
	}

	public void AddField(string name, Json value) {
		MakeKind(Kind.Object);
		// There is no check for an existing name, so calling AddField twice with one name adds two
		// fields, and both are printed.
		names.Add(name);
		items.Add(value ?? new Json());
	}

	public void SetField(string name, bool value) {
		SetField(name, new Json(Kind.Bool, null, 0f, value));
	}

	/// Replaces the first field with this name, or adds the field when there is none.
	public void SetField(string name, Json value) {
		MakeKind(Kind.Object);
		int idx = names.IndexOf(name);
		if (idx < 0) {
			AddField(name, value);
		} else {
			items[idx] = value ?? new Json();
		}
	}

	/// Removes every field with this name (AddField may have added it more than once).
	public void RemoveField(string name) {
		if (kind != Kind.Object) {
			return;
		}
		// Walking backwards keeps the indices not yet visited from shifting when a pair is
		// removed.
		for (int i = names.Count - 1; i >= 0; i--) {
			if (names[i] == name) {
				names.RemoveAt(i);
				items.RemoveAt(i);
			}
		}
	}

	public void Add(Json value) {
		MakeKind(Kind.Array);
		items.Add(value ?? new Json());
	}

	/// <summary>
	/// A Null value can become any container, and a value already of the wanted kind is left alone;
	/// anything else throws, so Add on an object or AddField on a string fails.
	/// </summary>
	void MakeKind(Kind wanted) {
		if (kind == wanted) {
			return;
		}
		if (kind != Kind.Null) {
			throw new InvalidOperationException("Json value of type " + kind + " cannot become " + wanted);
		}
		kind = wanted;
		items = new List<Json>();
		if (wanted == Kind.Object) {
			names = new List<string>();
		}
	}

	public override string ToString() {
		StringBuilder sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb) {
		if (kind == Kind.String) {
			PrintString(sb, strValue);
		} else if (kind == Kind.Number && !float.IsNaN(numValue) && !float.IsInfinity(numValue)) {
			// "R" prints text that reads back to the same float, and the invariant culture keeps
			// '.' as the decimal mark.
			sb.Append(numValue.ToString("R", CultureInfo.InvariantCulture));
		} else if (kind == Kind.Bool) {
			sb.Append(boolValue ? "true" : "false");
		} else if (kind == Kind.Object || kind == Kind.Array) {
			sb.Append(kind == Kind.Object ? '{' : '[');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) {
					sb.Append(',');
				}
				if (kind == Kind.Object) {
					PrintString(sb, names[i]);
					sb.Append(':');
				}
				items[i].Print(sb);
			}
			sb.Append(kind == Kind.Object ? '}' : ']');
		} else {
			// null, and numbers JSON cannot hold (NaN, infinity)
			sb.Append("null");
		}
	}

	static void PrintString(StringBuilder sb, string s) {
		sb.Append('"');
		foreach (char c in s) {
			int idx = "\"\\\n\r\t\b\f".IndexOf(c);
			if (idx >= 0) {
				sb.Append('\\').Append("\"\\nrtbf"[idx]);
			} else if (c < ' ') {
				sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
			} else {
				sb.Append(c);
			}
		}
		sb.Append('"');
	}

	/// Recursive-descent reader over the text given to the Json(string) constructor.
	class Parser {
		string text;
		int pos;

		public Parser(string text) {
			this.text = text;
		}

		public bool AtEnd { get { return pos >= text.Length; } }

		char Peek { get { return pos < text.Length ? text[pos] : '\0'; } }

		public FormatException Error(string message) {
			return new FormatException("Invalid JSON at position " + pos + ": " + message);
		}

		public void SkipSpace() {
			// Only the four JSON whitespace characters are skipped.
			while (Peek == ' ' || Peek == '\t' || Peek == '\n' || Peek == '\r') {
				pos++;
			}
		}

		void Expect(string word) {
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0) {
				throw Error("expected " + word);
			}
			pos += word.Length;
		}

		// Reads one value at pos into target, which is a fresh null Json.
		public void ParseValue(Json target) {
			char c = Peek;
			if (c == '{' || c == '[') {
				bool isObject = c == '{';
				string close = isObject ? "}" : "]";
				pos++;
				// MakeKind allocates the lists that the loop below fills directly.
				target.MakeKind(isObject ? Kind.Object : Kind.Array);
				SkipSpace();
				if (Peek == close[0]) {
					pos++;
					return;
				}
				while (true) {
					SkipSpace();
					string name = null;
					if (isObject) {
						if (Peek != '"') {
							throw Error("expected a field name");
						}
						name = ParseString();
						SkipSpace();
						Expect(":");
						SkipSpace();
					}
					Json value = new Json();
					ParseValue(value);
					// The value and its name are appended together, which keeps the two lists
					// parallel.
					target.items.Add(value);
					if (isObject) {
						target.names.Add(name);
					}
					SkipSpace();
					// Anything but a comma must be the closing bracket; after a comma a value is
					// required, so "[1,]" fails at the ] with an unexpected character error.
					if (Peek != ',') {
						Expect(close);
						return;
					}
					pos++;
				}
			}
			if (c == '"') {
				target.kind = Kind.String;
				target.strValue = ParseString();
			} else if (c == 't') {
				Expect("true");
				target.b = true;
			} else if (c == 'f') {
				Expect("false");
				target.b = false;
			} else if (c == 'n') {
				// null leaves target as a Null value.
				Expect("null");
			} else if (c == '-' || (c >= '0' && c <= '9')) {
				target.kind = Kind.Number;
				target.numValue = ParseNumber();
			} else {
				throw Error(AtEnd ? "unexpected end of text" : "unexpected character '" + c + "'");
			}
		}

		string ParseString() {
			pos++; // opening quote
			StringBuilder sb = new StringBuilder();
			while (true) {
				if (pos >= text.Length) {
					throw Error("unterminated string");
				}
				char c = text[pos++];
				if (c == '"') {
					return sb.ToString();
				} else if (c < ' ') {
					throw Error("control character in string");
				} else if (c != '\\') {
					sb.Append(c);
					continue;
				}
				char e = Peek;
				pos++;
				int idx = "\"\\/bfnrt".IndexOf(e);
				if (idx >= 0) {
					sb.Append("\"\\/\b\f\n\r\t"[idx]);
				} else if (e == 'u') {
					int code;
					if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) {
						throw Error("bad \\u escape");
					}
					sb.Append((char)code);
					pos += 4;
				} else {
					throw Error("bad escape in string");
				}
			}
		}

		float ParseNumber() {
			int start = pos;
			if (Peek == '-') {
				pos++;
			}
			// A leading zero is read on its own, so in "012" only 0 is read, and the 1 then fails
			// as text after the value or as a missing separator.
			if (Peek == '0') {
				pos++;
			} else {
				SkipDigits();
			}
			if (Peek == '.') {
				pos++;
				SkipDigits();
			}
			if (Peek == 'e' || Peek == 'E') {
				pos++;
				if (Peek == '+' || Peek == '-') {
					pos++;
				}
				SkipDigits();
			}
			// The scan only finds where the number ends; float.Parse does the conversion, so
			// "1.5e2" gives 150.
			return float.Parse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		// Every digit run in a number must have at least one digit.
		void SkipDigits() {
			// This check rejects "-", "1." and "1e" with a bad number error before any of them
			// reach float.Parse.
			int start = pos;
			while (Peek >= '0' && Peek <= '9') {
				pos++;
			}
			if (pos == start) {
				throw Error("bad number");
			}
		}
	}
}
