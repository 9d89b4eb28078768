// The stand-in's frame loop, called by the host in the place of Unity's player loop: lifecycle messages, coroutines, destroys, input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<Object> s_pendingDestroys = new List<Object>();
		internal static readonly List<AsyncOperation> s_pendingLoads = new List<AsyncOperation>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static List<Object> s_deferred;
		static float s_fixedTime;

		// Set by Application.Quit.
		public static bool quitRequested { get; internal set; }

		// Runs one frame: pending level loads, Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.
		public static void Step()
		{
			Time.Advance();
			foreach (AsyncOperation op in s_pendingLoads.ToArray())
			{
				s_pendingLoads.Remove(op);
				op.m_work?.Invoke();
				op.isDone = true;
			}
			StartNew();
			MonoBehaviour[] behaviours = s_behaviours.ToArray();
			// the physics steps of the frame, at Time.fixedDeltaTime
			for (s_fixedTime += Time.deltaTime; s_fixedTime >= Time.fixedDeltaTime; s_fixedTime -= Time.fixedDeltaTime)
				foreach (MonoBehaviour b in behaviours)
					if (Runs(b) && b.m_started)
						Call(b, "FixedUpdate");
			foreach (MonoBehaviour b in behaviours)
				if (Runs(b) && b.m_started)
					Call(b, "Update");
			// what became active during Update starts before LateUpdate, as in Unity
			StartNew();
			// animations move on, and their clips' events are sent
			Animation.s_all.RemoveAll(a => a.m_destroyed);
			foreach (Animation a in Animation.s_all.ToArray())
				if (a.m_gameObject != null && a.m_gameObject.IsLive)
					a.Sync();
			// Here coroutines resume after the animations have moved on; Unity resumes them right
			// after Update and moves animations afterwards, before LateUpdate.
			foreach (Coroutine c in s_coroutines.ToArray())
				if (Alive(c) && c.Ready)
					c.Run();
			foreach (MonoBehaviour b in behaviours)
				if (Runs(b) && b.m_started)
					Call(b, "LateUpdate");
			foreach (Coroutine c in s_coroutines.ToArray())
				if (Alive(c) && c.m_atEndOfFrame)
					c.Run();
			s_coroutines.RemoveAll(c => c.m_done);
			while (s_pendingDestroys.Count > 0)
			{
				Object o = s_pendingDestroys[0];
				s_pendingDestroys.RemoveAt(0);
				DestroyNow(o);
			}
			Input.EndFrame();
		}

		// Start, once, for each enabled behaviour that has not had it
		static void StartNew()
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (Runs(b) && !b.m_started)
				{
					b.m_started = true;
					Call(b, "Start");
				}
		}

		// Sends OnApplicationQuit to every behaviour, as Unity does when the player closes.
		public static void Quit()
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (!b.m_destroyed && b.m_gameObject.IsLive)
					Call(b, "OnApplicationQuit");
		}

		// Whether a scene is being built.
		internal static bool Loading { get { return s_deferred != null; } }

		// While a scene is being built, Awake and OnEnable wait until EndScene (fields are set first, as Unity loads them).
		public static void BeginScene() { s_deferred = new List<Object>(); }

		public static void EndScene()
		{
			List<Object> list = s_deferred;
			s_deferred = null;
			foreach (Object o in list)
				Serialization.FillDefaults(o);
			foreach (Object o in list)
			{
				if (o is Component c)
				{
					if (c.m_gameObject != null && c.m_gameObject.IsLive)
						Activate(c);
				}
				else
					Awaken((ScriptableObject)o);
			}
		}

		// A prefab: a hierarchy that is never live itself, only its instances.
		public static void MarkAsPrefab(GameObject root) { root.m_prefab = true; }
		public static bool IsPrefab(GameObject go) { return go.transform.root.gameObject.m_prefab; }

		// The root objects of the scene (prefabs left out), in creation order.
		public static List<GameObject> Roots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in GameObject.s_all)
				if (go.transform.parent == null && !go.m_prefab)
					roots.Add(go);
			return roots;
		}

		// Keyboard and mouse state for the next frame: a key pressed for one frame, held, or let go.
		public static void PressKey(KeyCode key) { Input.Press(key, true); }
		public static void HoldKey(KeyCode key) { Input.Press(key, false); }
		public static void ReleaseKey(KeyCode key) { Input.Release(key); }
		public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }
		public static void SetAxis(string axis, float value) { Input.s_axes[axis] = value; }

		static bool Runs(MonoBehaviour b) { return !b.m_destroyed && b.enabled && b.m_gameObject != null && b.m_gameObject.IsLive; }
		static bool Alive(Coroutine c) { return !c.m_done && !c.m_owner.m_destroyed; }

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour b)
				s_behaviours.Add(b);
		}

		// A component joins a live object: Awake, then OnEnable if enabled.
		internal static void Activate(Component c)
		{
			if (c.m_destroyed)
				return;
			if (s_deferred != null)
			{
				s_deferred.Add(c);
				return;
			}
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Call(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && !c.m_destroyed && c.m_gameObject.IsLive)
				Call(c, "OnEnable");
		}

		internal static void Deactivate(Component c)
		{
			if (c is Behaviour b && b.enabled && c.m_awoken)
				Call(c, "OnDisable");
			if (c is MonoBehaviour m)
				StopCoroutines(m);
		}

		internal static void Awaken(ScriptableObject so)
		{
			if (s_deferred != null)
			{
				s_deferred.Add(so);
				return;
			}
			Call(so, "Awake");
			Call(so, "OnEnable");
		}

		// The live state of each object under root, taken before a change of activity or parent.
		internal static List<KeyValuePair<GameObject, bool>> LiveStates(Transform root)
		{
			List<KeyValuePair<GameObject, bool>> list = new List<KeyValuePair<GameObject, bool>>();
			foreach (Transform t in root.gameObject.GetComponentsInChildren<Transform>(true))
				list.Add(new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.IsLive));
			return list;
		}

		internal static void ApplyLiveChanges(List<KeyValuePair<GameObject, bool>> before)
		{
			foreach (KeyValuePair<GameObject, bool> p in before)
			{
				bool live = p.Key.IsLive;
				if (live == p.Value)
					continue;
				foreach (Component c in p.Key.m_components.ToArray())
				{
					if (live)
						Activate(c);
					else
						Deactivate(c);
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.m_destroyed)
				return;
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform.m_children.ToArray())
					DestroyNow(child.gameObject);
				bool live = go.IsLive;
				foreach (Component c in go.m_components.ToArray())
					DestroyComponent(c, live);
				Transform t = go.transform;
				if (t.m_parent != null)
					t.m_parent.m_children.Remove(t);
				t.m_parent = null;
				GameObject.s_all.Remove(go);
				go.m_destroyed = true;
			}
			else if (o is Component c)
			{
				DestroyComponent(c, c.m_gameObject != null && c.m_gameObject.IsLive);
				c.m_gameObject?.m_components.Remove(c);
			}
			else
			{
				if (o is ScriptableObject)
				{
					Call(o, "OnDisable");
					Call(o, "OnDestroy");
				}
				o.m_destroyed = true;
			}
		}

		static void DestroyComponent(Component c, bool live)
		{
			if (c.m_destroyed)
				return;
			if (live)
				Deactivate(c);
			if (c.m_awoken)
				Call(c, "OnDestroy");
			c.m_destroyed = true;
			if (c is MonoBehaviour b)
			{
				StopCoroutines(b);
				s_behaviours.Remove(b);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			s_coroutines.Add(c);
			c.Run();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines)
				if (c.m_owner == (object)owner)
					c.m_done = true;
		}

		// Calls a message method (public or private, declared in the class or a base class) if the object has one.
		internal static bool Call(Object target, string method)
		{
			MethodInfo m = Find(target.GetType(), method);
			if (m == null)
				return false;
			object result = Invoke(target, m, null);
			if (result is IEnumerator routine && target is MonoBehaviour b)
				StartCoroutine(b, routine);
			return true;
		}

		// Runs a named method with no argument or one argument on each behaviour of the object.
		internal static bool Send(GameObject go, string method, object value)
		{
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour))
					continue;
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = null;
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == method && mi.GetParameters().Length <= 1)
							m = mi;
					if (m == null)
						continue;
					object[] args = null;
					if (m.GetParameters().Length == 1)
					{
						Type p = m.GetParameters()[0].ParameterType;
						// an animation event passes an enum as its int
						args = new object[] { p.IsEnum && value is int i ? Enum.ToObject(p, i) : value };
					}
					Invoke(c, m, args);
					any = true;
					break;
				}
			}
			return any;
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo Find(Type type, string name)
		{
			if (!s_methods.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				s_methods[type] = byName;
			}
			if (!byName.TryGetValue(name, out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
					found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				byName[name] = found;
			}
			return found;
		}
	}
}
