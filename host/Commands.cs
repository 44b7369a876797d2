// The host's commands: run the player loop, tap and press objects and drag scroll views as NGUI's
// UICamera would, set the input stand-in, type into a UIInput, and print the screen (the active
// objects, with the state of each AudioSource that has a clip).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;

static class Commands
{
	public static void Run(TextReader input)
	{
		string line;
		while (!Application.quitRequested && (line = input.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			string rest = words.Length > 1 ? words[1].Trim() : "";
			Console.Out.WriteLine("> " + line.Trim());
			switch (words[0])
			{
				case "frames": Frames(int.Parse(rest)); break;
				case "wait": Frames((int)System.Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / Time.frameTime)); break;
				case "click": Tap(rest, "OnPress", true, "OnPress", false, "OnClick", null); break;
				case "press": Hold(rest, true); break;
				case "release": Hold(rest, false); break;
				case "key": Key(rest); break;
				case "axis": Axis(rest); break;
				case "tilt": Input.acceleration = Vector(rest); break;
				case "type": TypeText(rest); break;
				case "sendmessage": SendMessage(rest); break;
				case "drag": Gesture(rest, "drag"); break;
				case "pinch": Gesture(rest, "pinch"); break;
				case "tap": Gesture(rest, "tap"); break;
				case "scroll": Scroll(rest); break;
				case "pause": PlayerLoop.SendApplicationMessage("OnApplicationFocus", false); PlayerLoop.SendApplicationMessage("OnApplicationPause", true); break;
				case "resume": PlayerLoop.SendApplicationMessage("OnApplicationPause", false); PlayerLoop.SendApplicationMessage("OnApplicationFocus", true); break;
				case "tree": foreach (GameObject root in PlayerLoop.Roots()) Print(root.transform, 0); break;
				case "quit": return;
				default: Console.Out.WriteLine("Unknown command: " + words[0]); break;
			}
		}
	}

	/// <summary>`sendmessage OBJECT METHOD [ARG]`: the Android host's UnityPlayer.UnitySendMessage, e.g. a
	/// carrier's billing answer to RecvAndroidMessage.OnCallback; only tests send it.</summary>
	static void SendMessage(string rest)
	{
		string[] words = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		GameObject target = words.Length > 1 ? GameObject.Find(words[0]) : null;
		if (target == null) Console.Out.WriteLine("No active object " + rest);
		else target.SendMessage(words[1], words.Length > 2 ? words[2] : "", SendMessageOptions.RequireReceiver);
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count && !Application.quitRequested; i++) PlayerLoop.Frame();
	}

	/// <summary>The active object named NAME; a path ("Menu/Play") picks among objects of the same name
	/// by the names of their ancestors, in order.</summary>
	static GameObject Find(string path)
	{
		string[] parts = path.Split('/');
		var found = PlayerLoop.liveObjects.Where(go => go.activeInHierarchy && Matches(go.transform, parts, parts.Length - 1)).ToList();
		if (found.Count == 0) Console.Out.WriteLine("No active object " + path);
		else if (found.Count > 1) Console.Out.WriteLine(found.Count + " objects named " + path + ", taking the last");
		return found.LastOrDefault();
	}

	static bool Matches(Transform t, string[] parts, int index)
	{
		if (t.name != parts[index]) return false;
		if (index == 0) return true;
		for (Transform p = t.parent; p != null; p = p.parent)
			if (Matches(p, parts, index - 1)) return true;
		return false;
	}

	static readonly Dictionary<string, GameObject> pressedObjects = new Dictionary<string, GameObject>();

	/// <summary>A press holds a touch on the object (seen through Input's touches and UICamera.Raycast)
	/// until the release of the same NAME; both send OnPress.</summary>
	static void Hold(string path, bool pressed)
	{
		GameObject go;
		if (pressed) pressedObjects[path] = go = Tap(path, "OnPress", true);
		else if (!pressedObjects.Remove(path, out go)) go = Find(path);
		if (go == null) return;
		if (!pressed) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		Collider collider = go.GetComponent<Collider>();
		if (collider == null) return;
		var position = new Vector2(collider.GetInstanceID(), 0f);
		Input.touches.RemoveAll(t => t.position == position);
		UICamera.held.Remove(position);
		if (!pressed) return;
		Input.touches.Add(new Touch { fingerId = Input.touches.Count, position = position, phase = TouchPhase.Stationary });
		UICamera.held[position] = collider;
	}

	/// <summary>Sends the messages (name, argument pairs) to the object, one after the other, as
	/// NGUI's UICamera would: not to a disabled button or collider, nor under a disabled camera.</summary>
	static GameObject Tap(string path, params object[] messages)
	{
		GameObject go = Find(path);
		if (go == null) return null;
		Collider collider = go.GetComponent<Collider>();
		UIButton button = go.GetComponent<UIButton>();
		UICamera camera = go.GetComponentInParent<UICamera>();
		if ((collider != null && !collider.enabled) || (button != null && !button.isEnabled) || (camera != null && !camera.enabled))
		{
			Console.Out.WriteLine(path + " takes no taps now");
			return null;
		}
		for (int i = 0; i < messages.Length; i += 2)
			if (go) go.SendMessage((string)messages[i], messages[i + 1], SendMessageOptions.DontRequireReceiver);
		return go;
	}

	static void Key(string rest)
	{
		int space = rest.LastIndexOf(' ');
		Input.SetKey(rest.Substring(0, space), rest.Substring(space + 1) == "down");
	}

	static void Axis(string rest)
	{
		int space = rest.LastIndexOf(' ');
		Input.SetAxis(rest.Substring(0, space), float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture));
	}

	static Vector3 Vector(string rest)
	{
		float[] v = rest.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		return new Vector3(v[0], v[1], v[2]);
	}

	/// <summary>One finger's gesture on the screen, a frame a step, as the Input.Touches library sees it:
	/// `drag X1 Y1 X2 Y2`, `pinch X Y MAGNITUDE`, `tap X Y` (screen pixels).</summary>
	static void Gesture(string rest, string kind)
	{
		float[] v = rest.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		var at = new Vector2(v[0], v[1]);
		var to = kind == "drag" ? new Vector2(v[2], v[3]) : at;
		Input.touches.Add(new Touch { fingerId = Input.touches.Count, position = at, phase = TouchPhase.Began });
		global::Gesture.Touch(at, true);
		Frames(1);
		if (kind == "drag") global::Gesture.Drag(at, to);
		if (kind == "pinch") global::Gesture.Pinch(v[2]);
		global::Gesture.Touch(to, false);
		Frames(1);
		if (kind == "drag") global::Gesture.DragEnd(to);
		global::Gesture.TouchUp(to);
		Input.touches.RemoveAll(t => t.position == at && t.phase == TouchPhase.Began);
		Frames(1);
	}

	/// <summary>`scroll NAME DX DY`: a finger drags the scroll view NAME (or the one NAME's UIDragScrollView passes drags to)
	/// by DX, DY screen pixels, a frame a step, as UICamera's press, drag and release reach it.</summary>
	static void Scroll(string rest)
	{
		string[] words = rest.Split(' ');
		GameObject go = Find(words[0]);
		if (go == null) return;
		UIDragScrollView item = go.GetComponent<UIDragScrollView>();
		UIScrollView view = go.GetComponent<UIScrollView>() ?? (item != null ? item.scrollView ?? go.GetComponentInParent<UIScrollView>() : null);
		if (view == null) { Console.Out.WriteLine(words[0] + " is no scroll view"); return; }
		view.Press(true);
		Frames(1);
		view.Drag(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
		Frames(1);
		view.Press(false);
		Frames(1);
	}

	static void TypeText(string rest)
	{
		int space = rest.IndexOf(' ');
		GameObject go = Find(space < 0 ? rest : rest.Substring(0, space));
		UIInput field = go != null ? go.GetComponent<UIInput>() : null;
		try
		{
			if (field != null) field.Submit(space < 0 ? "" : rest.Substring(space + 1));
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	static void Print(Transform t, int depth)
	{
		if (!t.gameObject.activeSelf) return;
		var parts = new List<string> { new string(' ', depth * 2) + t.name };
		var components = t.gameObject.components.Where(c => !(c is Transform))
			.Select(c => c.GetType().Name + (c is Behaviour b && !b.enabled ? "(off)" : "")).ToList();
		if (components.Count > 0) parts.Add("[" + string.Join(", ", components) + "]");
		UILabel label = t.GetComponent<UILabel>();
		if (label != null) parts.Add("\"" + label.text + "\"");
		UISprite sprite = t.GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) parts.Add("sprite=" + sprite.spriteName);
		Sprite mesh = t.GetComponent<Sprite>();
		if (mesh != null) parts.Add("size=" + mesh.size.x.ToString("0.##", CultureInfo.InvariantCulture) + "x" + mesh.size.y.ToString("0.##", CultureInfo.InvariantCulture));
		UIToggle toggle = t.GetComponent<UIToggle>();
		if (toggle != null) parts.Add("value=" + toggle.value);
		foreach (AudioSource a in t.GetComponents<AudioSource>().Where(a => a.clip != null))
			parts.Add(string.Format(CultureInfo.InvariantCulture, "audio({0} vol={1:0.###} pitch={2:0.###} pan={3:0.###}{4}{5}{6})", a.clip.name,
				a.volume, a.pitch, a.pan, a.loop ? " loop" : "", a.isPlaying ? " playing" : "", a.mute ? " muted" : ""));
		Console.Out.WriteLine(string.Join(" ", parts));
		foreach (Transform child in t.children.ToArray()) Print(child, depth + 1);
	}
}
