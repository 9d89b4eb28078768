// Stand-in for Unity's serializer, as far as loading a scene goes: a serialized field that a scene or asset file holds
// is never null once loaded (arrays and lists are empty, serializable classes are built); object references stay null.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static void FillDefaults(object target, int depth = 0)
		{
			// Nesting stops past depth 7, so at most eight levels of serializable classes are
			// filled; Unity's serializer goes ten levels deep before it stops and warns.
			if (target == null || depth > 7)
				return;
			for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f))
						continue;
					object value = f.GetValue(target);
					if (value == null)
					{
						value = NewValue(f.FieldType);
						if (value == null)
							continue;
						f.SetValue(target, value);
					}
					if (IsSerializableClass(f.FieldType))
						FillDefaults(value, depth + 1);
					else if (value is Array array && IsSerializableClass(f.FieldType.GetElementType()))
						for (int i = 0; i < array.Length; i++)
						{
							if (array.GetValue(i) == null)
								array.SetValue(Activator.CreateInstance(f.FieldType.GetElementType(), true), i);
							FillDefaults(array.GetValue(i), depth + 1);
						}
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.Name.Contains("<"))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static object NewValue(Type type)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray && type.GetArrayRank() == 1 && IsElement(type.GetElementType()))
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) && IsElement(type.GetGenericArguments()[0]))
				return Activator.CreateInstance(type);
			if (type == typeof(AnimationCurve) || IsSerializableClass(type))
				return Activator.CreateInstance(type, true);
			return null;
		}

		static bool IsElement(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| type.IsValueType || IsSerializableClass(type) || type == typeof(AnimationCurve);
		}

		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type != typeof(string)
				&& !type.IsArray && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type)
				&& type.GetConstructor(Fields, null, Type.EmptyTypes, null) != null;
		}
	}
}
