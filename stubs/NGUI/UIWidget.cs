// Stand-in for NGUI's UIWidget: colour, alpha, depth, size and pivot kept in serialized fields; nothing is drawn.
namespace NGUI
{
	using UnityEngine;

	public class UIWidget : MonoBehaviour
	{
		public enum Pivot { TopRight = 2, Center = 4, Bottom = 7 }
		public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

		[SerializeField] protected Color mColor = Color.white;
		[SerializeField] protected Pivot mPivot = Pivot.Center;
		[SerializeField] protected int mWidth = 100;
		[SerializeField] protected int mHeight = 100;
		[SerializeField] protected int mDepth;
		public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
		public float aspectRatio = 1f;

		public Color color { get { return mColor; } set { mColor = value; } }
		public float alpha { get { return mColor.a; } set { mColor.a = value; } }
		public int depth { get { return mDepth; } set { mDepth = value; } }
		public Transform cachedTransform { get { return transform; } }
		public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

		/// <summary>NGUI's pivot setter also moves the widget to keep it in place; nothing is laid out here.</summary>
		public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
		public Pivot rawPivot { get { return mPivot; } set { mPivot = value; } }

		/// <summary>Nothing is drawn, so no widget has a draw call.</summary>
		public UIDrawCall drawCall { get { return null; } }

		/// <summary>At least minWidth; ignored while the height drives the width, as in NGUI.</summary>
		public int width
		{
			get { return mWidth; }
			set { if (keepAspectRatio != AspectRatioSource.BasedOnHeight) SetDimensions(Mathf.Max(value, minWidth), mHeight); }
		}

		/// <summary>At least minHeight; ignored while the width drives the height, as in NGUI.</summary>
		public int height
		{
			get { return mHeight; }
			set { if (keepAspectRatio != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, Mathf.Max(value, minHeight)); }
		}

		internal virtual int minWidth { get { return 2; } }
		internal virtual int minHeight { get { return 2; } }

		/// <summary>A kept aspect ratio recomputes the driven side; a free one is recorded.</summary>
		public void SetDimensions(int w, int h)
		{
			mWidth = w;
			mHeight = h;
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
			else if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
			else aspectRatio = (float)mWidth / mHeight;
		}

		/// <summary>Nothing is drawn, so there is nothing to rebuild.</summary>
		public void MarkAsChanged() { }

		/// <summary>The widget's rectangle in its own space, placed by its pivot (z is 0).</summary>
		internal Bounds localBounds
		{
			get
			{
				Vector2 offset = NGUIMath.GetPivotOffset(mPivot);
				return new Bounds(new Vector3((0.5f - offset.x) * mWidth, (0.5f - offset.y) * mHeight, 0f), new Vector3(mWidth, mHeight, 0f));
			}
		}

		internal Vector3[] worldCorners
		{
			get
			{
				Bounds b = localBounds;
				Vector3 min = b.min, max = b.max;
				Transform t = transform;
				return new[]
				{
					t.TransformPoint(new Vector3(min.x, min.y, 0f)), t.TransformPoint(new Vector3(min.x, max.y, 0f)),
					t.TransformPoint(new Vector3(max.x, max.y, 0f)), t.TransformPoint(new Vector3(max.x, min.y, 0f)),
				};
			}
		}
	}
}
