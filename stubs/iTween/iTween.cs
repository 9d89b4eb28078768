// Stand-in for iTween: tweens of a GameObject's position, scale and rotation, moved on the frame loop.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutSine,
		easeInOutSine,
		easeOutExpo,
		easeOutBounce
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong
	}

	enum Kind
	{
		MoveTo,
		MoveFrom,
		ScaleTo,
		ScaleFrom,
		RotateTo,
		RotateBy,
		ShakePosition
	}

	// The tween that the last call started.
	public static iTween LastTweenLaunched;

	Hashtable m_args;
	Kind m_kind;
	float m_time;
	float m_delay;
	EaseType m_easeType;
	LoopType m_loopType;
	bool m_isLocal;
	bool m_started;
	bool m_reverse;
	float m_elapsed;
	Vector3 m_from;
	Vector3 m_to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		// An odd trailing argument is dropped here, whereas iTween logs an error and returns null
		// when the count is odd.
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveFrom); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleFrom); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateTo); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.ShakePosition); }

	public static void RotateBy(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), Kind.RotateBy);
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		// A new tween of the same property replaces the running one, as iTween does.
		foreach (iTween other in target.GetComponents<iTween>())
			if (Property(other.m_kind) == Property(kind))
			{
				other.enabled = false;
				Destroy(other);
			}
		iTween tween = target.AddComponent<iTween>();
		tween.m_args = args;
		tween.m_kind = kind;
		tween.m_time = args.Contains("time") ? ToFloat(args["time"]) : 1f;
		tween.m_delay = args.Contains("delay") ? ToFloat(args["delay"]) : 0f;
		tween.m_easeType = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
		tween.m_loopType = args.Contains("looptype") ? (LoopType)args["looptype"] : LoopType.none;
		tween.m_isLocal = args.Contains("islocal") ? (bool)args["islocal"] : kind == Kind.RotateBy;
		LastTweenLaunched = tween;
	}

	static int Property(Kind kind)
	{
		switch (kind)
		{
			case Kind.MoveTo:
			case Kind.MoveFrom:
				return 0;
			case Kind.ScaleTo:
			case Kind.ScaleFrom:
				return 1;
			case Kind.RotateTo:
			case Kind.RotateBy:
				return 2;
			default:
				return 3;
		}
	}

	static float ToFloat(object o)
	{
		return System.Convert.ToSingle(o);
	}

	// A tween destroyed or disabled this frame moves no more and calls nothing back, as Unity runs no Update for it.
	bool Stopped { get { return !enabled || EngineLoop.s_pendingDestroys.Contains(this); } }

	void Update()
	{
		if (Stopped)
			return;
		if (!m_started)
		{
			// The "ignoretimescale" argument is not read, so delay and progress always follow the
			// scaled Time.deltaTime, whereas iTween can run on unscaled time.
			m_delay -= Time.deltaTime;
			if (m_delay > 0f)
				return;
			m_started = true;
			Begin();
			Callback("onstart");
		}
		m_elapsed += Time.deltaTime;
		float t = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
		Apply(m_reverse ? 1f - t : t);
		Callback("onupdate");
		if (t < 1f)
			return;
		switch (m_loopType)
		{
			case LoopType.loop:
				m_elapsed = 0f;
				break;
			case LoopType.pingPong:
				m_elapsed = 0f;
				m_reverse = !m_reverse;
				break;
			default:
				if (m_kind == Kind.ShakePosition)
					Set(m_from);
				Callback("oncomplete");
				Destroy(this);
				break;
		}
	}

	// Reads the start and end values when the tween begins.
	void Begin()
	{
		Vector3 current = Get();
		Vector3 target = current;
		switch (m_kind)
		{
			case Kind.MoveTo:
			case Kind.MoveFrom:
				target = Read("position", current);
				break;
			case Kind.ScaleTo:
			case Kind.ScaleFrom:
				target = Read("scale", current);
				break;
			case Kind.RotateTo:
				target = Read("rotation", current);
				for (int i = 0; i < 3; i++)
					target[i] = current[i] + Mathf.DeltaAngle(current[i], target[i]);
				break;
			case Kind.RotateBy:
				target = current + (Vector3)m_args["amount"] * 360f;
				break;
			case Kind.ShakePosition:
				target = (Vector3)m_args["amount"];
				break;
		}
		if (m_kind == Kind.MoveFrom || m_kind == Kind.ScaleFrom)
		{
			m_from = target;
			m_to = current;
		}
		else
		{
			m_from = current;
			m_to = target;
		}
		if (m_args.Contains("speed") && m_kind != Kind.ShakePosition)
		{
			float speed = ToFloat(m_args["speed"]);
			m_time = speed > 0f ? Vector3.Distance(m_from, m_to) / speed : 0f;
		}
	}

	// A vector from the "name" argument, or from its "x", "y", "z" arguments over the current value.
	Vector3 Read(string name, Vector3 current)
	{
		if (m_args.Contains(name))
			return (Vector3)m_args[name];
		Vector3 v = current;
		if (m_args.Contains("x"))
			v.x = ToFloat(m_args["x"]);
		if (m_args.Contains("y"))
			v.y = ToFloat(m_args["y"]);
		if (m_args.Contains("z"))
			v.z = ToFloat(m_args["z"]);
		return v;
	}

	void Apply(float t)
	{
		if (m_kind == Kind.ShakePosition)
		{
			// A random offset within the amount, fading out over the time.
			float fade = 1f - t;
			Vector3 offset = new Vector3(Random.Range(-m_to.x, m_to.x), Random.Range(-m_to.y, m_to.y), Random.Range(-m_to.z, m_to.z));
			Set(m_from + offset * fade);
			return;
		}
		float e = Ease(m_easeType, t);
		Set(m_from + (m_to - m_from) * e);
	}

	Vector3 Get()
	{
		Transform tr = transform;
		switch (Property(m_kind))
		{
			case 1:
				return tr.localScale;
			case 2:
				return m_isLocal ? tr.localEulerAngles : tr.eulerAngles;
			default:
				return m_isLocal ? tr.localPosition : tr.position;
		}
	}

	void Set(Vector3 v)
	{
		Transform tr = transform;
		switch (Property(m_kind))
		{
			case 1:
				tr.localScale = v;
				break;
			case 2:
				if (m_isLocal)
					tr.localEulerAngles = v;
				else
					tr.eulerAngles = v;
				break;
			default:
				if (m_isLocal)
					tr.localPosition = v;
				else
					tr.position = v;
				break;
		}
	}

	// Sends the callback named by the argument to its target, or to this object.
	void Callback(string name)
	{
		if (Stopped || !m_args.Contains(name))
			return;
		GameObject target = m_args.Contains(name + "target") ? (GameObject)m_args[name + "target"] : gameObject;
		if (target != null)
			target.SendMessage((string)m_args[name], null, SendMessageOptions.DontRequireReceiver);
	}

	static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeOutSine:
				return Mathf.Sin(t * Mathf.PI * 0.5f);
			case EaseType.easeInOutSine:
				return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeOutBounce:
				if (t < 1f / 2.75f)
					return 7.5625f * t * t;
				if (t < 2f / 2.75f)
				{
					t -= 1.5f / 2.75f;
					return 7.5625f * t * t + 0.75f;
				}
				if (t < 2.5f / 2.75f)
				{
					t -= 2.25f / 2.75f;
					return 7.5625f * t * t + 0.9375f;
				}
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			default:
				return t;
		}
	}
}
