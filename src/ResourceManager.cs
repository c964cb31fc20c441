using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reads and writes the game's data buffers (the bundles' text assets) in JSON.Net format.
/// Vector2 and Vector3 are written as {x,y} and {x,y,z}; a missing component reads as 0.
/// </summary>
public static class ResourceManager
{
	private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { Converters = { new VectorConverter() } };

	/// Returns the object held in a JSON buffer, or the default value when the buffer cannot be parsed
	public static T DeserializeFromBuffer<T>(string buffer)
	{
		T deserializedObj = default(T);
		
		try
		{
			deserializedObj = JsonConvert.DeserializeObject<T>(buffer, _settings);
		}
		catch(JsonException e)
		{
			Debug.LogError("ResourceManager: unable to parse buffer: " + e.Message);
		}
		
		return deserializedObj;
	}

	/// Returns the object in JSON.Net format
	public static string SerializeFromObject(object obj)
	{
		return JsonConvert.SerializeObject(obj, _settings);
	}

	private class VectorConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector2) || objectType == typeof(Vector3);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject o = JObject.Load(reader);
			float x = (float?)o["x"] ?? 0f;
			float y = (float?)o["y"] ?? 0f;
			float z = (float?)o["z"] ?? 0f;
			
			if (objectType == typeof(Vector2))
			{
				return new Vector2(x, y);
			}
			return new Vector3(x, y, z);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			if (value is Vector2)
			{
				Vector2 v = (Vector2)value;
				writer.WritePropertyName("x");
				writer.WriteValue(v.x);
				writer.WritePropertyName("y");
				writer.WriteValue(v.y);
			}
			else
			{
				Vector3 v = (Vector3)value;
				writer.WritePropertyName("x");
				writer.WriteValue(v.x);
				writer.WritePropertyName("y");
				writer.WriteValue(v.y);
				writer.WritePropertyName("z");
				writer.WriteValue(v.z);
			}
			writer.WriteEndObject();
		}
	}
}
