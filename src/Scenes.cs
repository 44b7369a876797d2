/// <summary>
/// The names of the game's scenes, as Application.LoadLevel and SceneLoader take them.
/// </summary>
public static class Scenes
{
	public static readonly string installAssets = "InstallAssets";
	public static readonly string menuScene = "MenuScene";
	public static readonly string gameScene = "GameScene";
	public static readonly string bailoutScene = "Bailout";
	public static readonly string testMenuScene = "TestMenuScene";
	public static readonly string trackPreview = "TrackPreview";
}
