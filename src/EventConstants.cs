using UnityEngine;

public static class EventConstants
{
	public const string jamBackgroundName = "jam_background";

	/// <summary>
	/// Textures which should go in the atlas. Any textures for an Event not listed here will be considered separate sprites
	/// </summary>
	public static readonly string[] atlasTextures = new string[] {
		"main_menu_jam_button_up_v2",
		"main_menu_jam_button_down_v2",
		"jam_event_intro_banner",
		"jam_event_intro_logo",
		"jam_logo",
		"jam_loading_banner",
		"jam_loading_logo",
		"jam_loading_text",
		"jam_billboard",
		"jam_billboard_peg",
	};

	public static readonly string[] standaloneTextures = new string[] {
		jamBackgroundName,
	};

	public static readonly Color eventLogoPressedColor = new Color(.8f, .8f, .8f);
}
