// Stand-in for UnityEngine.JsonUtility: ToJson by Unity's serialization rules, written by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Writes public and [SerializeField] fields (inherited ones first, no properties). Strings are
	/// never null (""), lists and arrays never null ([]), nested [Serializable] objects are written
	/// even when null (with default fields), enums as integers; dictionaries, DateTime and other
	/// unserializable fields are left out.
	/// </summary>
	public static class JsonUtility
	{
		// Unity stops expanding null nested objects at this depth.
		private const int MaxDepth = 10;

		public static string ToJson(object obj)
		{
			if (obj == null)
			{
				return "";
			}
			return WriteObject(obj, obj.GetType(), 0).ToString(Formatting.None);
		}

		private static JObject WriteObject(object obj, Type type, int depth)
		{
			JObject json = new JObject();
			if (obj == null)
			{
				if (depth >= MaxDepth)
				{
					return json;
				}
				obj = NewDefault(type);
			}
			foreach (FieldInfo field in SerializedFields(type))
			{
				JToken value = WriteValue(field.GetValue(obj), field.FieldType, depth + 1);
				if (value != null)
				{
					json[field.Name] = value;
				}
			}
			return json;
		}

		/// <summary>Null when Unity would not serialize a value of this type.</summary>
		private static JToken WriteValue(object value, Type type, int depth)
		{
			if (type == typeof(string))
			{
				return new JValue((string)value ?? "");
			}
			if (type.IsEnum)
			{
				return new JValue(Convert.ToInt64(value));
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return new JValue(value);
			}
			Type element = ElementType(type);
			if (element != null)
			{
				if (ElementType(element) != null || !IsSerializable(element))
				{
					return null;
				}
				JArray array = new JArray();
				if (value != null)
				{
					foreach (object item in (IEnumerable)value)
					{
						array.Add(WriteValue(item, element, depth));
					}
				}
				return array;
			}
			if (IsSerializable(type) && !typeof(Object).IsAssignableFrom(type))
			{
				return WriteObject(value, type, depth);
			}
			return null;
		}

		private static bool IsSerializable(Type type)
		{
			if (type == typeof(string) || type.IsEnum || type.IsPrimitive)
			{
				return true;
			}
			if (type == typeof(DateTime) || type.IsGenericType || type.IsAbstract || typeof(Object).IsAssignableFrom(type))
			{
				return false;
			}
			// Engine value types (Vector3, Color, ...) are serializable in Unity.
			return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Namespace == "UnityEngine");
		}

		private static Type ElementType(Type type)
		{
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		private static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			foreach (Type t in chain)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
					{
						yield return field;
					}
				}
			}
		}

		private static object NewDefault(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
			return Activator.CreateInstance(type, true);
		}
	}
}
