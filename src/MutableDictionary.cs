using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// A JSON object as Dictionary&lt;string, object&gt;, read and written through wrappers that turn a
/// missing value into null, 0 or false and any stored number into any numeric type.
/// </summary>
public class MutableDictionary
{
	private readonly Dictionary<string, object> m_hashtable;

	public MutableDictionary()
	{
		m_hashtable = new Dictionary<string, object>();
	}

	/// <summary>
	/// Reads a JSON file. A missing file throws FileNotFoundException; text that is not a JSON
	/// object throws InvalidDataException.
	/// </summary>
	public MutableDictionary(string jsonPath)
	{
		if (!File.Exists(jsonPath)) {
			throw new FileNotFoundException("Could not find file '" + jsonPath + "'", jsonPath);
		}
		m_hashtable = JSON.LoadFromFile(jsonPath);
		if (m_hashtable == null) {
			throw new InvalidDataException("'" + jsonPath + "' does not hold a JSON object");
		}
	}

	/// <summary>
	/// Reads JSON text from the stream's current position to its end; the stream is left open.
	/// </summary>
	public MutableDictionary(Stream stream)
	{
		m_hashtable = JSON.LoadFromStream(stream);
		if (m_hashtable == null) {
			throw new InvalidDataException("The stream does not hold a JSON object");
		}
	}

	/// <summary>
	/// Wraps the dictionary itself, so writes through this object are seen in it.
	/// </summary>
	public MutableDictionary(Dictionary<string, object> dictionary)
	{
		if (dictionary == null) {
			throw new ArgumentNullException("dictionary");
		}
		m_hashtable = dictionary;
	}

	public Dictionary<string, object> hashtable
	{
		get { return m_hashtable; }
	}

	public Wrapper_DoNotUseDirectly this[string key]
	{
		get { return new Wrapper_DoNotUseDirectly(m_hashtable, key); }
		set { m_hashtable[key] = Wrapper_DoNotUseDirectly.Unwrap(value); }
	}

	public bool HasKey(string key)
	{
		return m_hashtable.ContainsKey(key);
	}

	public ICollection<string> Keys
	{
		get { return m_hashtable.Keys; }
	}

	public int Count
	{
		get { return m_hashtable.Count; }
	}

	public string Serialize()
	{
		return JSON.Serialize(m_hashtable);
	}

	public void SaveToFile(string path)
	{
		JSON.SaveToFile(path, m_hashtable);
	}

	/// <summary>
	/// A JSON array held as List&lt;object&gt;. Enumerating it gives the raw stored values; the
	/// indexer gives wrappers.
	/// </summary>
	public class Array : IEnumerable
	{
		private readonly List<object> m_list;

		public Array()
		{
			m_list = new List<object>();
		}

		internal Array(List<object> list)
		{
			m_list = list;
		}

		internal List<object> list
		{
			get { return m_list; }
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		/// <summary>
		/// An index outside the array throws ArgumentOutOfRangeException.
		/// </summary>
		public Wrapper_DoNotUseDirectly this[int index]
		{
			get
			{
				if (index < 0 || index >= m_list.Count) {
					throw new ArgumentOutOfRangeException("index", index, "Array has " + m_list.Count + " elements");
				}
				return new Wrapper_DoNotUseDirectly(m_list, index);
			}
		}

		public void Add(Wrapper_DoNotUseDirectly value)
		{
			m_list.Add(Wrapper_DoNotUseDirectly.Unwrap(value));
		}

		public IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}

	/// <summary>
	/// One value of a MutableDictionary or Array: a slot (dictionary and key, array and index, or
	/// wrapper and key) read when converted and written through when indexed into, or a detached
	/// value. Converting to a number throws InvalidCastException for a value that is not a number,
	/// to bool for a value that is not a bool; to MutableDictionary or Array it gives null for a
	/// value of another shape.
	/// </summary>
	public class Wrapper_DoNotUseDirectly
	{
		public enum InternalType
		{
			Null,
			Bool,
			Int,
			Long,
			Float,
			Double,
			String,
			Dictionary,
			Array,
			Other
		}

		private readonly Dictionary<string, object> m_dictionary;
		private readonly List<object> m_list;
		private readonly int m_index;
		private readonly Wrapper_DoNotUseDirectly m_parent;
		private readonly string m_key;
		private object m_value;

		internal Wrapper_DoNotUseDirectly(Dictionary<string, object> dictionary, string key)
		{
			m_dictionary = dictionary;
			m_key = key;
		}

		internal Wrapper_DoNotUseDirectly(List<object> list, int index)
		{
			m_list = list;
			m_index = index;
		}

		private Wrapper_DoNotUseDirectly(Wrapper_DoNotUseDirectly parent, string key)
		{
			m_parent = parent;
			m_key = key;
		}

		private Wrapper_DoNotUseDirectly(object value)
		{
			m_value = value;
		}

		public static Wrapper_DoNotUseDirectly CreateWrapperFromObject(object obj)
		{
			return new Wrapper_DoNotUseDirectly(Unwrap(obj));
		}

		/// <summary>
		/// The stored value as parsed or written: null for a missing key.
		/// </summary>
		public object val
		{
			get
			{
				if (m_dictionary != null) {
					object value;
					return m_dictionary.TryGetValue(m_key, out value) ? value : null;
				}
				if (m_list != null) {
					return m_index < m_list.Count ? m_list[m_index] : null;
				}
				if (m_parent != null) {
					Dictionary<string, object> parentDictionary = m_parent.val as Dictionary<string, object>;
					object value;
					return parentDictionary != null && parentDictionary.TryGetValue(m_key, out value) ? value : null;
				}
				return m_value;
			}
		}

		public InternalType type
		{
			get
			{
				object value = val;
				if (value == null) return InternalType.Null;
				if (value is bool) return InternalType.Bool;
				if (value is int) return InternalType.Int;
				if (value is long) return InternalType.Long;
				if (value is float) return InternalType.Float;
				if (value is double) return InternalType.Double;
				if (value is string) return InternalType.String;
				if (value is Dictionary<string, object>) return InternalType.Dictionary;
				if (value is List<object>) return InternalType.Array;
				return InternalType.Other;
			}
		}

		/// <summary>
		/// Reading a missing key of a missing or non-dictionary value gives a null value; writing
		/// creates the dictionary here first when this value is null.
		/// </summary>
		public Wrapper_DoNotUseDirectly this[string key]
		{
			get { return new Wrapper_DoNotUseDirectly(this, key); }
			set { GetOrCreateDictionary()[key] = Unwrap(value); }
		}

		/// <summary>
		/// The value converted to T, or defaultValue when the value is null or missing.
		/// </summary>
		public T WithDefault<T>(T defaultValue)
		{
			object value = val;
			if (value == null) {
				return defaultValue;
			}
			if (value is T) {
				return (T)value;
			}
			Type t = typeof(T);
			if (t == typeof(string)) return (T)(object)(string)this;
			if (t == typeof(bool)) return (T)(object)(bool)this;
			if (t == typeof(int)) return (T)(object)(int)this;
			if (t == typeof(long)) return (T)(object)(long)this;
			if (t == typeof(float)) return (T)(object)(float)this;
			if (t == typeof(double)) return (T)(object)(double)this;
			if (t == typeof(byte)) return (T)(object)(byte)this;
			throw new InvalidCastException("Cannot convert " + value.GetType() + " to " + t);
		}

		internal static object Unwrap(object value)
		{
			Wrapper_DoNotUseDirectly wrapper = value as Wrapper_DoNotUseDirectly;
			if ((object)wrapper != null) {
				return wrapper.val;
			}
			MutableDictionary dictionary = value as MutableDictionary;
			if (dictionary != null) {
				return dictionary.hashtable;
			}
			Array array = value as Array;
			if (array != null) {
				return array.list;
			}
			return value;
		}

		private void Set(object value)
		{
			if (m_dictionary != null) {
				m_dictionary[m_key] = value;
			} else if (m_list != null) {
				m_list[m_index] = value;
			} else if (m_parent != null) {
				m_parent.GetOrCreateDictionary()[m_key] = value;
			} else {
				m_value = value;
			}
		}

		private Dictionary<string, object> GetOrCreateDictionary()
		{
			object value = val;
			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			if (dictionary != null) {
				return dictionary;
			}
			if (value != null) {
				throw new InvalidOperationException("Cannot write a key into a " + value.GetType());
			}
			dictionary = new Dictionary<string, object>();
			Set(dictionary);
			return dictionary;
		}

		private static InvalidCastException CastError(object value, string target)
		{
			return new InvalidCastException("Cannot convert " + value.GetType() + " to " + target);
		}

		private static bool IsNumber(object value)
		{
			switch (Type.GetTypeCode(value.GetType())) {
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Single:
			case TypeCode.Double:
			case TypeCode.Decimal:
				return !(value is Enum);
			default:
				return false;
			}
		}

		private static object ValueOf(Wrapper_DoNotUseDirectly wrapper)
		{
			return (object)wrapper == null ? null : wrapper.val;
		}

		// Numbers convert as C# casts do: fractions are cut off and out-of-range values wrap.
		private static long ToLong(object value, string target)
		{
			if (value == null) return 0;
			if (value is long) return (long)value;
			if (value is int) return (int)value;
			if (value is double) return unchecked((long)(double)value);
			if (value is float) return unchecked((long)(float)value);
			if (IsNumber(value)) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			throw CastError(value, target);
		}

		private static double ToDouble(object value, string target)
		{
			if (value == null) return 0;
			if (value is double) return (double)value;
			if (value is float) return (float)value;
			if (value is long) return (long)value;
			if (value is int) return (int)value;
			if (IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			throw CastError(value, target);
		}

		public static explicit operator bool(Wrapper_DoNotUseDirectly wrapper)
		{
			object value = ValueOf(wrapper);
			if (value == null) return false;
			if (value is bool) return (bool)value;
			throw CastError(value, "bool");
		}

		public static implicit operator int(Wrapper_DoNotUseDirectly wrapper)
		{
			return unchecked((int)ToLong(ValueOf(wrapper), "int"));
		}

		public static explicit operator int?(Wrapper_DoNotUseDirectly wrapper)
		{
			object value = ValueOf(wrapper);
			if (value == null) return null;
			return unchecked((int)ToLong(value, "int"));
		}

		public static explicit operator long(Wrapper_DoNotUseDirectly wrapper)
		{
			return ToLong(ValueOf(wrapper), "long");
		}

		public static explicit operator long?(Wrapper_DoNotUseDirectly wrapper)
		{
			object value = ValueOf(wrapper);
			if (value == null) return null;
			return ToLong(value, "long");
		}

		public static explicit operator byte(Wrapper_DoNotUseDirectly wrapper)
		{
			return unchecked((byte)ToLong(ValueOf(wrapper), "byte"));
		}

		public static explicit operator float(Wrapper_DoNotUseDirectly wrapper)
		{
			object value = ValueOf(wrapper);
			if (value is float) return (float)value;
			return (float)ToDouble(value, "float");
		}

		public static explicit operator double(Wrapper_DoNotUseDirectly wrapper)
		{
			return ToDouble(ValueOf(wrapper), "double");
		}

		/// <summary>
		/// A string as is; another value as its invariant text; null for null.
		/// </summary>
		public static implicit operator string(Wrapper_DoNotUseDirectly wrapper)
		{
			object value = ValueOf(wrapper);
			if (value == null) return null;
			string text = value as string;
			return text ?? Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static explicit operator MutableDictionary(Wrapper_DoNotUseDirectly wrapper)
		{
			Dictionary<string, object> dictionary = ValueOf(wrapper) as Dictionary<string, object>;
			return dictionary != null ? new MutableDictionary(dictionary) : null;
		}

		public static explicit operator Array(Wrapper_DoNotUseDirectly wrapper)
		{
			List<object> list = ValueOf(wrapper) as List<object>;
			return list != null ? new Array(list) : null;
		}

		public static implicit operator Wrapper_DoNotUseDirectly(bool value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(int value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(long value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(float value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(double value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(string value)
		{
			return new Wrapper_DoNotUseDirectly(value);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(MutableDictionary value)
		{
			return new Wrapper_DoNotUseDirectly(value == null ? null : value.hashtable);
		}

		public static implicit operator Wrapper_DoNotUseDirectly(Array value)
		{
			return new Wrapper_DoNotUseDirectly(value == null ? null : value.list);
		}
	}
}
