/*
 * Shows the player's rank, the total player count and the leader on the global, division,
 * national, regional and friends leaderboards for one board. Refresh picks the board, fetches its
 * rank and leader caches from the jam manager and draws whatever they already hold. Update then
 * drives both caches every frame through their listeners, which redraw when a fetch returns
 * updated data and show or hide the no-connection panel. The friends board is polled separately
 * through leaderboardUpdater, and each redraw lays out its rank and player-count labels side by
 * side.
 */
using UnityEngine;
using Drasania.Net;

public class LeaderboardSummary : MonoBehaviour
{
	[SerializeField] private UILabel lblGlobalRank;
	[SerializeField] private UILabel lblGlobalPlayers;
	[SerializeField] private UILabel lblGlobalLeader;
	[SerializeField] private UILabel lblDivisionNumber;
	[SerializeField] private UILabel lblDivisionRank;
	[SerializeField] private UILabel lblDivisionPlayers;
	[SerializeField] private UILabel lblDivisionLeader;
	[SerializeField] private UILabel lblNationalRank;
	[SerializeField] private UILabel lblNationalPlayers;
	[SerializeField] private UILabel lblNationalLeader;
	[SerializeField] private UILabel lblRegionalRank;
	[SerializeField] private UILabel lblRegionalPlayers;
	[SerializeField] private UILabel lblRegionalLeader;
	[SerializeField] private UILabel lblSocialRank;
	[SerializeField] private UILabel lblSocialPlayers;
	[SerializeField] private UILabel lblSocialLeader;
	[SerializeField] private NoConnection noConnection;
	
	/// <summary>
	/// Font size set on the division label in the editor, captured in Awake so that each redraw
	/// shrinks it from this base value rather than from an already shrunk size.
	/// </summary>
	private int lblDivisionNumberFontSize;

	/// <summary>
	/// Listeners handed to the caches' Refresh calls in Update; created in Start and polled every
	/// frame to deliver fetch results.
	/// </summary>
	private FileCacheListener cachedBoardRanksListener;
	private FileCacheListener cachedBoardLeadersListener;

	private CachedBoardRanks cachedBoardRanks;
	private CachedBoardLeaders cachedBoardLeaders;
	/// <summary>
	/// Friends leaderboard that Update keeps polling; null when nothing is waiting on a friends
	/// update.
	/// </summary>
	private Pollable leaderboardUpdater;
	private BoardId board = new BoardId("uninitialized");

	/// <summary>
	/// DateTime.MinValue until Refresh has supplied a rank cache, so any real upload time counts as
	/// newer than the last refresh.
	/// </summary>
	public System.DateTime lastRefreshTime { get { return cachedBoardRanks != null ? cachedBoardRanks.lastRequestTime : System.DateTime.MinValue; } }
	
	void Awake()
	{
		lblDivisionNumberFontSize = lblDivisionNumber.fontSize;
	}
	
	// Use this for initialization
	void Start ()
	{			
		// On success the no-connection panel is hidden, but ranks are only redrawn when the file
		// actually changed. A failed connection shows the panel, and retries leave the display as
		// it is.
		cachedBoardRanksListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage)
		{
			switch (status)
			{	
			case FileCacheStatus.Success:
				noConnection.Hide();
				if (fileStatus == FileCacheFileStatus.Updated)
				{
					DisplayBoardRanks();
				}
				break;
			case FileCacheStatus.ConnectionFailed:
				noConnection.Show();
				break;
			case FileCacheStatus.Retrying:
				break;
			}
		});
		
		// Same handling as the rank listener, but a changed file redraws the leader names.
		cachedBoardLeadersListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage)
		{
			switch (status)
			{	
			case FileCacheStatus.Success:
				noConnection.Hide();
				if (fileStatus == FileCacheFileStatus.Updated)
				{
					DisplayBoardLeaders();
				}
				break;
			case FileCacheStatus.ConnectionFailed:
				noConnection.Show();
				break;
			case FileCacheStatus.Retrying:
				break;
			}
		});
	}
	
	public bool IsUpToDate()
	{
		// Expects Refresh to have run first, because cachedBoardRanks is null until then.
		return cachedBoardRanks.isUpToDate;
	}

	/// <summary>
	/// True only when the last upload was for this board and the data may not include it yet.
	/// Example: upload at 12:00, last refresh at 11:59 gives true; a refresh at 12:01 gives false
	/// unless one of the two times lies ahead of the current UTC time.
	/// </summary>
	public bool DidPlayerUploadNewScore()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		if (turboNet.leaderboardManager.lastUploadedBoardId != board.id)
		{
			return false;
		}

		System.DateTime uploadTime = turboNet.leaderboardManager.lastUploadedScoreTime;
		System.DateTime currentTime = System.DateTime.UtcNow;

		bool checkTime = lastRefreshTime < uploadTime; // the last refresh should be AFTER the player has uploaded their new score
		checkTime = checkTime || lastRefreshTime > currentTime; // always return true if last refresh is somehow in the FUTURE
		checkTime = checkTime || uploadTime > currentTime; // also always return true if the uploaded time is in the FUTURE

		return checkTime;
	}

	public void MarkOutOfDate()
	{
		if (cachedBoardRanks != null)
		{
			cachedBoardRanks.MarkOutOfDate();
		}
		if (cachedBoardLeaders != null)
		{
			cachedBoardLeaders.MarkOutOfDate();
		}
	}

	/// <summary>
	/// Both caches are marked out of date and given the board ids worked out from the player's
	/// profile and jam division. The labels are then drawn straight away from cached data while the
	/// per-frame refresh loads newer data.
	/// </summary>
	public void Refresh(BoardId board)
	{		
		this.board = board;
		var boardIds = board.GetBoardIdList(PublicProfile.GetMe(), MonoSingleton<TurboNet>.instance.jamManager.jamDivision);
		// Cleared here; DisplayBoardRanks below sets it again to the friends leaderboard for the
		// new board.
		leaderboardUpdater = null;
		cachedBoardRanks = MonoSingleton<TurboNet>.instance.jamManager.GetCachedBoardRanks(board.id);
		cachedBoardRanks.MarkOutOfDate();
		
		cachedBoardLeaders = MonoSingleton<TurboNet>.instance.jamManager.GetCachedBoardLeaders(board.id);
		cachedBoardLeaders.MarkOutOfDate();
		
		cachedBoardRanks.SetBoardIds(boardIds.ToArray());
		cachedBoardLeaders.SetBoardIds(boardIds.ToArray());

		DisplayBoardRanks();
		DisplayBoardLeaders();
	}
	
	private void DisplayBoardRanks()
	{
		var jamManager = MonoSingleton<TurboNet>.instance.jamManager;
		var jamDivision = jamManager.jamDivision;
		var profile = PublicProfile.GetMe();
		var nation = profile.nation;
		var region = profile.region;
		
		// Divisions
		lblDivisionNumber.text = string.Format("{0}", jamDivision.division);
		// One-digit divisions use the base size and larger numbers use 10 points less. For
		// example, with a base of 40, division 7 gets 40 and division 12 gets 30.
		lblDivisionNumber.fontSize = jamDivision.division < 10 ? lblDivisionNumberFontSize : lblDivisionNumberFontSize - 10;
		
		var boardRankList = cachedBoardRanks != null ? cachedBoardRanks.Get() : null;
		if (boardRankList == null)
		{
			// An empty list lets the lookups below run anyway, so every rank label shows "-" until
			// data arrives.
			boardRankList = new BoardRankList();
		}
		
		BoardRank boardRank;
		var numberOfScores = 0L;
		
		// Global
		var boardId = board.id;
		boardRank = boardRankList.GetRankByBoardId(boardId);
		// Ranks are zero-based, so a stored rank of 0 is shown as "1". A missing rank shows "-".
		lblGlobalRank.text = boardRank.rank.HasValue ? string.Format("{0}", boardRank.rank + 1) : "-";
		numberOfScores = boardRank.numberOfScores.HasValue ? boardRank.numberOfScores.Value : 0L;
		// The " / N" suffix is shown only when a positive count is known, so the line reads "5 /
		// 120" or just "5".
		if (numberOfScores > 0)
		{
			lblGlobalPlayers.text = string.Format(" / {0}", numberOfScores);
		}
		else
		{
			lblGlobalPlayers.text = string.Empty;
		}
		// Places the player count just right of the rank text, whose width changes with the number
		// shown.
		AlignRightBehindLeft(lblGlobalRank.transform, lblGlobalPlayers.transform);
		
		// Division
		boardId = board.GetDivisionId(jamDivision.division);
		boardRank = boardRankList.GetRankByBoardId(boardId);
		lblDivisionRank.text = boardRank.rank.HasValue ? string.Format("{0}", boardRank.rank + 1) : "-";
		numberOfScores = boardRank.numberOfScores.HasValue ? boardRank.numberOfScores.Value : 0L;
		if (numberOfScores > 0)
		{
			lblDivisionPlayers.text = string.Format(" / {0}", numberOfScores);
		}
		else
		{
			lblDivisionPlayers.text = string.Empty;
		}
		AlignRightBehindLeft(lblDivisionRank.transform, lblDivisionPlayers.transform);
		
		// National
		if (nation != null)
		{
			boardId = board.GetNationalId(nation);
			boardRank = boardRankList.GetRankByBoardId(boardId);
			lblNationalRank.text = boardRank.rank.HasValue ? string.Format("{0}", boardRank.rank + 1) : "-";
			numberOfScores = boardRank.numberOfScores.HasValue ? boardRank.numberOfScores.Value : 0L;
			if (numberOfScores > 0)
			{
				lblNationalPlayers.text = string.Format(" / {0}", numberOfScores);
			}
			else
			{
				lblNationalPlayers.text = string.Empty;
			}
			AlignRightBehindLeft(lblNationalRank.transform, lblNationalPlayers.transform);
		}
		else
		{
			lblNationalRank.text = "-";
			lblNationalPlayers.text = string.Empty;
		}
		
		// Regional
		if (region != null)
		{
			// Takes both nation and region because a regional board id is derived from the pair.
			boardId = board.GetRegionalId(nation, region);
			boardRank = boardRankList.GetRankByBoardId(boardId);
			lblRegionalRank.text = boardRank.rank.HasValue ? string.Format("{0}", boardRank.rank + 1) : "-";
			numberOfScores = boardRank.numberOfScores.HasValue ? boardRank.numberOfScores.Value : 0L;
			if (numberOfScores > 0)
			{
				lblRegionalPlayers.text = string.Format(" / {0}", numberOfScores);
			}
			else
			{
				lblRegionalPlayers.text = string.Empty;
			}
			AlignRightBehindLeft(lblRegionalRank.transform, lblRegionalPlayers.transform);
		}
		else
		{
			lblRegionalRank.text = "-";
			lblRegionalPlayers.text = string.Empty;
		}
		
		// Social - find player's rank from friends ONLY
		var cachedFriendLeaderboard = MonoSingleton<TurboNet>.instance.leaderboardManager.FetchFriendLeaderboard(board.id);
		// Draws whatever the friends cache holds now and registers the same method for later
		// updates. Keeping the cache in leaderboardUpdater makes Update poll it until that
		// callback runs.
		DisplaySocialRankAndLeader(cachedFriendLeaderboard.Get());
		cachedFriendLeaderboard.onUpdate = DisplaySocialRankAndLeader;
		leaderboardUpdater = cachedFriendLeaderboard;
	}

	private void DisplayBoardLeaders()
	{
		var jamManager = MonoSingleton<TurboNet>.instance.jamManager;
		var jamRound = jamManager.cachedJamRound.Get();
		var jamDivision = jamManager.jamDivision;
		var profile = PublicProfile.GetMe();
		var nation = profile.nation;
		var region = profile.region;
		
		var boardLeaders = cachedBoardLeaders != null ? cachedBoardLeaders.Get() : null;
		if (boardLeaders == null)
		{
			boardLeaders = new BoardLeaders();
		}
		
		// Global
		var boardId = board.id;
		// A board missing from the dictionary leaves its leader label empty; a missing nation or
		// region shows "-" instead.
		BoardLeader? globalLeader = boardLeaders.dict.ContainsKey(boardId) ? (BoardLeader?)boardLeaders.dict[boardId] : null;
		lblGlobalLeader.text = globalLeader.HasValue ? globalLeader.ToString() : string.Empty;
		
		// Division
		boardId = board.GetDivisionId(jamDivision.division);
		BoardLeader? divisionLeader = boardLeaders.dict.ContainsKey(boardId) ? (BoardLeader?)boardLeaders.dict[boardId] : null;
		lblDivisionLeader.text = divisionLeader.HasValue ? divisionLeader.ToString() : string.Empty;
		
		// National
		if (nation != null)
		{
			boardId = board.GetNationalId(nation);
			BoardLeader? nationalLeader = boardLeaders.dict.ContainsKey(boardId) ? (BoardLeader?)boardLeaders.dict[boardId] : null;
			lblNationalLeader.text = nationalLeader.HasValue ? nationalLeader.ToString() : string.Empty;
		}
		else
		{
			lblNationalLeader.text = "-";
		}
		
		// Regional
		if (region != null)
		{
			boardId = board.GetRegionalId(nation, region);
			BoardLeader? regionalLeader = boardLeaders.dict.ContainsKey(boardId) ? (BoardLeader?)boardLeaders.dict[boardId] : null;
			lblRegionalLeader.text = regionalLeader.HasValue ? regionalLeader.ToString() : string.Empty;
		}
		else
		{
			lblRegionalLeader.text = "-";
		}
	}
	
	/// <summary>
	/// Walks the friends leaderboard in order. The rank is the position of the first entry that is
	/// the player, or that the player's local score compares less than or equal to. Example:
	/// entries A, B, C with the player absent and the local score comparing at most equal to B
	/// gives rank 2 of 3. The first entry supplies the leader name.
	/// </summary>
	private void DisplaySocialRankAndLeader(Leaderboard leaderboard)
	{
		// Clearing the updater stops Update from polling the friends board once this result has
		// arrived.
		leaderboardUpdater = null;
		var localScore = MonoSingleton<TurboNet>.instance.GetLocalScores() != null ? MonoSingleton<TurboNet>.instance.GetLocalScores().FindScore(board.id) : null;
		
		string leaderUsername = null;
		var totalPlayers = 0;
		var rank = -1;
		// totalPlayers counts entries before the current one, so totalPlayers + 1 is that entry's
		// one-based position.
		foreach (var score in leaderboard)
		{
			if (rank < 0)
			{
				if (score.userId ==  PublicProfile.GetMe().userId)
				{
					rank = totalPlayers + 1;
				}
				else if (localScore != null && localScore.CompareTo(score) <= 0)
				{
					rank = totalPlayers + 1;
				}
			}
			if (totalPlayers == 0)
			{
				leaderUsername = score.username;
			}
			totalPlayers++;
		}
		
		// Update label only after seriously inspecting the leaderboard
		lblSocialRank.text = rank > 0 ? string.Format("{0}", rank) : "-";
		if (totalPlayers > 0)
		{
			lblSocialPlayers.text = string.Format(" / {0}", totalPlayers);
		}
		else
		{
			lblSocialPlayers.text = string.Empty;
		}
		lblSocialLeader.text = leaderUsername != null ? leaderUsername : string.Empty;
		
		AlignRightBehindLeft(lblSocialRank.transform, lblSocialPlayers.transform);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (cachedBoardRanks != null)
		{
			// Called every frame with the listener, then polled so that its callback runs on the
			// main thread during Update.
			cachedBoardRanks.Refresh(cachedBoardRanksListener);
			cachedBoardRanksListener.Poll();
		}

		if (cachedBoardLeaders != null)
		{
			cachedBoardLeaders.Refresh(cachedBoardLeadersListener);
			cachedBoardLeadersListener.Poll();
		}

		if (leaderboardUpdater != null)
		{
			leaderboardUpdater.Poll();
		}
	}

	/// <summary>
	/// Moves the right label to the left label's x plus the width of the left label's widget
	/// bounds, keeping the left label's y and z. For example, a left label at x 100 that is 40 wide
	/// puts the right label at x 140.
	/// </summary>
	private void AlignRightBehindLeft(Transform left, Transform right)
	{
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(left);
		right.localPosition = new Vector3(left.localPosition.x + bounds.size.x, left.localPosition.y, left.localPosition.z);
	}
}
