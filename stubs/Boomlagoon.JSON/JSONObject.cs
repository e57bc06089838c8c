// Stand-in for the Boomlagoon.JSON library's JSONObject, on System.Text.Json: parse a JSON object, read its values.
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONObject
	{
		readonly JsonElement root;

		JSONObject(JsonElement root) { this.root = root; }

		/// <summary>Null when the text is not a JSON object; logs why when reportErrors is set.</summary>
		public static JSONObject Parse(string jsonString, bool reportErrors = true)
		{
			try
			{
				JsonElement element = JsonDocument.Parse(jsonString).RootElement;
				if (element.ValueKind == JsonValueKind.Object) return new JSONObject(element);
			}
			catch (JsonException e)
			{
				if (reportErrors) UnityEngine.Debug.Log("JSONObject.Parse: " + e.Message);
			}
			return null;
		}

		/// <summary>0 when the key is missing or not a number.</summary>
		public double GetNumber(string key)
		{
			JsonElement value;
			return root.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 0;
		}

		/// <summary>Null when the key is missing or not a string.</summary>
		public string GetString(string key)
		{
			JsonElement value;
			return root.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
		}
	}
}
