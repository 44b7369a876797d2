/*
 * A cacheable record of one player's highscore, holding optional social ids and names, the score,
 * an optional secondary score and an attempt count. The setters are internal, so only code in the
 * same assembly fills the properties.
 */
using UnityEngine;

namespace Drasania.Net
{
	public class BetterHighscore : CachedItem<BetterHighscore>
	{
		public BetterHighscore()
		{

		}
		public string facebookId { get; internal set; }
		public string twitterId { get; internal set; }
		public string twitterHandle { get; internal set; }
		public string userId { get; internal set; }
		public string opponentUserId { get; internal set; }
		public string name { get; internal set; }
		public string username { get; internal set; }
		public string firstName { get; internal set; }
		public string lastName { get; internal set; }
		
		public long score { get; internal set; }

		public long? secondaryScore { get; internal set; }
		
		public long attempts { get; internal set; }

		/// <summary>
		/// Equality is by value across all twelve properties. Strings compare with ==, so two null
		/// ids count as equal, and a null secondaryScore equals only another null.
		/// </summary>
		public override bool Equals(BetterHighscore other)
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
