/*
 * Pushes fillAmount into the sibling UISprite every frame, edit mode included, so animations can
 * drive the fill.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AnimateSpriteFill : MonoBehaviour
{
	private UISprite uiSprite;

	[UnityEngine.Range(0f, 1f)]
	public float fillAmount = 1f;

	private void Awake()
	{
		this.uiSprite = base.GetComponent<UISprite>();
	}

	private void Update()
	{
		this.uiSprite.fillAmount = this.fillAmount;
	}
}
