// Stand-in for Unity's UnityEngine.Transform: the object hierarchy with local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get
			{
				if (m_parent == null)
					return m_localScale;
				// Only the parts are multiplied along each axis, so under a rotated, non-uniformly
				// scaled parent this differs from Unity, whose lossyScale is taken from the world
				// matrix and reflects the rotation.
				Vector3 p = m_parent.lossyScale;
				return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
			}
		}

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the list here, while Unity
		/// throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }

		// Keeps the world position, rotation and scale; behaviours wake or sleep with the new parent's activity.
		void SetParent(Transform newParent)
		{
			if (newParent == m_parent)
				return;
			List<KeyValuePair<GameObject, bool>> before = EngineLoop.LiveStates(this);
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = newParent;
			if (newParent != null)
				newParent.m_children.Add(this);
			position = pos;
			rotation = rot;
			Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
			m_localScale = new Vector3(Div(scale.x, p.x), Div(scale.y, p.y), Div(scale.z, p.z));
			EngineLoop.ApplyLiveChanges(before);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
			Vector3 l = m_localRotation * s + m_localPosition;
			return m_parent == null ? l : m_parent.TransformPoint(l);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(m_localRotation) * (l - m_localPosition);
			return new Vector3(Div(r.x, m_localScale.x), Div(r.y, m_localScale.y), Div(r.z, m_localScale.z));
		}
	}
}
