/*
 * Data for one MultiVsStrip row: in and out clip names with reverse flags, its widgets, the
 * transform positioned per row, and the row height.
 */
using UnityEngine;

public class MultiVsStripItem : MonoBehaviour
{
	#region Members

    public string inAnim = string.Empty;
    public bool inAnimBackwards = false;

    public string outAnim = string.Empty;
    public bool outAnimBackwards = false;

    public UISprite frameSprite = null;
    public Animation animation = null;

    public GameObject picObject = null;
    public UILabel nameLabel = null;

    public Transform offset = null;
    public float height = 0.0f;

	#endregion
}
