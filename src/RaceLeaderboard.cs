/*
 * Keeps a friend leaderboard for one board ID fresh: RefreshLeaderboardIfNeeded starts a fetch
 * through the LeaderboardManager when the user is authenticated, no fetch is pending and the
 * interval since the last result has passed, and Poll drives the cached item so its callbacks fire
 * and forward to onUpdate or onFail.
 */
using Drasania.Net;

public class RaceLeaderboard : Pollable
{
	public const float RefreshSeconds = 600f;

	public Cached<Leaderboard>.CachedItemUpdatedDelegate onUpdate;
	public Cached<Leaderboard>.UpdateFailedDelegate onFail;

	private LeaderboardManager.CachedLeaderboard cachedLeaderboard = null;
	private System.DateTime lastRefreshTime;
	/// <summary>
	/// Doubles as a pending flag: 0 while a fetch is in flight, otherwise 600 after success or the
	/// caller's retry delay after failure.
	/// </summary>
	private float refreshIntervalSeconds;
	private string boardId;

	public bool didLastRefreshFail
	{
		get;
		private set;
	}

	public RaceLeaderboard(string boardId)
	{
		SetBoardId(boardId);
	}

	public void SetBoardId(string boardId)
	{
		if (this.boardId == boardId)
		{
			return;
		}

		this.boardId = boardId;
		// MinValue makes the next RefreshLeaderboardIfNeeded fetch at once for the new board.
		lastRefreshTime = System.DateTime.MinValue;
		refreshIntervalSeconds = RefreshSeconds;
		cachedLeaderboard = null;
	}

	public void RefreshLeaderboardIfNeeded(float failureRetrySeconds)
	{
		if (!TurboNet.instance.IsAuthenticated())
		{
			return;
		}
		if (refreshIntervalSeconds == 0f)
		{
			// already refreshing
			return;
		}

		var now = System.DateTime.UtcNow;

		if (TimeUtil.IsUpToDate(now, lastRefreshTime, refreshIntervalSeconds))
		{
			return;
		}

		RefreshLeaderboardIfNeeded_Internal(failureRetrySeconds);
	}

	void RefreshLeaderboardIfNeeded_Internal(float failureRetrySeconds)
	{
		UnityEngine.Debug.Log("Fetching leaderboard boardId=" + boardId);
		
		var leaderboardManager = TurboNet.instance.leaderboardManager;
		cachedLeaderboard = leaderboardManager.FetchFriendLeaderboard(boardId);
		cachedLeaderboard.onUpdate = item =>
		{
			UnityEngine.Debug.Log("Updated leaderboard boardId=" + boardId);
			lastRefreshTime = System.DateTime.UtcNow;
			refreshIntervalSeconds = RefreshSeconds;
			if (onUpdate != null)
			{
				onUpdate(item);
			}
		};
		cachedLeaderboard.onFail = status =>
		{
			UnityEngine.Debug.Log("Failed to update leaderboard boardId=" + boardId);
			lastRefreshTime = System.DateTime.UtcNow;
			// With failureRetrySeconds of 30, the next refresh can start 30 seconds after this
			// failure instead of 600.
			refreshIntervalSeconds = failureRetrySeconds;
			didLastRefreshFail = true;
			if (onFail != null)
			{
				onFail(status);
			}
		};
		refreshIntervalSeconds = 0f;
		didLastRefreshFail = false;
	}

	public Leaderboard GetLeaderboard()
	{
		if (cachedLeaderboard == null)
		{
			return null;
		}

		return cachedLeaderboard.Get();
	}

	public void Poll()
	{
		if (cachedLeaderboard != null)
		{
			cachedLeaderboard.Poll();
		}
	}
}
