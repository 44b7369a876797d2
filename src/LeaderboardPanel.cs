using System;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// One scrolling list of leaderboard rows (LeaderboardItem), one per tab of TrackLeaderboard. The
/// rows are built with a chain of calls that starts at Clear and ends at ApplyChanges, e.g.
/// panel.Clear().InsertRemoteBoard(board).ShowMessageIfEmpty(true).ApplyChanges().
/// The list itself is not written yet: every method below throws NotImplementedException.
/// </summary>
public class LeaderboardPanel : MonoBehaviour {
	public enum Type {
		Career,
		Jam,
		JamCombined,
	}

	public Type type;
	public bool enablePlay;

	/// <summary>
	/// Called with the last page shown when the player asks for more rows.
	/// </summary>
	public Action<Leaderboard> onLoadMoreRequest;

	public bool isShowingRetry {
		get;
		private set;
	}

	/// <summary>
	/// The board last given to InsertRemoteBoard.
	/// </summary>
	public Leaderboard lastRemoteLeaderboard {
		get;
		private set;
	}

	public void Init() {
		throw new NotImplementedException();
	}

	public void SetLeaderboardActive(bool active, bool animate) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel Clear() {
		throw new NotImplementedException();
	}

	public LeaderboardPanel InsertRemoteBoard(Leaderboard board) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel InsertMissingSelf(LocalScores.Score myScore) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel InsertMissingFacebookFriends() {
		throw new NotImplementedException();
	}

	/// <summary>
	/// Debug rows, as DebugSettings.insertLeaderboardFacebookTestData and
	/// insertLeaderboardTwitterTestData ask for.
	/// </summary>
	public LeaderboardPanel InsertTestData(int facebookCount, int twitterCount) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel ShowFriendFinder(bool show) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel ShowMessageIfEmpty(bool show) {
		throw new NotImplementedException();
	}

	public LeaderboardPanel ShowNotPlayedYet(bool show) {
		throw new NotImplementedException();
	}

	public void ApplyChanges(bool scrollToTop = true) {
		throw new NotImplementedException();
	}

	public void RestrictWithinBounds(bool instant) {
		throw new NotImplementedException();
	}

	public void ShowRetry(bool show) {
		throw new NotImplementedException();
	}

	public void ScrollToTopInstant() {
		throw new NotImplementedException();
	}

	public static void WatchOrPlay(ReplayDownloader replayDownloader, TrackDescriptor track, string boardId, Profile profile, LeaderboardItem.ItemType type, long? score, GameSystemSettings settings) {
		throw new NotImplementedException();
	}
}
