// Stand-in for NGUI's UIScrollView, UIDragScrollView and SpringPanel: moving a scroll view moves its panel's clip window the other way; the host's drag moves it in one step, so there is no momentum.
namespace NGUI
{
	using UnityEngine;

	[RequireComponent(typeof(UIPanel))]
	public class UIScrollView : MonoBehaviour
	{
		public enum Movement { Horizontal, Vertical }

		public Movement movement = Movement.Horizontal;

		public UIPanel panel { get { return GetComponent<UIPanel>(); } }

		/// <summary>The host's drag moves the view in one step, so it never carries momentum.</summary>
		public Vector3 currentMomentum { get { return Vector3.zero; } }

		/// <summary>Moves the content; the clip window moves back by as much, so the view stays put.</summary>
		public void MoveRelative(Vector3 relative)
		{
			transform.localPosition += relative;
			UIPanel p = panel;
			Vector2 offset = p.clipOffset;
			offset.x -= relative.x;
			offset.y -= relative.y;
			p.clipOffset = offset;
		}

		/// <summary>A finger down on the view stops its spring; lifted, it springs the content back within bounds (NGUI's drag effect MomentumAndSpring).</summary>
		public void Press(bool pressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (pressed && sp != null) sp.enabled = false;
			if (!pressed) RestrictWithinBounds(false);
		}

		/// <summary>A finger's move of delta screen pixels (NGUI reads it from UICamera's touch): the content follows it along the
		/// view's movement, in the root's units (its manualHeight spans the screen's height).</summary>
		public void Drag(Vector2 delta)
		{
			UIRoot root = GetComponentInParent<UIRoot>();
			float units = root != null ? (float)root.manualHeight / Screen.height : 1f;
			MoveRelative(movement == Movement.Vertical ? new Vector3(0f, delta.y * units, 0f) : new Vector3(delta.x * units, 0f, 0f));
		}

		/// <summary>Brings the content's widgets back inside the clip region, at once or by a spring.
		/// False when they already are.</summary>
		public bool RestrictWithinBounds(bool instant)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
			Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
			if (constraint.sqrMagnitude <= 0.1f) return false;
			if (instant) MoveRelative(constraint);
			else SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
			return true;
		}

		/// <summary>Places the content from the scroll bars' values; this view has none, so nothing moves.</summary>
		public void UpdatePosition() { }
	}

	/// <summary>Passes drags on an item to its scroll view (the host's scroll command does).</summary>
	public class UIDragScrollView : MonoBehaviour
	{
		public UIScrollView scrollView;
	}

	/// <summary>Springs a panel's object to a local position in real time, moving the clip window back by as much.</summary>
	[RequireComponent(typeof(UIPanel))]
	public class SpringPanel : MonoBehaviour
	{
		public Vector3 target = Vector3.zero;
		public float strength = 10f;

		public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
		{
			SpringPanel sp = go.GetComponent<SpringPanel>();
			if (sp == null) sp = go.AddComponent<SpringPanel>();
			sp.target = pos;
			sp.strength = strength;
			sp.enabled = true;
			return sp;
		}

		void Update()
		{
			Vector3 before = transform.localPosition;
			Vector3 after = SpringLerp(before, target, strength, RealTime.deltaTime);
			bool arrived = (after - target).sqrMagnitude < 0.01f;
			if (arrived) after = target;
			transform.localPosition = after;
			UIPanel panel = GetComponent<UIPanel>();
			Vector2 offset = panel.clipOffset;
			offset.x -= after.x - before.x;
			offset.y -= after.y - before.y;
			panel.clipOffset = offset;
			if (arrived) enabled = false;
		}

		/// <summary>NGUI's spring: each millisecond closes strength/1000 of the remaining distance.</summary>
		static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
		{
			int ms = Mathf.RoundToInt(Mathf.Min(deltaTime, 1f) * 1000f);
			return to + (from - to) * Mathf.Pow(1f - Mathf.Clamp01(0.001f * strength), ms);
		}
	}
}
