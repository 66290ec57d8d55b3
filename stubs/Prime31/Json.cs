// Stand-in for Prime31's JSON extensions and Utils, on System.Text.Json: objects read as Dictionary<string, object>,
// arrays as List<object>, whole numbers as long, other numbers as double, and strings, bools and null as themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static string toJson(this IDictionary obj)
		{
			return JsonSerializer.Serialize<object>(obj);
		}

		// null when the text is not a JSON object
		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return FromElement(document.RootElement) as Dictionary<string, object>;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(p => p.Name, p => FromElement(p.Value));
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(FromElement).ToList();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}

	public static class Utils
	{
		// Prints the object's public fields and properties as JSON
		public static void logObject(object obj)
		{
			Console.WriteLine(JsonSerializer.Serialize<object>(obj, new JsonSerializerOptions { IncludeFields = true }));
		}
	}
}
