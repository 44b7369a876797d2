// The host's scene table: each scene's root objects (name, tag, layer, components, and the
// designer's wiring of fields that hold the game's own classes). Engine scene files are not
// written; null engine/NGUI fields are filled by the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Host;

/// <summary>
/// Builds the object specs for every scene by name; Program calls Register before it loads the
/// first scene.
/// </summary>
static class SceneTable
{
	/// <summary>
	/// Each scene is stored as a lambda, so each call of it builds new spec objects instead of
	/// sharing one array between loads.
	/// </summary>
	public static void Register()
	{
		// Strings starting with "@" are paths that follow the hierarchy built here, e.g.
		// "@InstallAssets/progressBar" is the progressBar child of the InstallAssets root.
		PlayerLoop.scenes[Scenes.installAssets] = () => new[]
		{
			Obj("InstallAssets", C(typeof(InstallAssets), "progressBar", "@InstallAssets/progressBar"),
				Obj("progressBar", C(typeof(UISprite), "width", 400), C(typeof(TweenSlicedDimension))),
				Obj("skipButton", C(typeof(UIButton), "onClick", new List<object> { new Dictionary<string, object> { ["mTarget"] = "@InstallAssets", ["mMethodName"] = "OnClickSkip" } }),
					Obj("Label", C(typeof(UILabel), "text", "Skip")))),
		};
		PlayerLoop.scenes[Scenes.menuScene] = () => new[]
		{
			Obj("Startup", C(typeof(Startup), "loadingScreen", "@LoadingScreen")),
			LoadingScreen(),
			MenuRoot(),
			Obj("RecvAndroidMessage", C(typeof(RecvAndroidMessage), "addBackButton", false)),
			Obj("AchievementDisplay", C(typeof(UIPanel)), C(typeof(AchievementDisplay))),
		};
		// The prefab fields take View dictionaries rather than "@" paths, because they name no
		// object of this scene; bikeStartX and volume are plain numbers.
		PlayerLoop.scenes[Scenes.gameScene] = () => new[]
		{
			Obj("LogicSystem", C(typeof(LogicSystem), "startGate", "@StartGate")),
			Obj("GameSystem", C(typeof(GameSystem),
				"trackLayerPrefab", View("TrackLayer"), "parallaxPrefab", View("ParallaxLayer"),
				"bikePrefab", View("PlayerBike"), "replayBikePrefab", View("ReplayBike"),
				"bikeCamera", "@BikeCamera", "hud", "@HUD", "bikeStartX", 38, "volume", 1)),
			Obj("StartGate", C(typeof(StartGate), "gatePrefab", View("StartGateGate"))),
			BikeCamera(),
			new ObjectSpec { view = "HUD", name = "HUD" },
			LoadingScreen(),
			MenuRoot(),
			Obj("AchievementDisplay", C(typeof(UIPanel)), C(typeof(AchievementDisplay))),
		};
		// The menu passed to MenuRoot ends up under its anchor, which is why its buttons are
		// reached through PreviewMenu.
		PlayerLoop.scenes[Scenes.trackPreview] = () => new[]
		{
			Obj("TrackPreview", C(typeof(TrackPreview), "annotations", "@TrackPreview/Annotations", "trackLayer", "@TrackLayer", "menuCamera", "@MenuRoot/MenuCamera"),
				Obj("Annotations", C(typeof(Annotations)))),
			new ObjectSpec { view = "TrackLayer", name = "TrackLayer" },
			MenuRoot(Menu("PreviewTrackMenu", C(typeof(UIPanel)), C(typeof(PreviewTrackMenu), "greenButton", "@" + PreviewMenu + "Select",
				"blueButton", "@" + PreviewMenu + "Add", "redButton", "@" + PreviewMenu + "Remove"),
				SignButton("Select"), SignButton("Add"), SignButton("Remove"))),
		};
		PlayerLoop.scenes[Scenes.bailoutScene] = () => new[]
		{
			Obj("Bailout", C(typeof(UILabel), "text", "Something went wrong"), C(typeof(Bailout))),
		};
	}

	/// <summary>
	/// It must match the hierarchy MenuRoot and Menu build; the trailing slash lets a button name
	/// be appended, e.g. PreviewMenu + "Add" is the Add sign button.
	/// </summary>
	const string PreviewMenu = "MenuRoot/MenuCamera/MenuSystem/anchor/PreviewTrackMenu/";

	/// <summary>A sign-type button of the track preview's menu, reaching OnClickNAME.</summary>
	static ObjectSpec SignButton(string name)
	{
		// MenuButton gets the button's own name as functionName; the BoxCollider is what
		// Commands.Hold needs before it can hold a touch on the button.
		return Obj(name, C(typeof(UIImageButton)), C(typeof(UnityEngine.BoxCollider)), C(typeof(MenuButton), "functionName", name), Obj("Sprite", C(typeof(UISprite))));
	}

	/// <summary>The UI root with the menu and popup stacks, each on its own camera, and the scene's
	/// own menus under the menu stack's anchor.</summary>
	static ObjectSpec MenuRoot(params ObjectSpec[] menus)
	{
		// The menus are appended after the UIAnchor component in one parts array, and Obj sorts
		// them out as the anchor's children; the popup stack gets an empty backgrounds list.
		return Obj("MenuRoot", C(typeof(UIRoot)), C(typeof(MenuRoot)),
			Obj("MenuCamera", C(typeof(UnityEngine.Camera)), C(typeof(UICamera)),
				Obj("MenuSystem", C(typeof(MenuStack), "stashIdentifier", "menus", "backgrounds", new List<object> { "@MenuRoot/MenuCamera/MenuSystem/background" }),
						C(typeof(MenuSystem), "menuCamera", "@MenuRoot/MenuCamera"),
					Obj("anchor", new object[] { C(typeof(UIAnchor)) }.Concat(menus).ToArray()),
					Obj("background"),
					Obj("backgroundTwo", C(typeof(UITexture)), C(typeof(UIStretch))))),
			Obj("PopupCamera", C(typeof(UnityEngine.Camera)), C(typeof(UICamera)),
				Obj("PopupSystem", C(typeof(MenuStack), "stashIdentifier", "popups", "backgrounds", new List<object>()),
					C(typeof(PopupSystem), "popupCamera", "@MenuRoot/PopupCamera"))));
	}

	/// <summary>The race camera, looking down +z at the track from in front of it.</summary>
	static ObjectSpec BikeCamera()
	{
		ObjectSpec camera = Obj("BikeCamera", C(typeof(UnityEngine.Camera)), C(typeof(BikeCamera),
			"cameraStartTime", 1f,
			"cameraOffsetStandard", new List<object> { 0, 2, -60 }, "cameraOffsetWidescreen", new List<object> { 0, 2, -60 },
			"zoomOffsetStandard", new List<object> { 0, 1, -40 }, "zoomOffsetWidescreen", new List<object> { 0, 1, -40 }));
		// Obj takes no tag, so the tag is set on the finished spec.
		camera.tag = "MainCamera";
		return camera;
	}

	static ObjectSpec Menu(string name, params object[] parts)
	{
		ObjectSpec menu = Obj(name, parts);
		menu.tag = "Menu";
		return menu;
	}

	static Dictionary<string, object> View(string path)
	{
		return new Dictionary<string, object> { ["view"] = path };
	}

	static ObjectSpec LoadingScreen()
	{
		// Its fields point into its own children, and each scene that calls it gets its own copy.
		ObjectSpec screen = Obj("LoadingScreen", C(typeof(LoadingScreen),
				"screenSingleplayer", "@LoadingScreen/Singleplayer",
				"screenJamEvent", "@LoadingScreen/JamEvent",
				"bikeRequirements", "@LoadingScreen/BikeRequirements"),
			Obj("Singleplayer", C(typeof(SingleplayerLoading))),
			Obj("JamEvent", C(typeof(JamEventLoading))),
			Obj("BikeRequirements", C(typeof(BikeRequirements))));
		screen.tag = "LoadingScreen";
		return screen;
	}

	static ObjectSpec Obj(string name, params object[] parts)
	{
		var spec = new ObjectSpec { name = name };
		foreach (object part in parts)
		{
			// Parts keep their order; anything that is not a ComponentSpec is cast to ObjectSpec,
			// so a part of another type throws InvalidCastException.
			if (part is ComponentSpec c) spec.components.Add(c);
			else spec.children.Add((ObjectSpec)part);
		}
		return spec;
	}

	/// <summary>A component with its fields, given as name, value pairs.</summary>
	static ComponentSpec C(Type type, params object[] fields)
	{
		var spec = new ComponentSpec(type);
		// Fields come in name, value pairs, e.g. ("width", 400) sets fields["width"] to 400; a
		// repeated name keeps the later value, and an odd count reads past the array's end.
		for (int i = 0; i < fields.Length; i += 2) spec.fields[(string)fields[i]] = fields[i + 1];
		return spec;
	}
}
