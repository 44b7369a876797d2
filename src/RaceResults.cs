using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene and menu transitions taken from the results screens.
/// </summary>
public static class RaceResults
{
	/// <summary>
	/// Exits to main menu.
	/// </summary>
	public static void ExitToMenu()
	{
		Debug.Log("Exit to menu");

		// Captured before the load because the callback runs after the scene change.
		var mode = MonoSingleton<GameSystem>.instance.gameMode;

		SceneLoader.Load (
			Scenes.menuScene,
			() => {
				var m = MonoSingleton<MenuSystem>.instance;
				if (mode != GameSystem.GameMode.Jam)
				{
					if (mode == GameSystem.GameMode.Career)
					{
						// If the player has completed one career event or more, add GameMode view in currentMenus as the second view (the view right after the default MainMenu view.)
						var divs = Divisions.instance;
						var currentMenus = MonoSingleton<MenuSystem>.instance.GetStashedMenus ();

						int completed, total;
						divs.CountCompletedTracks(out completed, out total);
						if (completed > 0)
						{
							bool alreadyHas = currentMenus.Exists(stashedMenu => stashedMenu.menuName == "GameMode");
							if (!alreadyHas)
							{
								// Load and temporarily instantiate this menu.
								GameMode prefab = MonoSingleton<MenuSystem>.instance.CreateMenu<GameMode>();
								StashedMenu stashedMenu = new StashedMenu(prefab);
								// Puts GameMode just before the last two stashed menus; this needs
								// at least two stashed entries or Insert throws.
								int insertIndex = currentMenus.Count - 2;
								currentMenus.Insert(insertIndex, stashedMenu);
								// Then destroy the temporary instance.
								UnityEngine.Object.Destroy(prefab.gameObject);
							}
						}
					}
					// Jam mode restores no stashed menus.
					m.StashPop();
				}
				else
				{
					m.Push("MainMenu"); // a Jam race goes back to the main menu
				}
			}
		);
	}

	/// <summary>
	/// Restarts the current track.
	/// </summary>
	public static void RestartTrack()
	{
		
		// Always read from the GameSystem Instance
		GameSystem gs = MonoSingleton<GameSystem>.instance;
		MenuSystem menuSystem = MonoSingleton<MenuSystem>.instance;

        bool shouldReloadScene = false;

		// In Career and ReplayAttack modes the level is started anew when the player won or the bike class changed.
		if (gs.gameMode == GameSystem.GameMode.Career ||
			gs.gameMode == GameSystem.GameMode.ReplayAttack) {
			// A win in Career or ReplayAttack, or a changed bike class, needs a full level start
			// rather than an in-place restart.
			if (gs.didPlayerWin && gs.isRacingAce == false) {
                shouldReloadScene = true;
			} else
			if (gs.playerBike.bikeClass != PublicProfile.GetMe ().bikeClass) {
                shouldReloadScene = true;
			}
		}

        if (shouldReloadScene)
        {
			MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
			GameSystem.StartLevel(gs.gameMode, gs.currentTrackDescriptor, gs.settings, gs.opponents);
        }
		else
		{

			// race code expects the menu system to be empty
			if (!menuSystem.IsEmpty())
			{
				// Race code expects an empty menu stack, so the stack is collapsed and the
				// remaining top popped.
				menuSystem.Collapse();
				menuSystem.Pop();
			}

			// Run the level!
			if(gs.isPlayingAgainstMyself &&
				gs.didPlayerWin &&
				gs.gameMode == GameSystem.GameMode.ReplayAttack)
			{
				// Beating your own replay makes the new run the ghost for the next attempt.
				gs.UseRecordedAsReplay();
			}
			gs.RestartLevel();
		}

	}

	/// <summary>
	/// Continue to next track if in Career mode and the player won.
	/// </summary>
	public static void ContinueToNextTrack()
	{
		Debug.Log("Continue to next track");

		var gs = MonoSingleton<GameSystem>.instance;
		var trackDescriptor = gs.currentTrackDescriptor;
		// A null result means the division has no further unlocked track, so the player goes back
		// to track selection.
		var nextTrackDesc = trackDescriptor.GetNextUnlockedTrackInDivision();

		// If one exists then run it with the current game settings otherwise send
		// player back to the main menu at the track selector dialog.
		if (nextTrackDesc == null) {
			SceneLoader.Load(
				Scenes.menuScene,
				() => {
					MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;

					MonoSingleton<MenuSystem>.instance.Push (new string[]{
						"MainMenu",
						"DivisionSelect",
						"TrackSelect"
					});
				}
			);
		}
		else {
			// Run the level!
			MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;

			// reset to the default settings when racing the next track in a session
			GameSystem.StartLevel(GameSystem.GameMode.Career, nextTrackDesc, new GameSystemSettings());
		}
	}
}
