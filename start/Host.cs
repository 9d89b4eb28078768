using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

// Unity's part: the scene that holds BtmMain, the frame loop, the keyboard and mouse, and a text dump in place of the renderer.
public class Host
{
	private readonly string m_dataFolder;
	private bool m_started;

	public Host(string _dataFolder)
	{
		m_dataFolder = _dataFolder;
	}

	// data/ beside the project: walks up from the program's folder
	public static string FindDataFolder()
	{
		string dir = AppContext.BaseDirectory;
		while (dir != null)
		{
			string data = Path.Combine(dir, "data");
			if (Directory.Exists(data) && File.Exists(Path.Combine(data, "chapters.json")))
				return data;
			dir = Path.GetDirectoryName(dir);
		}
		return Path.Combine(Directory.GetCurrentDirectory(), "data");
	}

	public void Start()
	{
		if (m_started)
			return;
		m_started = true;
		// the platform's documents folder, where the game keeps its save: the save folder of the setting
		Environment.SetEnvironmentVariable("HOME", Application.persistentDataPath);
		// and its application data folder, where the game keeps the levels it downloads
		string appData = Path.Combine(Application.persistentDataPath, ".config");
		Directory.CreateDirectory(appData);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
		Scene.Build(m_dataFolder);
	}

	public void Frames(int _count)
	{
		Start();
		for (int i = 0; i < _count && !EngineLoop.quitRequested; i++)
			EngineLoop.Step();
	}

	public int Run(TextReader _script, TextWriter _output)
	{
		string line;
		while ((line = _script.ReadLine()) != null)
		{
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				continue;
			string arg = words.Length > 1 ? words[1] : null;
			switch (words[0])
			{
				case "args":
					// taken by the program before the start: the game reads them from the command line
					break;
				case "wait":
					Frames(int.Parse(arg));
					break;
				case "key":
					Start();
					EngineLoop.PressKey(ParseKey(arg));
					Frames(1);
					break;
				case "hold":
					EngineLoop.HoldKey(ParseKey(arg));
					break;
				case "release":
					EngineLoop.ReleaseKey(ParseKey(arg));
					break;
				case "click":
					Start();
					if (!Click(arg))
						_output.WriteLine("click: no active button '{0}'", arg);
					break;
				case "set":
					Start();
					if (!Set(arg, words.Length > 2 ? string.Join(" ", words[2..]) : ""))
						_output.WriteLine("set: no active slider, toggle or popup '{0}'", arg);
					break;
				case "add":
					Start();
					if (!Add(words[1..]))
						_output.WriteLine("add: no behaviour '{0}'", arg);
					break;
				case "dump":
					Start();
					_output.Write(Dump());
					break;
				case "quit":
					Start();
					Quit();
					return 0;
				default:
					_output.WriteLine("unknown command '{0}'", words[0]);
					return 2;
			}
			if (EngineLoop.quitRequested)
			{
				Quit();
				return 0;
			}
		}
		if (m_started)
			Quit();
		return 0;
	}

	public void Quit()
	{
		EngineLoop.Quit();
	}

	private static KeyCode ParseKey(string _name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), _name, true);
	}

	// a new GameObject with the named behaviour, as a scene that holds it would have it
	// the other components its object holds may follow (add TestCrouchCharCtrl CharacterController)
	public bool Add(string[] _typeNames)
	{
		Type[] types = Array.ConvertAll(_typeNames, n => typeof(BtmMain).Assembly.GetType(n) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + n));
		if (Array.Exists(types, t => t == null || !typeof(Component).IsAssignableFrom(t)) || !typeof(MonoBehaviour).IsAssignableFrom(types[0]))
			return false;
		EngineLoop.BeginScene();
		GameObject go = new GameObject(_typeNames[0]);
		// an actor as a palette's prefab holds it, with its visual
		for (int i = types.Length - 1; i >= 0; i--)
			if (typeof(ActorBase).IsAssignableFrom(types[i]))
				Palettes.NewActor(go, types[i], eMaterial.None);
			else
				go.AddComponent(types[i]);
		Scene.Wire(go);
		EngineLoop.EndScene();
		return true;
	}

	// an NGUI button is clicked as NGUI does; a screen button by the mouse over it, pressed and let go
	// "parent/name" takes the one under that parent (profile2/buttonSelect)
	public bool Click(string _name)
	{
		int slash = _name.LastIndexOf('/');
		string parent = slash < 0 ? null : _name.Substring(0, slash);
		_name = _name.Substring(slash + 1);
		List<ScreenButton> buttons = new List<ScreenButton>();
		foreach (GameObject go in ActiveObjects())
		{
			if (go.name != _name || parent != null && (go.transform.parent == null || go.transform.parent.name != parent))
				continue;
			UIButton uiButton = go.GetComponent<UIButton>();
			if (uiButton != null)
			{
				uiButton.Click();
				Frames(1);
				return true;
			}
			ScreenButton screenButton = ScreenButtonOf(go);
			if (screenButton != null)
				buttons.Add(screenButton);
		}
		// a screen button held by a field of that name (MenuChapterListButtons.buttonNextChapter, ...)
		foreach (GameObject go in ActiveObjects())
		{
			if (parent != null && go.name != parent)
				continue;
			foreach (BaseScreenButtonBehavior behaviour in go.GetComponents<BaseScreenButtonBehavior>())
			{
				System.Reflection.FieldInfo f = behaviour.GetType().GetField(_name);
				if (f != null && f.GetValue(behaviour) is ScreenButton button)
					buttons.Add(button);
			}
		}
		// several menu screens stand at once: the button of the screen in focus is the one that can be clicked
		ScreenButton target = buttons.Find(b => b.enabled && b.screenFocused) ?? (buttons.Count > 0 ? buttons[0] : null);
		return target != null && Press(target);
	}

	// a slider dragged, a toggle clicked or a popup item chosen to that value: the widget runs its onChange
	public bool Set(string _name, string _value)
	{
		foreach (GameObject go in ActiveObjects())
		{
			if (go.name != _name)
				continue;
			UISlider slider = go.GetComponent<UISlider>();
			UIToggle toggle = go.GetComponent<UIToggle>();
			UIPopupList popup = go.GetComponent<UIPopupList>();
			if (slider != null)
				slider.value = float.Parse(_value, System.Globalization.CultureInfo.InvariantCulture);
			else if (toggle != null)
				toggle.value = bool.Parse(_value);
			else if (popup != null)
				popup.value = _value;
			else
				continue;
			Frames(1);
			return true;
		}
		return false;
	}

	// the mouse over the button, pressed and let go
	private bool Press(ScreenButton _button)
	{
		if (Manager.menu == null)
			return false;
		Rect rect = _button.worldRect;
		EngineLoop.SetMousePosition(Manager.menu.camera.WorldToScreenPoint(new Vector3(rect.x + rect.width / 2, rect.y + rect.height / 2)));
		Frames(1);
		EngineLoop.HoldKey(KeyCode.Mouse0);
		Frames(1);
		EngineLoop.ReleaseKey(KeyCode.Mouse0);
		Frames(1);
		return true;
	}

	// the screen button a behaviour of the object holds (SimpleScreenButton.button, MenuLevel.button, ...)
	private static ScreenButton ScreenButtonOf(GameObject _go)
	{
		foreach (BaseScreenButtonBehavior behaviour in _go.GetComponents<BaseScreenButtonBehavior>())
			foreach (System.Reflection.FieldInfo f in behaviour.GetType().GetFields())
				if (typeof(ScreenButton).IsAssignableFrom(f.FieldType) && f.GetValue(behaviour) != null)
					return (ScreenButton)f.GetValue(behaviour);
		return null;
	}

	private static IEnumerable<GameObject> ActiveObjects()
	{
		Stack<Transform> stack = new Stack<Transform>();
		List<GameObject> roots = EngineLoop.Roots();
		for (int i = roots.Count - 1; i >= 0; i--)
			stack.Push(roots[i].transform);
		while (stack.Count > 0)
		{
			Transform t = stack.Pop();
			if (!t.gameObject.activeSelf)
				continue;
			yield return t.gameObject;
			for (int i = t.childCount - 1; i >= 0; i--)
				stack.Push(t.GetChild(i));
		}
	}

	// every active GameObject with its position, sprite and label text, indented by hierarchy
	public static string Dump()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in EngineLoop.Roots())
			Dump(sb, root.transform, 0);
		return sb.ToString();
	}

	private static void Dump(StringBuilder _sb, Transform _t, int _depth)
	{
		if (!_t.gameObject.activeSelf)
			return;
		Vector3 p = _t.position;
		_sb.Append(' ', _depth * 2).Append(_t.name).AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y);
		tk2dAnimatedSprite anim = _t.GetComponent<tk2dAnimatedSprite>();
		if (anim != null && anim.CurrentClip != null)
			_sb.Append(" clip=").Append(anim.CurrentClip.name);
		tk2dBaseSprite sprite = _t.GetComponent<tk2dBaseSprite>();
		if (sprite != null)
			_sb.Append(" sprite=").Append(sprite.spriteId);
		MenuScreen screen = _t.GetComponent<MenuScreen>();
		if (screen != null)
			_sb.Append(" focus=").Append(screen.focusState);
		UILabel label = _t.GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(label.text))
			_sb.Append(" text=\"").Append(label.text.Replace("\n", "\\n")).Append('"');
		UISlider slider = _t.GetComponent<UISlider>();
		if (slider != null)
			_sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " value={0:0.##}", slider.value);
		UIToggle toggle = _t.GetComponent<UIToggle>();
		if (toggle != null)
			_sb.Append(" value=").Append(toggle.value);
		UIPopupList popup = _t.GetComponent<UIPopupList>();
		if (popup != null)
			_sb.Append(" value=\"").Append(popup.value).Append('"');
		foreach (AudioSource source in _t.GetComponents<AudioSource>())
			if (source.isPlaying)
				_sb.Append(" playing=").Append(source.clip.name);
		_sb.Append('\n');
		for (int i = 0; i < _t.childCount; i++)
			Dump(_sb, _t.GetChild(i), _depth + 1);
	}
}
