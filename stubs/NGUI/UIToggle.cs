// Stand-in for NGUI's UIToggle: a check box or radio button that flips on OnClick and runs its onChange delegates with UIToggle.current set.
namespace NGUI
{
	using System.Collections.Generic;
	using UnityEngine;

	public class UIToggle : MonoBehaviour
	{
		static readonly List<UIToggle> list = new List<UIToggle>();

		/// <summary>The toggle whose onChange delegates are running.</summary>
		public static UIToggle current;

		/// <summary>Toggles of the same non-zero group are radio buttons: turning one on turns the others off.</summary>
		public int group;
		public bool startsActive;
		public bool optionCanBeNone;
		public List<EventDelegate> onChange = new List<EventDelegate>();

		bool mIsActive = true;
		bool mStarted;

		/// <summary>Before Start only the starting state is set; Start applies it and runs onChange.
		/// A radio button cannot be turned off directly unless the group may have none on.</summary>
		public bool value
		{
			get { return mStarted ? mIsActive : startsActive; }
			set
			{
				if (!mStarted) startsActive = value;
				else if (group == 0 || value || optionCanBeNone) Set(value);
			}
		}

		void OnEnable() { list.Add(this); }
		void OnDisable() { list.Remove(this); }

		void Start()
		{
			mIsActive = !startsActive;
			mStarted = true;
			Set(startsActive);
		}

		void OnClick()
		{
			if (enabled) value = !value;
		}

		void Set(bool state)
		{
			if (!mStarted)
			{
				mIsActive = startsActive = state;
				return;
			}
			if (mIsActive == state) return;
			if (group != 0 && state)
				foreach (UIToggle other in list.ToArray())
					if (other != this && other.group == group) other.Set(false);
			mIsActive = state;
			UIToggle previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}
}
