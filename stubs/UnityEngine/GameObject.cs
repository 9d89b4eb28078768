// Stand-in for Unity's UnityEngine.GameObject: a named, active/inactive holder of components in the hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_prefab;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_all.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public GameObject gameObject { get { return this; } }
		public int layer;
		public string tag = "Untagged";
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }

		// Active in a live hierarchy (not part of a prefab): its behaviours get messages.
		internal bool IsLive { get { return activeInHierarchy && !m_transform.root.gameObject.m_prefab; } }

		public void SetActive(bool value)
		{
			if (value == m_activeSelf)
				return;
			List<KeyValuePair<GameObject, bool>> before = EngineLoop.LiveStates(m_transform);
			m_activeSelf = value;
			EngineLoop.ApplyLiveChanges(before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Only the first type named by each RequireComponent is added here; Unity adds the second
		/// and third as well.
		/// </summary>
		public Component AddComponent(Type type)
		{
			// the components it requires come first, as in Unity
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!m_components.Exists(c => r.m_Type0.IsInstanceOfType(c)))
					AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			if (EngineLoop.Loading)
				Serialization.FillDefaults(c);
			m_components.Add(c);
			EngineLoop.Register(c);
			if (IsLive)
				EngineLoop.Activate(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T t)
					return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components)
				if (c is T t)
					list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (Component c in GetComponentsInChildren<Component>(false))
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(m_transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			GameObject go = t.gameObject;
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.m_components)
				if (c is T x)
					list.Add(x);
			foreach (Transform child in t.m_children)
				Collect(child, includeInactive, list);
		}

		// Calls the method on every behaviour of this object.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!EngineLoop.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Calls the method on every behaviour of this object and its active children.
		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in GetComponentsInChildren<Transform>())
				any |= EngineLoop.Send(t.gameObject, methodName, null);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// The first live active object with that name.
		public static GameObject Find(string name)
		{
			// A name holding '/' is matched whole here, unlike Unity, which reads it as a path
			// down the hierarchy.
			foreach (GameObject go in s_all)
				if (go.name == name && go.IsLive)
					return go;
			return null;
		}
	}
}
