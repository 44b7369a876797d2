// Stand-in for NGUI's UIInput: a text field that keeps its value in its label, validates it as typing would, and runs onChange and, when the host submits text, onSubmit.
namespace NGUI
{
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;

	public class UIInput : MonoBehaviour
	{
		public enum KeyboardType { Default }

		/// <summary>Answers the character to add at charIndex of text, or '\0' to drop it.</summary>
		public delegate char OnValidate(string text, int charIndex, char addedChar);

		[SerializeField] UILabel mLabel;
		[SerializeField] string mValue = "";
		public int characterLimit;
		public KeyboardType keyboardType = KeyboardType.Default;
		public OnValidate onValidate;
		public List<EventDelegate> onSubmit = new List<EventDelegate>();
		public List<EventDelegate> onChange = new List<EventDelegate>();

		/// <summary>The label showing the text: the one given, else the first in its children; with none,
		/// a child named label gets one, as the engine stand-in does for the game's own unset fields.</summary>
		public UILabel label
		{
			get
			{
				if (mLabel == null)
				{
					UILabel[] labels = GetComponentsInChildren<UILabel>(true);
					mLabel = labels.Length > 0 ? labels[0] : NGUITools.AddChild<UILabel>(gameObject);
					if (labels.Length == 0) mLabel.name = "label";
				}
				return mLabel;
			}
			set { mLabel = value; }
		}

		/// <summary>Validated and cut to characterLimit; a change shows in the label and runs onChange.</summary>
		public string value
		{
			get { return mValue; }
			set
			{
				string text = Validate(value);
				if (text == mValue) return;
				mValue = text;
				label.text = text;
				EventDelegate.Execute(onChange);
			}
		}

		/// <summary>The host's typing: sets the text as typed, then submits it.</summary>
		internal void Submit(string text)
		{
			TouchScreenKeyboard.visible = true;  // the touch keyboard is up while the host types
			value = text;
			TouchScreenKeyboard.visible = false;
			EventDelegate.Execute(onSubmit);
		}

		string Validate(string text)
		{
			if (string.IsNullOrEmpty(text)) return "";
			var sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				char ch = onValidate != null ? onValidate(sb.ToString(), sb.Length, c) : c;
				if (ch != 0) sb.Append(ch);
			}
			return characterLimit > 0 && sb.Length > characterLimit ? sb.ToString(0, characterLimit) : sb.ToString();
		}
	}
}
