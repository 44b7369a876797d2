// Stand-in for NGUI's NGUITools, NGUIMath and RealTime: adding children, sprites and colliders, widget bounds and texture coordinates, and the unscaled frame time.
namespace NGUI
{
	using UnityEngine;

	public static class NGUITools
	{
		/// <summary>A new child at the parent's origin, on its layer, named after the type ("UIGrid" gives "Grid").</summary>
		public static T AddChild<T>(GameObject parent) where T : Component
		{
			var go = new GameObject(typeof(T).Name.StartsWith("UI") ? typeof(T).Name.Substring(2) : typeof(T).Name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				go.layer = parent.layer;
			}
			return go.AddComponent<T>();
		}

		/// <summary>A child sprite above every widget under go (depth one more than the highest).</summary>
		public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
		{
			int depth = -1;
			foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, w.depth);
			UISprite sprite = AddChild<UISprite>(go);
			sprite.depth = depth + 1;
			sprite.atlas = atlas;
			sprite.spriteName = spriteName;
			return sprite;
		}

		/// <summary>Gives go a box collider (replacing any other collider) covering its widget, or the
		/// widgets under it, flat in z.</summary>
		public static BoxCollider AddWidgetCollider(GameObject go)
		{
			if (go == null) return null;
			BoxCollider box = go.GetComponent<BoxCollider>();
			if (box == null)
			{
				Collider other = go.GetComponent<Collider>();
				if (other != null) Object.Destroy(other);
				box = go.AddComponent<BoxCollider>();
			}
			UIWidget widget = go.GetComponent<UIWidget>();
			Bounds b = widget != null ? widget.localBounds : NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
			box.center = b.center;
			box.size = new Vector3(b.size.x, b.size.y, 0f);
			return box;
		}

		/// <summary>The first T on trans or above it.</summary>
		public static T FindInParents<T>(Transform trans) where T : Component
		{
			return trans == null ? null : trans.GetComponentInParent<T>();
		}
	}

	public static class NGUIMath
	{
		/// <summary>A pixel rectangle of a width by height texture as texture coordinates (v from the
		/// bottom); unchanged for a texture of no size.</summary>
		public static Rect ConvertToTexCoords(Rect rect, int width, int height)
		{
			Rect final = rect;
			if (width != 0 && height != 0)
			{
				final.xMin = rect.xMin / width;
				final.xMax = rect.xMax / width;
				final.yMin = 1f - rect.yMax / height;
				final.yMax = 1f - rect.yMin / height;
			}
			return final;
		}

		/// <summary>The active widgets under trans, in trans's own space; empty at the origin when there are none.</summary>
		public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

		internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
		{
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
			{
				foreach (Vector3 corner in w.worldCorners)
				{
					Vector3 p = relativeTo.InverseTransformPoint(corner);
					min = any ? Vector3.Min(min, p) : p;
					max = any ? Vector3.Max(max, p) : p;
					any = true;
				}
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Where a pivot sits in its widget: (0, 0) bottom left to (1, 1) top right.</summary>
		internal static Vector2 GetPivotOffset(UIWidget.Pivot pivot)
		{
			int column = (int)pivot % 3, row = (int)pivot / 3;
			return new Vector2(column * 0.5f, 1f - row * 0.5f);
		}

		/// <summary>How far the rectangle min..max must move to lie inside the area (or, when larger, to cover it).</summary>
		internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
		{
			Vector2 offset = Vector2.zero;
			float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
			float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
			if (contentX > areaX) { minArea.x -= contentX - areaX; maxArea.x += contentX - areaX; }
			if (contentY > areaY) { minArea.y -= contentY - areaY; maxArea.y += contentY - areaY; }
			if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
			if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
			if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
			if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
			return offset;
		}
	}

	public static class RealTime
	{
		/// <summary>The frame's time whatever Time.timeScale is: the host's fixed frame time.</summary>
		public static float deltaTime { get { return Time.frameTime; } }
	}
}
