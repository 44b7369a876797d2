/*
 * Relays UI hover, press and click messages from this object to the nearest Menu on it or its
 * ancestors. It calls a method on that Menu whose name is a fixed prefix plus a configured suffix.
 * Start finds the target; until then, or if none exists, the handlers only play the press sound.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

[ExecuteInEditMode]
public class MenuButton : MonoBehaviour {
	public string functionName;
	public string onHoverFunctionNameSuffix;
	public string onPressFunctionNameSuffix;
	public Menu clickTarget;
	public System.Action<MenuButton> clickListener;

	/// <summary>
	/// Events built below hold this same list, not a copy, so later SetArgument calls change what
	/// they see.
	/// </summary>
	public List<string> arguments = new List<string>();

	public abstract class Event {
		public List<string> arguments;
		public Event(List<string> args) {
			arguments = args;
		}
	}
	public class ClickEvent : Event {
		public ClickEvent(List<string> args) : base(args) {
		}
	}
	public class HoverEvent : Event {
		public bool isOver;
		public HoverEvent(bool isOver, List<string> args) : base(args) {
			this.isOver = isOver;
		}
	}
	public class PressEvent : Event {
		public bool pressed;
		public PressEvent(bool pressed, List<string> args) : base(args) {
			this.pressed = pressed;
		}
	}

	void Start() {
		clickTarget = GetComponentBackwards<Menu>(gameObject);
	}
	/// <summary>
	/// Appends arg until index fits, then sets that slot; from an empty list, SetArgument(2, "x")
	/// yields three "x" entries.
	/// </summary>
	public void SetArgument(int index, string arg) {
		while (arguments.Count < index + 1) {
			arguments.Add(arg);
		}
		arguments[index] = arg;
	}

	void OnHover(bool isOver) {
		if (clickTarget != null && !string.IsNullOrEmpty(onHoverFunctionNameSuffix)) {
			HoverEvent e = new HoverEvent(isOver, arguments);
			clickTarget.SendMessage("OnHover" + onHoverFunctionNameSuffix, e, SendMessageOptions.DontRequireReceiver);
		}
	}
	void OnPress(bool pressed) {
		if (pressed) {
			GameSoundManager.instance.PlayMenuClick();
		}
		if (clickTarget != null && !string.IsNullOrEmpty(onPressFunctionNameSuffix)) {
			clickTarget.SendMessage("OnPress" + onPressFunctionNameSuffix, pressed, SendMessageOptions.DontRequireReceiver);
		}
	}
	void OnClick() {
		if (clickTarget != null) {
			if (!string.IsNullOrEmpty(functionName)) {
				// The listener runs before the message, and only when both a target and
				// functionName exist.
				if (clickListener != null) clickListener(this);
				ClickEvent e = new ClickEvent(arguments);
				clickTarget.SendMessage("OnClick" + functionName, e, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Checks the given object, then each parent up the hierarchy, returning null if none has a T.
	/// </summary>
	T GetComponentBackwards<T>(GameObject searchFrom) where T : Component {
		T result = searchFrom.GetComponent<T>();
		if (result == null) {
			var parent = searchFrom.transform.parent;
			if (parent) {
				result = GetComponentBackwards<T>(parent.gameObject);
			}
		}
		return result;
	}

	protected virtual void SwitchMenu(string nextMenu) {
		// The literal "Back" pops the top menu; any other string is pushed as a menu name.
		if(nextMenu == "Back") {
			MenuSystem.instance.Pop();
		} else {
			MenuSystem.instance.Push(nextMenu);
		}
	}

	[Conditional("UNITY_EDITOR")]
	protected virtual void AssertStart() {
	}
}
