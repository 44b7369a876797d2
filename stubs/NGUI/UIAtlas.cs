// Stand-in for NGUI's UIAtlas and UISpriteData: an atlas holds its sprites' names and rectangles and its material; the pixels are art and never shipped.
namespace NGUI
{
	using System.Collections.Generic;
	using UnityEngine;

	public class UIAtlas : MonoBehaviour
	{
		/// <summary>The size of the sprites a blank atlas answers with.</summary>
		const int BlankSize = 64;

		[SerializeField] Material material;
		[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
		readonly Dictionary<string, UISpriteData> blanks = new Dictionary<string, UISpriteData>();

		public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value ?? new List<UISpriteData>(); } }

		/// <summary>An atlas given no material (a blank placeholder) answers a blank one named after it.</summary>
		public Material spriteMaterial
		{
			get
			{
				if (material == null) material = (Material)Resources.Placeholder(typeof(Material), name);
				return material;
			}
			set { material = value; }
		}

		/// <summary>The material's texture; a blank one named after the atlas when it has none.</summary>
		public Texture texture
		{
			get
			{
				Material m = spriteMaterial;
				if (m.mainTexture == null) m.mainTexture = (Texture)Resources.Placeholder(typeof(Texture2D), name);
				return m.mainTexture;
			}
		}

		/// <summary>The sprite of that name, or null, as in NGUI. A blank atlas (no sprite data: art is not
		/// shipped) answers every name with a blank sprite of that name, the same one each time, so the
		/// track and scenery built from its sprites can still be built.</summary>
		public UISpriteData GetSprite(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			foreach (UISpriteData sp in mSprites)
				if (sp != null && sp.name == name) return sp;
			if (mSprites.Count > 0) return null;
			UISpriteData blank;
			if (!blanks.TryGetValue(name, out blank)) blanks[name] = blank = new UISpriteData { name = name, width = BlankSize, height = BlankSize };
			return blank;
		}
	}

	/// <summary>A sprite's rectangle and borders in its atlas, in pixels.</summary>
	[System.Serializable]
	public class UISpriteData
	{
		public string name = "Sprite";
		public int x, y, width, height;
		public int borderLeft, borderRight, borderTop, borderBottom;
	}
}
