// Stand-in for NGUI's UIPanel and UIDrawCall: a panel holds its alpha and clip region; nothing is drawn, so there are no draw calls.
namespace NGUI
{
	using UnityEngine;

	public class UIPanel : MonoBehaviour
	{
		[SerializeField] float mAlpha = 1f;
		[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
		[SerializeField] Vector2 mClipOffset;
		public bool widgetsAreStatic;

		public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

		/// <summary>The clip rectangle: centre (x, y) and size (z, w), in the panel's space.</summary>
		public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
		public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

		/// <summary>The clip region's size.</summary>
		public float width { get { return mClipRange.z; } }
		public float height { get { return mClipRange.w; } }

		/// <summary>Rebuilds the draw calls in NGUI; nothing is drawn here.</summary>
		public void Refresh() { }

		/// <summary>How far content spanning min..max must move to lie inside the clip region.</summary>
		internal Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
		{
			float cx = mClipRange.x + mClipOffset.x, cy = mClipRange.y + mClipOffset.y;
			float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
			return NGUIMath.ConstrainRect(min, max, new Vector2(cx - hx, cy - hy), new Vector2(cx + hx, cy + hy));
		}
	}

	public class UIDrawCall : MonoBehaviour { }
}
