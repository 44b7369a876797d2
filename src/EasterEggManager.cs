/*
 * Decides easter eggs from the local date and from a sequence of UI states reported through State.
 * That sequence drives a static progress counter which unlocks a big-head mode.
 */
using UnityEngine;

public static class EasterEggManager
{
    public static bool useAracuanBike
    {
        get
        {
            // Only on April 1 in local time, and only after SpawnEasterEgg has been reported at
            // least once this session.
            return canHaveAracuanBike && System.DateTime.Now.Month == 4 && System.DateTime.Now.Day == 1;
        }
    }

    public static bool forceFemaleVoice
    {
        get
        {
            return System.DateTime.Now.Month == 3 && System.DateTime.Now.Day == 8;
        }
    }

    public static bool isBigHead { get; private set; }

    /// <summary>
    /// Advances when progress equals the expected step and otherwise resets to 0. The sixth step
    /// pushes progress to 6, sets isBigHead and plays a sound; once set, isBigHead is never cleared
    /// here.
    /// </summary>
    private static void BigHeadProgressIfEquals(int currentProgress)
    {
        if (bigHeadProgress == currentProgress)
        {
            ++bigHeadProgress;

            if (bigHeadProgress > 5)
            {
                isBigHead = true;
                GameSoundManager.instance.PlayMenuWoosh();
            }
        }
        else
        {
            bigHeadProgress = 0;
        }
    }
    private static int bigHeadProgress;
    private static bool canHaveAracuanBike = false;

    /// <summary>
    /// The unlock order is SpawnEasterEgg, OptionsMenu, ToggleSound twice, then FlipControls twice.
    /// Any of these states arriving out of order resets progress, while unknown states leave it
    /// unchanged. Example: after the second ToggleSound progress is 4, so FlipControls moves it to
    /// 5 and a second FlipControls moves it to 6.
    /// </summary>
    public static void State(string state)
    {
        if (state == "SpawnEasterEgg")
        {
            BigHeadProgressIfEquals(0);
            // Set regardless of whether the big-head progress advanced or reset.
            canHaveAracuanBike = true;
        }

        if (state == "OptionsMenu")
        {
            BigHeadProgressIfEquals(1);
        }

        if (state == "ToggleSound")
        {
            if (bigHeadProgress == 2 || bigHeadProgress == 3)
            {
                BigHeadProgressIfEquals(bigHeadProgress);
            }
            else
            {
                bigHeadProgress = 0;
            }
        }

        if (state == "FlipControls")
        {
            if (bigHeadProgress == 4 || bigHeadProgress == 5)
            {
                BigHeadProgressIfEquals(bigHeadProgress);
            }
            else
            {
                bigHeadProgress = 0;
            }
        }
    }
}
