/*
 * Drives one pits list entry tied to an achievement. UpdateItem sets the equip or unequip text and
 * tint from the equipped status, and shows the cup and equip button only when the achievement
 * named by achievementKey is unlocked. The requirement label shows the description of the
 * achievement this one depends on.
 */
using System;
using Achievements;
using UnityEngine;

public class EquipAchievementItem : PitsItem
{
	[SerializeField]
	private UILabel equipLabel;

	[SerializeField]
	private UISprite graphics;

	[SerializeField]
	private GameObject requirements;

	[SerializeField]
	private GameObject cupEnabled;

	[SerializeField]
	private GameObject cupDisabled;

	[SerializeField]
	private UILabel requirementLabel;

	[SerializeField]
	private MenuButton equipButton;

	[SerializeField]
	private string equipButtonText;

	[SerializeField]
	private string unequipButtonText;

	[SerializeField]
	private string achievementKey;

	public void UpdateItem(bool status)
	{
		equipLabel.text = ((!status) ? equipButtonText : unequipButtonText);
		graphics.color = ((!status) ? Color.gray : Color.white);
		AchievementSystem instance = MonoSingleton<AchievementSystem>.instance;
		Achievement achievement = instance.GetAchievement(achievementKey);
		bool flag = achievement != null && achievement.unlocked;
		requirements.SetActive(true);
		cupEnabled.SetActive(flag);
		cupDisabled.SetActive(!flag);
		equipButton.gameObject.SetActive(flag);
		// Stays null unless the achievement has exactly one requirement and that requirement is an
		// UnlockedAchievementRequirement.
		UnlockedAchievementRequirement unlockedAchievementRequirement = null;
		if (achievement != null && achievement.requirements.Count == 1)
		{
			unlockedAchievementRequirement = (achievement.requirements[0] as UnlockedAchievementRequirement);
		}
		// If the requirement is null or names an unknown achievement, the lookup throws; the
		// exception is logged and the requirements block is hidden.
		try
		{
			requirementLabel.text = instance.GetAchievement(unlockedAchievementRequirement.achievementId).description;
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			requirements.SetActive(false);
		}
	}
}
