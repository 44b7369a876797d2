/*
 * Fills a division button from a descriptor. It names the object and caption, shows completed and
 * aced counts out of the division's track count, and starts the gauge. Locked divisions hide the
 * counts, show the lock, and disable the button's collider so it cannot be clicked.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIImageButton))]
public class DivisionButton : MonoBehaviour
{
	public MenuButton button;

	public UILabel caption;

	public UISprite flag;

	public UILabel flagCount;

	public UISprite ace;

	public UILabel aceCount;

	public UISprite locked;

	public UILabel lockedLabel;

	public DivisionGauge divisionGauge;

	[SerializeField]
	private UISprite background;

	public void UpdateStatus(DivisionDescriptor div, int numTracksCompleted, int numTracksAced)
	{
		base.gameObject.name = div.name;
		this.caption.text = div.name.ToUpper();
		// This long upper-case name is split over two lines.
		if (this.caption.text.Equals("INTERMEDIATE"))
		{
			this.caption.text = "INTER\nMEDIATE";
		}
		this.flagCount.text = numTracksCompleted + "/" + div.tracks.Count;
		this.aceCount.text = numTracksAced + "/" + div.tracks.Count;
		this.button.GetComponent<BoxCollider>().enabled = div.unlocked;
		this.flag.enabled = div.unlocked;
		this.flagCount.enabled = div.unlocked;
		this.ace.enabled = div.unlocked;
		this.aceCount.enabled = div.unlocked;
		this.locked.enabled = !div.unlocked;
		this.lockedLabel.enabled = !div.unlocked;
		this.divisionGauge.StartGauge(div.divisionNumber);
	}
}
