// Stand-in for Unity's UnityEngine.Object: name, instantiate (a copy of the serialized fields), destroy, and null for destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId = 1;
		/// <summary>
		/// Ids here count up from 1 in creation order, while Unity gives objects made at run time
		/// negative instance ids.
		/// </summary>
		int m_id = s_nextId++;
		string m_name = "";
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public HideFlags hideFlags;

		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		// Destroyed at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				EngineLoop.s_pendingDestroys.Add(obj);
		}

		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				Object copy = (Object)New(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so)
					EngineLoop.Awaken(so);
				return copy;
			}
			List<GameObject> created = new List<GameObject>();
			GameObject root = CloneTree(srcRoot.transform, null, map, created);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			root.name = srcRoot.name + "(Clone)";
			Transform t = root.transform;
			t.localScale = srcRoot.transform.localScale;
			t.localPosition = placed ? position : srcRoot.transform.position;
			t.localRotation = placed ? rotation : srcRoot.transform.rotation;
			foreach (GameObject go in created)
				if (go.IsLive)
					foreach (Component c in go.m_components.ToArray())
						EngineLoop.Activate(c);
			return (Object)map[original];
		}

		static GameObject CloneTree(Transform src, Transform parent, Dictionary<object, object> map, List<GameObject> created)
		{
			GameObject s = src.gameObject;
			GameObject d = new GameObject(s.name);
			created.Add(d);
			d.m_activeSelf = s.m_activeSelf;
			d.tag = s.tag;
			d.layer = s.layer;
			d.hideFlags = s.hideFlags;
			map[s] = d;
			Transform t = d.transform;
			map[src] = t;
			if (parent != null)
			{
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			t.localPosition = src.localPosition;
			t.localRotation = src.localRotation;
			t.localScale = src.localScale;
			foreach (Component c in s.m_components)
			{
				if (c is Transform)
					continue;
				Component copy = (Component)New(c.GetType());
				copy.m_gameObject = d;
				d.m_components.Add(copy);
				map[c] = copy;
				EngineLoop.Register(copy);
			}
			foreach (Transform child in src.m_children)
				CloneTree(child, t, map, created);
			return d;
		}

		static object New(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		// Copies the fields Unity would serialize (all fields of the engine's own classes); references into the copied hierarchy are remapped.
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			Assembly engine = typeof(Object).Assembly;
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engineType && !IsSerialized(f))
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral)
				return false;
			if (!f.IsPublic && !HasAttribute(f, "SerializeField"))
				return false;
			return IsSerializableType(f.FieldType);
		}

		static bool HasAttribute(FieldInfo f, string name)
		{
			foreach (object a in f.GetCustomAttributes(true))
			{
				string n = a.GetType().Name;
				if (n == name || n == name + "Attribute")
					return true;
			}
			return false;
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t))
				return false;
			return t.IsSerializable || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
		}

		// Unity objects outside the copy stay shared; arrays, lists, dictionaries, serializable classes and the engine's own state are copied once each.
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null)
				return null;
			object done;
			// Each source object is copied once and every later reference to it gets that same
			// copy, so two fields sharing one plain serializable class instance still share one
			// instance in the clone, while Unity serializes such classes inline and gives each
			// field its own copy.
			if (map.TryGetValue(v, out done))
				return done;
			Type t = v.GetType();
			// Value types are returned as they are, so a serializable struct holding a list or
			// array keeps sharing it with the original, while Unity copies what such a struct
			// holds.
			if (v is Object || t.IsValueType || v is string || v is Delegate)
				return v;
			if (v is Array a)
			{
				if (a.Rank != 1)
					return v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map));
				return list;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				map[v] = dict;
				foreach (DictionaryEntry e in (IDictionary)v)
					dict[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
				return dict;
			}
			bool system = t.Namespace != null && t.Namespace.StartsWith("System");
			if (t.Assembly != typeof(Object).Assembly && (!t.IsSerializable || system))
				return v;
			object c = New(t);
			map[v] = c;
			CopyFields(v, c, map);
			return c;
		}
	}
}
