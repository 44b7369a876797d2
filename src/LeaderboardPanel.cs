using System;
using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// One scrolling list of leaderboard rows (LeaderboardItem), one per tab of TrackLeaderboard. The
/// rows are built with a chain of calls that starts at Clear and ends at ApplyChanges, e.g.
/// panel.Clear().InsertRemoteBoard(board).ShowMessageIfEmpty(true).ApplyChanges(). The Insert and
/// Show calls only change the pending list; ApplyChanges puts it on screen, one row per entry
/// under the grid, which lies inside this object's scroll view.
/// </summary>
public class LeaderboardPanel : MonoBehaviour {
	public enum Type {
		Career,
		Jam,
		JamCombined,
	}

	/// <summary>
	/// A pending row: the score it shows and whose it is.
	/// </summary>
	private class Row {
		public Highscore score;
		public LeaderboardItem.ItemType type;

		public Row(Highscore score, LeaderboardItem.ItemType type) {
			this.score = score;
			this.type = type;
		}
	}

	public Type type;
	public bool enablePlay;

	/// <summary>
	/// Called with the last page shown when the player asks for more rows.
	/// </summary>
	public Action<Leaderboard> onLoadMoreRequest;

	[SerializeField]
	private LeaderboardItem itemPrefab;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private GameObject emptyMessage;
	[SerializeField]
	private GameObject notPlayedYet;
	[SerializeField]
	private GameObject friendFinder;
	[SerializeField]
	private GameObject retry;

	private UIScrollView scrollView;
	// Rows made so far, reused from the top; those past the shown count are kept inactive.
	private List<LeaderboardItem> items = new List<LeaderboardItem>();
	private int shownCount;
	private List<Row> pendingRows = new List<Row>();
	private bool showMessageIfEmpty;
	private bool showNotPlayedYet;
	private bool showFriendFinder;
	private bool wasAtEnd;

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

	/// <summary>
	/// Starts the panel empty, with every notice hidden.
	/// </summary>
	public void Init() {
		scrollView = GetComponent<UIScrollView>();
		Clear().ApplyChanges();
	}

	private void OnEnable() {
		// The grid lays out active rows only, so rows applied while the panel or its menu was
		// hidden are placed when it shows.
		grid.Reposition();
	}

	/// <summary>
	/// Panels of one screen lie on top of each other, so only showing is animated; a hidden panel
	/// goes at once, under the one shown next.
	/// </summary>
	public void SetLeaderboardActive(bool active, bool animate) {
		if (active == gameObject.activeSelf) {
			return;
		}
		gameObject.SetActive(active);
		if (active && animate) {
			MenuAnimation.PlayAnimations(gameObject, MenuAnimation.Direction.PushIn, 0);
		}
	}

	public LeaderboardPanel Clear() {
		pendingRows.Clear();
		showMessageIfEmpty = false;
		showNotPlayedYet = false;
		showFriendFinder = false;
		return this;
	}

	/// <summary>
	/// Adds the board's scores after the pending rows, in the board's order (best first), so a
	/// next page continues the ranks of the pages before it.
	/// </summary>
	public LeaderboardPanel InsertRemoteBoard(Leaderboard board) {
		lastRemoteLeaderboard = board;
		string myUserId = PublicProfile.GetMe().userId;
		foreach (Highscore score in board) {
			LeaderboardItem.ItemType itemType;
			if (score.userId == myUserId) {
				itemType = LeaderboardItem.ItemType.Me;
			} else if (score.isFriend) {
				itemType = LeaderboardItem.ItemType.Friend;
			} else {
				itemType = LeaderboardItem.ItemType.Other;
			}
			pendingRows.Add(new Row(score, itemType));
		}
		return this;
	}

	/// <summary>
	/// When the pending rows hold no row of the player's own, adds one for the local best score,
	/// e.g. one not uploaded yet. It goes before the first score it beats or ties, the rank
	/// LeaderboardSummary gives the local score on the friend board. A null score adds nothing.
	/// </summary>
	public LeaderboardPanel InsertMissingSelf(LocalScores.Score myScore) {
		if (myScore == null || pendingRows.Exists(row => row.type == LeaderboardItem.ItemType.Me)) {
			return this;
		}
		PublicProfile me = PublicProfile.GetMe();
		Highscore score = new Highscore(me.userId, me.facebookId, me.twitterId, me.twitterHandle, null, me.name, myScore.score, myScore.secondaryScore);
		int index = pendingRows.FindIndex(row => myScore.CompareTo(row.score) <= 0);
		if (index < 0) {
			index = pendingRows.Count;
		}
		pendingRows.Insert(index, new Row(score, LeaderboardItem.ItemType.Me));
		return this;
	}

	/// <summary>
	/// Facebook friends who have not played the board would be added here. This build has no
	/// Facebook sign-in (FollowManager follows no Facebook user), so there are none.
	/// </summary>
	public LeaderboardPanel InsertMissingFacebookFriends() {
		return this;
	}

	/// <summary>
	/// Debug rows, as DebugSettings.insertLeaderboardFacebookTestData and
	/// insertLeaderboardTwitterTestData ask for: that many players without a time, after the
	/// pending rows.
	/// </summary>
	public LeaderboardPanel InsertTestData(int facebookCount, int twitterCount) {
		DebugSettings debugSettings = DebugSettings.instance;
		if (debugSettings.insertLeaderboardFacebookTestData) {
			for (int i = 0; i < facebookCount; i++) {
				Highscore score = new Highscore(null, null, null, null, null, "Facebook test " + (i + 1), 0, null);
				pendingRows.Add(new Row(score, LeaderboardItem.ItemType.Facebook));
			}
		}
		if (debugSettings.insertLeaderboardTwitterTestData) {
			for (int i = 0; i < twitterCount; i++) {
				Highscore score = new Highscore(null, null, null, null, null, "Twitter test " + (i + 1), 0, null);
				pendingRows.Add(new Row(score, LeaderboardItem.ItemType.Twitter));
			}
		}
		return this;
	}

	public LeaderboardPanel ShowFriendFinder(bool show) {
		showFriendFinder = show;
		return this;
	}

	/// <summary>
	/// Shows the empty-board message when show is set and there are no rows.
	/// </summary>
	public LeaderboardPanel ShowMessageIfEmpty(bool show) {
		showMessageIfEmpty = show;
		return this;
	}

	/// <summary>
	/// Shows the not-played-yet notice when show is set and none of the rows is the player's own.
	/// </summary>
	public LeaderboardPanel ShowNotPlayedYet(bool show) {
		showNotPlayedYet = show;
		return this;
	}

	/// <summary>
	/// Shows the pending rows in place of the shown ones and the notices they ask for, and hides
	/// the retry prompt. The pending list stays, so a next page can be added to it.
	/// </summary>
	public void ApplyChanges(bool scrollToTop = true) {
		// Rows of the combined jam board belong to no single track, so no race can start from them.
		bool canStartRace = enablePlay && type != Type.JamCombined;
		bool hasMe = false;
		for (int i = 0; i < pendingRows.Count; i++) {
			if (i == items.Count) {
				LeaderboardItem newItem = GameObjectTools.Instantiate<LeaderboardItem>(itemPrefab.gameObject);
				newItem.name = "Row" + (i + 1);
				GameObjectTools.AddChild(grid.transform, newItem.transform);
				items.Add(newItem);
			}
			Row row = pendingRows[i];
			LeaderboardItem item = items[i];
			item.gameObject.SetActive(true);
			item.Set(i + 1, row.score, row.type, canStartRace);
			hasMe |= row.type == LeaderboardItem.ItemType.Me;
		}
		for (int i = pendingRows.Count; i < items.Count; i++) {
			items[i].gameObject.SetActive(false);
		}
		shownCount = pendingRows.Count;
		grid.Reposition();

		emptyMessage.SetActive(showMessageIfEmpty && shownCount == 0);
		notPlayedYet.SetActive(showNotPlayedYet && !hasMe);
		friendFinder.SetActive(showFriendFinder);
		ShowRetry(false);

		// New rows may have moved the end of the list out of view, so reaching it asks again.
		wasAtEnd = false;
		if (scrollToTop) {
			ScrollToTopInstant();
		}
	}

	public void RestrictWithinBounds(bool instant) {
		scrollView.RestrictWithinBounds(instant);
	}

	public void ShowRetry(bool show) {
		isShowingRetry = show;
		retry.SetActive(show);
	}

	/// <summary>
	/// Moving the scroll view moves its clip window back by as much, so the clip offset is how far
	/// the list is scrolled; moving by it brings the list back to where it started.
	/// </summary>
	public void ScrollToTopInstant() {
		SpringPanel spring = GetComponent<SpringPanel>();
		if (spring != null) {
			spring.enabled = false;
		}
		scrollView.MoveRelative(new Vector3(0f, scrollView.panel.clipOffset.y, 0f));
	}

	/// <summary>
	/// Raises onLoadMoreRequest when the bottom of the last row comes into the clip region.
	/// </summary>
	private void Update() {
		bool atEnd = false;
		if (shownCount > 0) {
			UIPanel panel = scrollView.panel;
			Bounds rows = NGUIMath.CalculateRelativeWidgetBounds(grid.transform);
			float rowsBottom = grid.transform.localPosition.y + rows.min.y;
			float clipBottom = panel.baseClipRegion.y + panel.clipOffset.y - panel.baseClipRegion.w * 0.5f;
			atEnd = rowsBottom >= clipBottom;
		}
		if (atEnd && !wasAtEnd && onLoadMoreRequest != null) {
			onLoadMoreRequest(lastRemoteLeaderboard);
		}
		wasAtEnd = atEnd;
	}

	/// <summary>
	/// Starts the row's race or replay: a track's own board is raced in time attack (ReplayAttack),
	/// whose opponents come from their replays, a jam track's in Jam. The replay is downloaded
	/// and, when signed in, kept in the replay cache for the next time offline. Only the player's
	/// own row falls back on the local best run, whose replay may not be uploaded yet. A row
	/// without a time has no replay: playing it races solo, and there is nothing to watch.
	/// </summary>
	public static void WatchOrPlay(ReplayDownloader replayDownloader, TrackDescriptor track, string boardId, Profile profile, LeaderboardItem.ItemType type, long? score, GameSystemSettings settings) {
		GameSystem.GameMode gameMode = track.isJamTrack ? GameSystem.GameMode.Jam : GameSystem.GameMode.ReplayAttack;
		if (!score.HasValue) {
			if (settings.isWatchingReplay) {
				Debug.LogWarning("No replay to watch for " + profile.name + " on " + boardId);
			} else {
				GameSystem.StartLevel(gameMode, track, settings);
			}
			return;
		}
		bool fallbackOnLocalScore = type == LeaderboardItem.ItemType.Me;
		// The replay cache is the one DownloadAndPlayReplays keeps too; it belongs to the jam
		// manager, which exists only for a signed-in user.
		TurboNet turboNet = TurboNet.instance;
		string cacheFilepath = turboNet.IsAuthenticated() ? turboNet.jamManager.GetCachedReplayPath(boardId, profile.userId) : null;
		replayDownloader.DownloadAndPlayReplay(track, boardId, profile, settings, gameMode, fallbackOnLocalScore, cacheFilepath);
	}
}
