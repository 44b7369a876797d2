/*
 * Plain player profile, either built empty with the name Unknown or copied field by field from a
 * PublicProfile.
 */
using Drasania.Net;

public class Profile
{
	public string userId;
	public string name = "Unknown";
	public Nation nation;
	public Region region;

	public string twitterId;
	public string twitterHandle;
	public string facebookId;

	public bool isFriend;
	public int division;

	public Profile ()
	{}

	public Profile (PublicProfile profile)
	{
		this.userId = profile.userId;
		this.name = profile.name;
		this.nation = profile.nation;
		this.region = profile.region;
		this.twitterId = profile.twitterId;
		this.twitterHandle = profile.twitterHandle;
		this.facebookId = profile.facebookId;
		this.isFriend = profile.isFriend;
		this.division = profile.division;
	}

	/// <summary>
	/// True when either social id field is non-null.
	/// </summary>
	public bool hasPicture {
		get {
			return facebookId != null || twitterId != null;
		}
	}
}
