// Stand-in for NGUI's UISprite and UIFilledSprite: a sprite holds its atlas, sprite name, fill and widget state; nothing is drawn.
namespace NGUI
{
	using UnityEngine;

	public class UISprite : UIWidget
	{
		[SerializeField] UIAtlas mAtlas;
		[SerializeField] string mSpriteName = "";
		[SerializeField] float mFillAmount = 1f;
		[SerializeField] bool mInvert;

		/// <summary>A sprite without a name takes the new atlas's first sprite, as in NGUI.</summary>
		public UIAtlas atlas
		{
			get { return mAtlas; }
			set
			{
				if (mAtlas == value) return;
				mAtlas = value;
				if (string.IsNullOrEmpty(mSpriteName) && value != null && value.spriteList.Count > 0) mSpriteName = value.spriteList[0].name;
			}
		}

		public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
		public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
		public bool invert { get { return mInvert; } set { mInvert = value; } }
		public Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } }

		/// <summary>The sprite's borders from its atlas data: left, bottom, right, top.</summary>
		public Vector4 border
		{
			get
			{
				UISpriteData sp = GetAtlasSprite();
				return sp == null ? default(Vector4) : new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop);
			}
		}

		/// <summary>A sprite with borders is drawn sliced, so it is never narrower or lower than its borders (rounded up to even).</summary>
		internal override int minWidth { get { Vector4 b = border; return Mathf.Max(base.minWidth, Even(Mathf.RoundToInt(b.x + b.z))); } }
		internal override int minHeight { get { Vector4 b = border; return Mathf.Max(base.minHeight, Even(Mathf.RoundToInt(b.y + b.w))); } }

		/// <summary>The size of the sprite's atlas data, rounded up to even numbers; nothing when the atlas lacks it.</summary>
		public void MakePixelPerfect()
		{
			UISpriteData sp = GetAtlasSprite();
			if (sp == null) return;
			SetDimensions(Even(sp.width), Even(sp.height));
		}

		static int Even(int n) { return n + (n & 1); }

		UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }
	}

	/// <summary>NGUI's older filled sprite, now a plain UISprite.</summary>
	public class UIFilledSprite : UISprite { }
}
