/*
 * Game-over handlers that reload the menu scene and, once loading finishes, rebuild the menu stack
 * for the chosen mode.
 */
using UnityEngine;

public class GameOver : Menu
{
    private void OnClickAce()
    {
        SceneLoader.Load(Scenes.menuScene, new SceneLoader.OnDoneLoadingDelegate(() =>
        {
            MonoSingleton<MenuSystem>.instance.Push("MainMenu", "DivisionSelect");
        }), null, null);
    }

    private void OnClickJam()
    {
        SceneLoader.Load(Scenes.menuScene, new SceneLoader.OnDoneLoadingDelegate(() =>
        {
            // The main menu is pushed before OnClickJam is called on it.
            MainMenu mainMenu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>();
            MonoSingleton<MenuSystem>.instance.Push(mainMenu);
            mainMenu.OnClickJam();
        }), null, null);
    }
}
