/*
 * Popup offering the golden frame. CheckAchievement pushes it once, after an ace with the
 * achievement unlocked. Equipping sets the profile flag, recolours the bike skin and closes the
 * popup.
 */
using Achievements;
using UnityEngine;

public class GoldenFrameUnlock : Popup
{
	private void OnClickEquip()
	{
		UnityEngine.Debug.Log("Equip golden frame.");
		MonoSingleton<PrivateProfile>.instance.hasGoldenFrameEquipped = true;
		MonoSingleton<PrivateProfile>.instance.UpdateModificationDateAndSave();
		PublicProfile me = PublicProfile.GetMe();
		// The skin is replaced by a new BikeSkin built from the current one before it is refreshed
		// and recoloured.
		me.bikeSkin = new BikeSkin(me.bikeSkin);
		me.RefreshSkin();
		me.bikeSkin.SetColor(false, null, null, (Color)new Color32(252, 213, 78, byte.MaxValue));
		me.UpdateModificationDateAndSave();
		MonoSingleton<PopupSystem>.instance.Pop(null);
	}

	public static void CheckAchievement(bool didAce)
	{
		AchievementSystem instance = MonoSingleton<AchievementSystem>.instance;
		Achievement achievement = instance.GetAchievement("golden_bike_frame");
		bool flag = achievement != null && achievement.unlocked;
		if (didAce && flag)
		{
			string text = "did_show_golden_frame";
			bool flag2 = instance.GetVariable(text, false);
			// Having the frame already equipped counts the same as having shown the popup.
			flag2 |= MonoSingleton<PrivateProfile>.instance.hasGoldenFrameEquipped;
			if (!flag2)
			{
				instance.SetVariable(text, true);
				instance.MarkVariableAsPersisting(text, MergeOperator.Max);
				GoldenFrameUnlock goldenFrameUnlock = MonoSingleton<PopupSystem>.instance.CreatePopup<GoldenFrameUnlock>("GoldenFrameUnlocked");
				MonoSingleton<PopupSystem>.instance.Push(goldenFrameUnlock);
			}
		}
	}

	protected override void Update()
	{
		// Releasing the Accelerate button equips, but not while a scene loads or a menu transition
		// runs.
		if (!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate"))
		{
			this.OnClickEquip();
		}
		base.Update();
	}
}
