using UnityEngine;

/// <summary>
/// One row of a LeaderboardPanel. Its play and watch buttons carry the row's ItemType by name as
/// argument 3, which TrackLeaderboard parses back. Only the player's own row type is known so far;
/// the rows themselves are made by LeaderboardPanel, which is not written yet.
/// </summary>
public class LeaderboardItem : MonoBehaviour {
	public enum ItemType {
		Me,
	}
}
