// Stand-in for NGUI's UITexture: a widget that holds its texture, material and UV rectangle; nothing is drawn.
namespace NGUI
{
	using UnityEngine;

	public class UITexture : UIWidget
	{
		[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] Texture mTexture;
		[SerializeField] Material mMat;

		public Rect uvRect { get { return mRect; } set { mRect = value; } }
		public Material material { get { return mMat; } set { mMat = value; } }

		/// <summary>Its own texture, else its material's.</summary>
		public Texture mainTexture
		{
			get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; }
			set { mTexture = value; }
		}
	}
}
