// Stands in for the MiniJSON library (MiniJSON.Json): the same two calls and value shapes, with
// System.Text.Json doing the parsing and writing underneath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	/// <summary>
	/// Objects parse to Dictionary&lt;string, object&gt;, arrays to List&lt;object&gt;, whole numbers
	/// to long, numbers with a fraction or exponent to double, and true/false/strings/null to bool,
	/// string and null. Invalid text gives null rather than an exception.
	/// </summary>
	public static class Json
	{
		static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions
		{
			// MiniJSON skips a comma before a closing bracket, so trailing commas are accepted.
			AllowTrailingCommas = true,
			MaxDepth = 256,
		};

		static readonly JsonWriterOptions writeOptions = new JsonWriterOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			MaxDepth = 256,
		};

		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument document = JsonDocument.Parse(json, readOptions)) {
					return ToObject(document.RootElement);
				}
			} catch (JsonException) {
				return null;
			} catch (ArgumentException) {
				return null;
			} catch (InvalidOperationException) {
				// A string holding a lone surrogate escape cannot be read as text.
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream()) {
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writeOptions)) {
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object: {
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject()) {
					// A repeated key keeps its last value.
					dictionary[property.Name] = ToObject(property.Value);
				}
				return dictionary;
			}
			case JsonValueKind.Array: {
				List<object> list = new List<object>(element.GetArrayLength());
				foreach (JsonElement item in element.EnumerateArray()) {
					list.Add(ToObject(item));
				}
				return list;
			}
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return ToNumber(element);
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		static object ToNumber(JsonElement element)
		{
			string text = element.GetRawText();
			if (text.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0) {
				long whole;
				if (element.TryGetInt64(out whole)) {
					return whole;
				}
				// Too large for a long: kept as the nearest double.
			}
			return element.GetDouble();
		}

		static void WriteValue(Utf8JsonWriter writer, object value)
		{
			if (value == null) {
				writer.WriteNullValue();
				return;
			}
			string text = value as string;
			if (text != null) {
				writer.WriteStringValue(ValidText(text));
				return;
			}
			if (value is bool) {
				writer.WriteBooleanValue((bool)value);
				return;
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null) {
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary) {
					writer.WritePropertyName(ValidText(Convert.ToString(entry.Key, CultureInfo.InvariantCulture)));
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
				return;
			}
			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null) {
				writer.WriteStartArray();
				foreach (object item in enumerable) {
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
				return;
			}
			if (value is char) {
				writer.WriteStringValue(value.ToString());
				return;
			}
			if (value is Enum) {
				value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
			}
			switch (Type.GetTypeCode(value.GetType())) {
			case TypeCode.SByte:
			case TypeCode.Int16:
			case TypeCode.Int32:
			case TypeCode.Int64:
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				return;
			case TypeCode.Byte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
			case TypeCode.UInt64:
				writer.WriteNumberValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture));
				return;
			case TypeCode.Single:
				WriteFloatingPoint(writer, (float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture));
				return;
			case TypeCode.Double:
				WriteFloatingPoint(writer, (double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture));
				return;
			case TypeCode.Decimal:
				writer.WriteNumberValue((decimal)value);
				return;
			}
			// Anything else is written as its text, as MiniJSON does.
			writer.WriteStringValue(ValidText(Convert.ToString(value, CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// The writer refuses text with a lone surrogate (e.g. a string cut between the two halves
		/// of an emoji); such a half is written as U+FFFD instead of failing the whole save.
		/// </summary>
		static string ValidText(string text)
		{
			if (text == null) {
				return string.Empty;
			}
			StringBuilder fixedText = null;
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				bool lone = false;
				if (char.IsHighSurrogate(c)) {
					if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])) {
						if (fixedText != null) {
							fixedText.Append(c).Append(text[i + 1]);
						}
						i++;
						continue;
					}
					lone = true;
				} else if (char.IsLowSurrogate(c)) {
					lone = true;
				}
				if (lone && fixedText == null) {
					fixedText = new StringBuilder(text, 0, i, text.Length);
				}
				if (fixedText != null) {
					fixedText.Append(lone ? '\uFFFD' : c);
				}
			}
			return fixedText != null ? fixedText.ToString() : text;
		}

		static void WriteFloatingPoint(Utf8JsonWriter writer, double value, string text)
		{
			// JSON has no NaN or infinity; those are written as null so the text stays readable.
			if (double.IsNaN(value) || double.IsInfinity(value)) {
				writer.WriteNullValue();
				return;
			}
			writer.WriteRawValue(text);
		}
	}
}
