// Stand-in for Unity's UnityEngine.Camera: viewport and screen mapping of an orthographic camera; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static List<Camera> s_cameras = new List<Camera>();

		float m_aspect = -1f;

		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public TransparencySortMode transparencySortMode;

		public Camera()
		{
			s_cameras.Add(this);
		}

		// the enabled cameras of active objects
		public static Camera[] allCameras
		{
			get
			{
				s_cameras.RemoveAll(c => c == null);
				return s_cameras.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy).ToArray();
			}
		}

		// no tags are kept: the main camera is the first enabled one made
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				return all.Length > 0 ? all[0] : null;
			}
		}

		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }

		// width over height of the pixel rect unless set
		public float aspect
		{
			get
			{
				if (m_aspect > 0f)
					return m_aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_aspect = value; }
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		/// <summary>
		/// Every camera is mapped here as orthographic, whatever orthographic holds; Unity uses a
		/// perspective projection when it is false.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = orthographicSize;
			Vector3 local = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
			return transform.position + transform.rotation * local;
		}

		Vector3 WorldToViewportPoint(Vector3 p)
		{
			float h = orthographicSize;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (s.x - r.x) / r.width : 0f, r.height != 0f ? (s.y - r.y) / r.height : 0f, s.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
	}
}
