using UnityEngine;

public static class GameObjectTools
{
	
	/// <summary>
	/// Reparents while keeping the child's local position, scale and rotation instead of its world
	/// placement.
	/// </summary>
	public static void AddChild( this Transform parent, Transform child )
	{
		Vector3 localPosition = child.localPosition;
		Vector3 localScale = child.localScale;
		Quaternion localRotation = child.localRotation;
		child.parent = parent;
		child.localPosition = localPosition;
		child.localScale = localScale;
		child.localRotation = localRotation;
	}

	public static T Instantiate< T >( GameObject prefab ) where T : Component {
		// Returns null if the copy has no T component; the instantiated object still exists then.
		GameObject goPrefab = Object.Instantiate( prefab ) as GameObject;
		T component = goPrefab.GetComponent< T >();
		return component;
	}

	//This must be called at the time when the game is frozen so no calls to unity are done while the items are being destroyed.
	public static void DestroyAllChildrenImmediate( Transform parent )
	{
		while( parent.childCount > 0 ) {
			// Removes from the end so each index stays valid; DestroyImmediate lowers childCount,
			// which ends the loop.
			Transform child = parent.GetChild( parent.childCount - 1 );
			Object.DestroyImmediate( child.gameObject );
		}
	}


}
