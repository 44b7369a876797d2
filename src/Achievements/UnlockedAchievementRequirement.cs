/*
 * Requirement that holds once another achievement is unlocked. The achievement is looked up by id
 * in the achievement system on every read, and an unknown id counts as unfulfilled.
 */
namespace Achievements
{
	public class UnlockedAchievementRequirement : Requirement
	{
		public string achievementId
		{
			get;
			private set;
		}

		public override bool isFulfilled
		{
			get
			{
				Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(this.achievementId);
				return achievement != null && achievement.unlocked;
			}
		}

		public UnlockedAchievementRequirement(string achievementId)
		{
			this.achievementId = achievementId;
			this.type = "achievement";
		}

		public override string ToString()
		{
			// Gives "id is " when fulfilled and "id is not fulfilled" otherwise.
			return this.achievementId + " is " + ((!this.isFulfilled) ? "not fulfilled" : string.Empty);
		}
	}
}
