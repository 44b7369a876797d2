/*
 * Holds the identity of a board's leading player in read-only properties, set either from explicit
 * values or from a BestScoreGlobal score, and compares two leaders field by field.
 */
using System;

namespace Drasania.Net
{
	public struct BoardLeader : IEquatable<BoardLeader>
	{
		public BoardLeader(string boardId, string userId, string facebookId, string twitterId, string twitterHandle, string username, string realname) : this()
		{
			this.boardId = boardId;
			this.userId = userId;
			this.facebookId = facebookId;
			this.twitterId = twitterId;
			this.twitterHandle = twitterHandle;
			this.username = username;
			this.realname = realname;
		}

		public BoardLeader(BestScoreGlobal score) : this()
		{
			this.boardId = score.board;
			this.userId = score.userId;
			this.facebookId = score.facebookId;
			this.twitterId = score.twitterId;
			this.twitterHandle = score.twitterHandle;
			this.username = score.username;
			// realname is score.name when that is non-null. Only when it is null are firstName and
			// lastName joined with a space, so "Ann" and "Lee" give "Ann Lee".
			this.realname = score.name ?? string.Empty + score.firstName + " " + score.lastName;
		}

		#region Properties

		public string boardId {
			get;
			private set;
		}

		public string userId {
			get;
			private set;
		}

		public string facebookId {
			get;
			private set;
		}

		public string twitterId {
			get;
			private set;
		}

		public string twitterHandle {
			get;
			private set;
		}

		public string username {
			get;
			private set;
		}

		public string realname {
			get;
			private set;
		}

		#endregion

		#region Functions

		public override string ToString()
		{
			return null;
		}

		/// <summary>
		/// Two leaders are equal only when every string property matches under ordinal string
		/// equality, so a difference in case in any id or name makes them unequal.
		/// </summary>
		public bool Equals(BoardLeader other)
		{
			var result = boardId == other.boardId &&
				userId == other.userId &&
				facebookId == other.facebookId &&
				userId == other.userId &&
				twitterId == other.twitterId &&
				twitterHandle == other.twitterHandle &&
				username == other.username &&
				realname == other.realname;
			return result;
		}

		#endregion
	}
}
