/*
 * One list entry that forwards its click to the owning DropDownList, and does nothing when none is
 * assigned.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(UIDragScrollView))]
[RequireComponent(typeof(BoxCollider))]
public class DropDownEntry : MonoBehaviour
{
	public UILabel label;

	public DropDownList dropDownList;

	public void OnClickEntry()
	{
		if (this.dropDownList != null)
		{
			this.dropDownList.OnClickEntry(this);
		}
	}
}
