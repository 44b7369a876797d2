/*
 * At start, sets the transform's x scale from the screen aspect ratio: 0.5 below 1.6 (e.g. 4:3 =
 * 1.33), 0.59 at 1.69 or wider (16:9 = 1.78), and unchanged in between.
 */
using UnityEngine;

public class CameraAdjustment : MonoBehaviour
{
	public float screenRatio;

	public Vector3 respectedValue;

	private void Start()
	{
		this.screenRatio = 0f;
		this.respectedValue = Vector3.zero;
		this.screenRatio = (float)Screen.width / (float)Screen.height;
		this.respectedValue = base.transform.localScale;
		if (this.screenRatio < 1.6f)
		{
			this.respectedValue.x = 0.5f;
			base.transform.localScale = this.respectedValue;
		}
		else if (this.screenRatio >= 1.69f)
		{
			this.respectedValue.x = 0.59f;
			base.transform.localScale = this.respectedValue;
		}
	}
}
