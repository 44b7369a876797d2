using System;
using System.Collections;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// One page of a board's highscores, in the order the server sent them (best first). Made
	/// empty, then filled by Client.MakeHighscoresFromResponse.
	/// </summary>
	public class Leaderboard : IEnumerable, IEnumerable<Highscore>
	{
		List<Highscore> scores = new List<Highscore>();

		public Leaderboard(string boardId)
		{
			this.boardId = boardId;
		}

		public string boardId { get; private set; }

		/// <summary>
		/// Where the next page starts, as the server's nextPageCursor; null when there is no next
		/// page.
		/// </summary>
		public string cursor { get; set; }

		/// <summary>
		/// When the board was read from a server response; null for a board made locally.
		/// </summary>
		public DateTime? lastFetched { get; internal set; }

		public bool isFetched
		{
			get { return lastFetched != null; }
		}

		public void AddScore(Highscore score)
		{
			scores.Add(score);
		}

		public IEnumerator<Highscore> GetEnumerator()
		{
			return scores.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
