/*
 * Sets a uniform local scale from the scale field each LateUpdate, and Awake applies it once
 * straight away as well.
 */
using UnityEngine;

public class AnimatedScale : MonoBehaviour
{
	private Transform myTransform;

	public float scale = 1f;

	private void Awake()
	{
		this.myTransform = base.transform;
		this.LateUpdate();
	}

	private void LateUpdate()
	{
		this.myTransform.localScale = new Vector3(this.scale, this.scale, this.scale);
	}
}
