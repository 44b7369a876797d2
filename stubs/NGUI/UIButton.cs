// Stand-in for NGUI's UIButton and UIImageButton: they keep their state sprites, colours and enabled state, swap their sprite's name on press and enable, and a button's OnClick runs its onClick delegates.
namespace NGUI
{
	using System.Collections.Generic;
	using UnityEngine;

	public class UIButton : MonoBehaviour
	{
		public Color defaultColor = Color.white;
		public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
		public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
		public Color disabledColor = Color.grey;
		public float duration = 0.2f;
		public List<EventDelegate> onClick = new List<EventDelegate>();

		[SerializeField] string mNormalSprite;
		[SerializeField] string mHoverSprite;
		[SerializeField] string mPressedSprite;
		[SerializeField] string mDisabledSprite;
		[SerializeField] bool mIsEnabled = true;
		bool mPressed;

		/// <summary>The sprite the button swaps (NGUI's tween target): its own, else the first in its children.</summary>
		public UISprite sprite
		{
			get
			{
				UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
				return sprites.Length > 0 ? sprites[0] : null;
			}
		}

		/// <summary>Unset, it is the sprite's name when first asked, as in NGUI.</summary>
		public string normalSprite
		{
			get
			{
				if (string.IsNullOrEmpty(mNormalSprite) && sprite != null) mNormalSprite = sprite.spriteName;
				return mNormalSprite;
			}
			set
			{
				mNormalSprite = value;
				if (isEnabled && !mPressed) SetSprite(value);
			}
		}

		public string hoverSprite { get { return mHoverSprite; } set { mHoverSprite = value; } }
		public string pressedSprite { get { return mPressedSprite; } set { mPressedSprite = value; if (isEnabled && mPressed) SetSprite(value); } }
		public string disabledSprite { get { return mDisabledSprite; } set { mDisabledSprite = value; if (!isEnabled) SetSprite(value); } }

		/// <summary>NGUI turns the button's collider off; here a flag, which the host may read before a tap.</summary>
		public bool isEnabled
		{
			get { return enabled && mIsEnabled; }
			set
			{
				string normal = normalSprite;
				mIsEnabled = value;
				SetSprite(value ? (mPressed ? mPressedSprite : normal) : mDisabledSprite);
			}
		}

		void OnPress(bool isPressed)
		{
			if (!isEnabled) return;
			string normal = normalSprite;
			mPressed = isPressed;
			SetSprite(isPressed ? mPressedSprite : normal);
		}

		void OnClick()
		{
			if (isEnabled) EventDelegate.Execute(onClick);
		}

		void SetSprite(string spriteName)
		{
			UISprite s = sprite;
			if (s != null && !string.IsNullOrEmpty(spriteName)) s.spriteName = spriteName;
		}
	}

	public class UIImageButton : MonoBehaviour
	{
		public string normalSprite;
		public string hoverSprite;
		public string pressedSprite;
		public string disabledSprite;
		[SerializeField] bool mIsEnabled = true;

		/// <summary>NGUI turns the button's collider off; here a flag, which the host may read before a tap.
		/// A change shows the normal or disabled sprite.</summary>
		public bool isEnabled
		{
			get { return mIsEnabled; }
			set
			{
				if (mIsEnabled == value) return;
				mIsEnabled = value;
				UpdateImage();
			}
		}

		void OnEnable() { UpdateImage(); }

		void OnPress(bool pressed)
		{
			if (!mIsEnabled) return;
			if (pressed) SetSprite(pressedSprite);
			else UpdateImage();
		}

		void UpdateImage() { SetSprite(mIsEnabled ? normalSprite : disabledSprite); }

		/// <summary>The sprite shown (NGUI's target): its own, else the first in its children.</summary>
		void SetSprite(string spriteName)
		{
			UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
			if (sprites.Length > 0 && !string.IsNullOrEmpty(spriteName)) sprites[0].spriteName = spriteName;
		}
	}
}
