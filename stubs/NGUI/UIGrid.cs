// Stand-in for NGUI's UIGrid: lays its active children out in cells of cellWidth by cellHeight, in one row or column, sorted as asked.
namespace NGUI
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class UIGrid : MonoBehaviour
	{
		public enum Arrangement { Horizontal, Vertical }
		public enum Sorting { None, Alphabetic, Horizontal, Vertical }

		public Arrangement arrangement = Arrangement.Horizontal;
		public Sorting sorting = Sorting.None;
		public float cellWidth = 200f;
		public float cellHeight = 200f;

		/// <summary>Public in the game's copy of NGUI, which calls it to lay the grid out at once.</summary>
		public void Start() { Reposition(); }

		/// <summary>Active children only: along x (Horizontal) or down y (Vertical) from the grid's origin,
		/// each keeping its z; sorted by name, by x, or from the top, else in child order.</summary>
		public void Reposition()
		{
			IEnumerable<Transform> children = transform.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy);
			if (sorting == Sorting.Alphabetic) children = children.OrderBy(t => t.name, System.StringComparer.Ordinal);
			else if (sorting == Sorting.Horizontal) children = children.OrderBy(t => t.localPosition.x);
			else if (sorting == Sorting.Vertical) children = children.OrderByDescending(t => t.localPosition.y);
			int i = 0;
			foreach (Transform t in children.ToList())
			{
				float z = t.localPosition.z;
				t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
				i++;
			}
		}
	}
}
