/*
 * Popup that equips the helmet: it sets a private-profile flag, replaces the rider's head part in
 * the public profile, saves it, then pops itself.
 */
using UnityEngine;

public class RedbullHelmetUnlock : Popup
{
	private void OnClickEquip()
	{
		Debug.Log("Equip Red Bull helmet.");

		// Setting a flag in the private profile.
		MonoSingleton<PrivateProfile>.instance.hasRedbullHelmetEquipped = true;

		var publicProfile = PublicProfile.GetMe();
		publicProfile.bikeSkin.ReplacePart(BikePart.Head, 1337, "rider");
		publicProfile.UpdateModificationDateAndSave();

		// Hide the popup
		MonoSingleton<PopupSystem>.instance.Pop();
	}

	/// <summary>
	/// Equip fires on releasing Accelerate, not while a scene loads or menus transition, and runs
	/// before base.Update.
	/// </summary>
	protected override void Update()
	{
		// Press enter
		if (!SceneLoader.isLoading &&
			!MonoSingleton<MenuSystem>.instance.IsTransitioning() &&
			Drasania.Input.GetButtonUp("Accelerate"))
		{
			OnClickEquip();
		}

		base.Update();
	}
}
