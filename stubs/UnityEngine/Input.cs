// Stand-in for the Unity engine's Input: keys, buttons, axes, acceleration and touches are what the
// host's commands set; a key's down and up count in the frame after the command.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, Menu = 319 }
	public enum TouchPhase { Began, Moved, Stationary }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>();
		static readonly HashSet<string> pendingDown = new HashSet<string>(), pendingUp = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static readonly List<Touch> touches = new List<Touch>();

		public static Vector3 acceleration { get; internal set; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		public static bool GetKeyUp(KeyCode key) { return up.Contains(key.ToString()); }
		public static bool GetButton(string name) { return held.Contains(name); }
		public static bool GetButtonUp(string name) { return up.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name); }
		public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
		public static float GetAxisRaw(string name) { return GetAxis(name); }
		public static string[] GetJoystickNames() { return new string[0]; }

		/// <summary>The host's key command: NAME is a KeyCode or a button name.</summary>
		internal static void SetKey(string name, bool pressed)
		{
			if (pressed && held.Add(name)) pendingDown.Add(name);
			if (!pressed && held.Remove(name)) pendingUp.Add(name);
		}

		internal static void SetAxis(string name, float value) { axes[name] = value; }

		internal static void BeginFrame()
		{
			down = new HashSet<string>(pendingDown);
			up = new HashSet<string>(pendingUp);
			pendingDown.Clear();
			pendingUp.Clear();
		}
	}
}
