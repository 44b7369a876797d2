using UnityEngine;

/// <summary>
/// Marker class helps find the overlay object on a menu.
/// </summary>
public class OverlayObject : MonoBehaviour {
}
