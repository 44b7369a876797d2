// Stand-in for NGUI's UILabel, UIFont and NGUIText.Alignment: a label holds its text, colours, font and size; nothing is drawn.
namespace NGUI
{
	using System.Text.RegularExpressions;
	using UnityEngine;

	public class UILabel : UIWidget
	{
		static readonly Regex colorCodes = new Regex(@"\[([0-9a-fA-F]{6}|-)\]");

		[SerializeField] string mText = "";
		[SerializeField] UIFont mFont;
		[SerializeField] Font mTrueTypeFont;
		[SerializeField] int mFontSize = 16;
		[SerializeField] Color mEffectColor = Color.black;
		[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
		[SerializeField] int mMaxLineCount;

		public string text { get { return mText; } set { mText = value ?? ""; } }
		public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
		public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
		public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
		public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
		public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; } }

		/// <summary>Fonts are art and never shipped: a label given no font at all answers a blank one.</summary>
		public UIFont bitmapFont
		{
			get { return mFont != null || mTrueTypeFont != null ? mFont : (UIFont)Resources.Placeholder(typeof(UIFont), "Font"); }
			set { mFont = value; }
		}

		/// <summary>An estimate, colour codes left out: half the font size per character, the font size per line.</summary>
		public Vector2 printedSize
		{
			get
			{
				if (mText.Length == 0) return Vector2.zero;
				string[] lines = colorCodes.Replace(mText, "").Split('\n');
				int count = mMaxLineCount > 0 ? Mathf.Min(lines.Length, mMaxLineCount) : lines.Length;
				int longest = 0;
				for (int i = 0; i < count; i++) longest = Mathf.Max(longest, lines[i].Length);
				return new Vector2(longest * mFontSize * 0.5f, count * mFontSize);
			}
		}
	}

	/// <summary>A bitmap font: only its default size, as its glyphs are art.</summary>
	public class UIFont : MonoBehaviour
	{
		[SerializeField] int mDefaultSize = 16;

		public int defaultSize { get { return mDefaultSize; } }
	}

	public static class NGUIText
	{
		public enum Alignment { Automatic }
	}
}
