using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// One row of a LeaderboardPanel: a player's rank, name and time on the board. Its play and watch
/// buttons carry the row's player as MenuButton arguments, which TrackLeaderboard.StartTrack
/// parses back: 0 user id, 1 name, 2 username, 3 ItemType by name, 4 whether there is a time,
/// 5 the time as a score, 6 Facebook id, 7 Twitter id, 8 Twitter handle, 9 whether a friend.
/// </summary>
public class LeaderboardItem : MonoBehaviour {
	public enum ItemType {
		// The signed-in player's own row, from the board or from the local best score.
		Me,
		// A player the follow manager knows as a friend (Highscore.isFriend).
		Friend,
		// Any other player on the board.
		Other,
		// Debug rows of LeaderboardPanel.InsertTestData.
		Facebook,
		Twitter,
	}

	[SerializeField]
	private UILabel rankLabel;
	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private UILabel scoreLabel;
	[SerializeField]
	private GameObject meHighlight;
	[SerializeField]
	private MenuButton playButton;
	[SerializeField]
	private MenuButton watchButton;

	/// <summary>
	/// Shows the score at the given 1-based position of the list. A row without a time (a score
	/// of 0) has no rank and no replay, so it shows "-" and no watch button; canStartRace hides
	/// both buttons.
	/// </summary>
	public void Set(int position, Highscore score, ItemType type, bool canStartRace) {
		bool hasScore = RaceTimeUtil.IsValid(score.score);
		rankLabel.text = hasScore ? string.Format("{0}", position) : "-";
		// The client keeps a real name only for friends and the player's own entry; the others
		// are shown by username.
		nameLabel.text = string.IsNullOrEmpty(score.name) ? score.username : score.name;
		scoreLabel.text = RaceTimeUtil.FormatScore(score.score);
		meHighlight.SetActive(type == ItemType.Me);

		List<string> arguments = new List<string> {
			score.userId,
			score.name,
			score.username,
			type.ToString(),
			hasScore.ToString(),
			score.score.ToString(),
			score.facebookId,
			score.twitterId,
			score.twitterHandle,
			score.isFriend.ToString(),
		};
		playButton.arguments = arguments;
		watchButton.arguments = arguments;
		playButton.gameObject.SetActive(canStartRace);
		watchButton.gameObject.SetActive(canStartRace && hasScore);
	}
}
