/*
 * Keeps a name label over a bike's rider, showing the profile name, or "Unknown" when no profile
 * is given.
 */
using UnityEngine;

public class TrackUserInfo : MonoBehaviour
{
	Bike bike;
	Profile profile;
	
	[SerializeField]
	UISprite spriteImage;
	[SerializeField]
	UILabel labelName;
	public TrackUserInfo ()
	{
	}
	public void Init (Bike bike,Profile profile)
	{
		this.bike=bike;
		this.profile=profile;
		gameObject.SetActive(true);
		// Init's first placement uses offset (5, 0.2), and each Update then moves the label to (0,
		// 3) above the rider.
		transform.localPosition=new Vector3(bike.riderPos.x+5,bike.riderPos.y+.2f,bike.transform.position.z);
		if(this.profile!=null)
		{
			labelName.text=profile.name;
		}
		else
		{
			labelName.text="Unknown";
		}
	}
	// Update is called once per frame
	void Update ()
	{
		if(this.bike != null && this.bike.gameObject != null)
		transform.localPosition=new Vector3(bike.riderPos.x,bike.riderPos.y+3,bike.transform.position.z);
	}
}
