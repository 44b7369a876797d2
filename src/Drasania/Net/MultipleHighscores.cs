using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// Occurences of this data structure can be created by calling: <para/><b>TurboNet.GetMultipleHighscores</b>
	/// </summary>
	public class MultipleHighscores : CachedItem<MultipleHighscores>
	{
		public MultipleHighscores ()
		{
		}

		/// <summary>
		/// A list of scores comparable to <see cref="ProcessedScore"/>,
		/// ranked higher than <see cref="ProcessedScore"/>, in ascending order (from lowest to highest).
		/// This property may be empty if the user has obtained the
		/// top score in their specified groups.
		/// </summary>
		/// <value>The better scores.</value>
		public List<Score> betterScores { get; internal set; }

		/// <summary>
		/// A list of scores comparable to <see cref="ProcessedScore"/>,
		/// ranked lower than <see cref="ProcessedScore"/>, in descending order (from highest to lowest).
		/// This property may be empty if there are no scores,
		/// or if the user has done the worst in their specified groups.
		/// </summary>
		/// <value>The worse scores.</value>
		public List<Score> worseScores { get; internal set; }

		/// <summary>
		/// Only the two score lists are compared. Any other cached state does not affect equality.
		/// </summary>
		public override bool Equals (MultipleHighscores other)
		{
			var ret = true;
			ret &= betterScores.IsContentEqual (other.betterScores);
			ret &= worseScores.IsContentEqual (other.worseScores);
			return ret;
		}

		/// <summary>
		/// A <see cref="Highscore"/> that has a bit more information included. 
		/// </summary>
		public class Score : IEquatable<Score>
		{
			public string facebookId { get; internal set; }
			/// <summary>
			/// The twitter id of the user. This value may be null if the user
			/// did not log in using Twitter or if you have chosen to not provide twitter information.
			/// You can opt-out of providing Twitter information using <see cref="TurboNet.setTwitterScriptId"/>.
			/// </summary>
			/// <value>The twitter identifier.</value>
			public string twitterId { get; internal set; }
			public string twitterHandle { get; internal set; }
			public string userId { get; internal set; }
			/// <summary>
			/// The opponent user id. This value is a special case.
			/// It only applies to a subset of the Multiple Highscores data where
			/// the <see cref="PostScore"/> request referenced an opponent user id. <para />
			/// This value can be used to easily determine if the <see cref="PostScore"/> referenced an opponent
			/// user id, since this value will only be non-null in that case.
			/// </summary>
			public string opponentUserId { get; internal set; }
			public string name { get; internal set; }
			public string username { get; internal set; }
			public string firstName { get; internal set; }
			public string lastName { get; internal set; }
			public long score { get; internal set; }
			public long? secondaryScore { get; internal set; }
			public long attempts { get; internal set; }

			/// <summary>
			/// The profile name is taken from username, not name. firstName, lastName and the
			/// scores are not carried over.
			/// </summary>
			public Profile ToProfile ()
			{
				return new Profile () {
					userId = this.userId,
					name = this.username,
					facebookId = this.facebookId,
					twitterId = this.twitterId,
					twitterHandle = this.twitterHandle,
				};
			}

			/// <summary>
			/// Nullable secondaryScore compares equal only when both are null or both hold the same
			/// value.
			/// </summary>
			public bool Equals (Score other)
			{
				return facebookId == other.facebookId &&
				twitterId == other.twitterId &&
				twitterHandle == other.twitterHandle &&
				userId == other.userId &&
				opponentUserId == other.opponentUserId &&
				name == other.name &&
				username == other.username &&
				firstName == other.firstName &&
				lastName == other.lastName &&
				score == other.score &&
				secondaryScore == other.secondaryScore &&
				attempts == other.attempts;
			}
		}
	}
}
