// Stand-in for the MiniJSON helper (MiniJSON.Json) that the IAP receipt code parses with: objects
// come back as Dictionary<string, object>, arrays as List<object>, integers as long, other numbers
// as double; text that is not JSON gives null. Parsing is handed on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				JToken token = JToken.ReadFrom(reader);
				return reader.Read() ? null : Convert(token);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Convert(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Object:
				var dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
					dict[property.Name] = Convert(property.Value);
				return dict;
			case JTokenType.Array:
				var list = new List<object>();
				foreach (JToken item in (JArray)token)
					list.Add(Convert(item));
				return list;
			case JTokenType.Integer:
				return token.Value<long>();
			case JTokenType.Float:
				return token.Value<double>();
			case JTokenType.Boolean:
				return token.Value<bool>();
			case JTokenType.String:
				return token.Value<string>();
			default:
				return null;
			}
		}
	}
}
