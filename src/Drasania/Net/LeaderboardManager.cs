using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// The signed-in player's leaderboards: fetches pages of a board and the friend board, and
	/// posts the player's scores. Replies arrive only while Poll is called (TurboNet does), and
	/// followManager must be set before the first reply, as for every AuthenticatedClient.
	/// </summary>
	public class LeaderboardManager : AuthenticatedClient
	{
		/// <summary>
		/// A board as it was last seen, replaced by the reply to its request. Made by the Fetch
		/// methods, which have sent the request already.
		/// </summary>
		public class CachedLeaderboard : Cached<Leaderboard>
		{
			internal CachedLeaderboard(Leaderboard offlineItem) : base(offlineItem)
			{
			}

			internal void Finish(Leaderboard leaderboard)
			{
				UpdateFinished(leaderboard);
			}

			internal void Fail(ResponseStatus status, string errorMessage)
			{
				UpdateFailed(status, errorMessage);
			}
		}

		// The last board received per board id, the "offline" item that a new fetch starts with.
		Dictionary<string, Leaderboard> lastFirstPages = new Dictionary<string, Leaderboard>();
		Dictionary<string, Leaderboard> lastFriendBoards = new Dictionary<string, Leaderboard>();

		public LeaderboardManager(string game, string gameVersion, string platform, string protocolVersion, User user, LocalScores localScores)
			: base(game, gameVersion, platform, protocolVersion, user)
		{
			this.localScores = localScores;
			SendPendingScores();
		}

		/// <summary>
		/// The player's scores that AddScore keeps; TurboNet swaps them when they are reloaded.
		/// </summary>
		public LocalScores localScores
		{
			get;
			set;
		}

		/// <summary>
		/// The board (the first of its board ids) of the score the server last took from AddScore;
		/// null before any.
		/// </summary>
		public string lastUploadedBoardId
		{
			get;
			private set;
		}

		/// <summary>
		/// When (UTC) the server took that score.
		/// </summary>
		public DateTime lastUploadedScoreTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Asks for the board of the player's friends. Get() gives the friend board last received
		/// for this board id, or an empty one that is not fetched.
		/// </summary>
		public CachedLeaderboard FetchFriendLeaderboard(string boardId)
		{
			var cached = new CachedLeaderboard(GetOfflineItem(lastFriendBoards, boardId));
			GetFriendLeaderboard(boardId, delegate(Leaderboard leaderboard) {
				lastFriendBoards[boardId] = leaderboard;
				cached.Finish(leaderboard);
			}, cached.Fail);
			return cached;
		}

		/// <summary>
		/// Asks for the first page of the board. Get() gives the first page last received for this
		/// board id, or an empty one that is not fetched.
		/// </summary>
		public CachedLeaderboard FetchWorldLeaderboard(string boardId)
		{
			var cached = new CachedLeaderboard(GetOfflineItem(lastFirstPages, boardId));
			GetLeaderboard(boardId, delegate(Leaderboard leaderboard) {
				lastFirstPages[boardId] = leaderboard;
				cached.Finish(leaderboard);
			}, cached.Fail);
			return cached;
		}

		/// <summary>
		/// Asks for the page after the given one, from its cursor (a null cursor asks for the first
		/// page again). Get() gives an empty page of that board until the reply.
		/// </summary>
		public CachedLeaderboard FetchNextLeaderboard(Leaderboard leaderboard)
		{
			var cached = new CachedLeaderboard(new Leaderboard(leaderboard.boardId));
			GetLeaderboard(leaderboard.boardId, cached.Finish, cached.Fail, leaderboard.cursor);
			return cached;
		}

		/// <summary>
		/// Keeps the score in localScores and, when it is the player's best there, sends it with its
		/// replay; once the server has it, it is marked uploaded and becomes the last uploaded
		/// score. A score that is no better is only dropped by localScores and not sent. A send that
		/// fails leaves the score unmarked, and SendPendingScores sends it again.
		/// </summary>
		public void AddScore(IList<string> boardIds, IList<string> boardNames, string blobFilePath, long score, long? secondaryScore, IList<string> playedUserIds, Dictionary<string, string> properties)
		{
			LocalScores.Score added = localScores.AddScore(boardIds, boardNames, blobFilePath, score, secondaryScore, playedUserIds, properties);
			if (added != null) {
				SendPendingScores();
			}
		}

		/// <summary>
		/// Sends the scores of localScores not marked uploaded (kept offline, or whose send failed):
		/// when the manager is made for the signed-in player, and with each new best score.
		/// </summary>
		void SendPendingScores()
		{
			foreach (LocalScores.Score pending in new List<LocalScores.Score>(localScores)) {
				if (!pending.uploaded) {
					SendScore(pending);
				}
			}
		}

		void SendScore(LocalScores.Score added)
		{
			SetHighscore(added.boardIds, added.boardNames, added.score, added.secondaryScore, added.passedUserIds, added.playedUserIds, added.properties, added.GetBlobData(), added.uuid, delegate {
				added.uploaded = true;
				localScores.isDirty = true;
				lastUploadedBoardId = added.id;
				lastUploadedScoreTime = DateTime.UtcNow;
			}, delegate(ResponseStatus status, string errorMessage) {
				UnityEngine.Debug.LogWarning("Failed to send score for boardId=" + added.id + ": " + status + " " + errorMessage);
			});
		}

		static Leaderboard GetOfflineItem(Dictionary<string, Leaderboard> lastBoards, string boardId)
		{
			Leaderboard leaderboard;
			if (lastBoards.TryGetValue(boardId, out leaderboard)) {
				return leaderboard;
			}
			return new Leaderboard(boardId);
		}
	}
}
