/*
 * Queues achievement and daily-rocket notifications and plays them one at a time on a shared
 * UIPanel, fading the panel in and out over a fixed time. ShowAchievement and ShowDailyRocket only
 * parent the matching sign under this object and enqueue an entry, and Update does the rest each
 * frame. The head of the queue is set up on its first eligible frame and timed with
 * RealTime.deltaTime. Once its time is up it is hidden and dequeued. Both signs are created once
 * in Init and reused for every entry, so entries carry only the data to apply.
 */
using System.Collections.Generic;
using Achievements;
using UnityEngine;

public class AchievementDisplay : MonoSingleton<AchievementDisplay>
{
    private abstract class Entry
    {
        /// <summary>
        /// Total seconds an entry stays up, including a 0.5 s fade in and a 0.5 s fade out, so full
        /// opacity lasts 2 s.
        /// </summary>
        public const float showForTime = 3f;
    }

    private class AchievementEntry : Entry
    {
        public Achievement achievement;
    }

    private class DailyRocketEntry : Entry
    {
        public string text;

        public string subText;
    }

    [SerializeField] private UIPanel panel;

    private Queue<Entry> notifications = new Queue<Entry>();

    private AchievementNotification achievementSign;

    private DailyRocket dailyRocketSign;

    /// <summary>
    /// Seconds the queue head has been shown. Null means the head has not been set up yet, which
    /// Update uses to apply its data exactly once.
    /// </summary>
    private float? currentNotificationShownFor;

    protected override void Init()
    {
        panel = GetComponent<UIPanel>();
        var dailyRocketSignPrefab = (GameObject)GameResources.LoadPrefab("DailyRocket");
        dailyRocketSign = ((GameObject)Instantiate(dailyRocketSignPrefab)).GetComponent<DailyRocket>();
        // Both signs sit at local (0, 160, -20) and stay inactive until an entry of their kind is
        // set up.
        dailyRocketSign.transform.localPosition = new Vector3(0f, 160f, -20f);
        dailyRocketSign.gameObject.SetActive(false);

        var notificationSignPrefab = (GameObject) GameResources.LoadPrefab("AchievementNotification");
        achievementSign = ((GameObject)Instantiate(notificationSignPrefab)).GetComponent<AchievementNotification>();
        achievementSign.gameObject.SetActive(false);
        achievementSign.transform.localPosition = new Vector3(0f, 160f, -20f);
    }

    public void ShowAchievement(Achievement achievement)
    {
        // The sign is parented on first use. Later calls skip the reparent and only enqueue.
        if (achievementSign.transform.parent != transform)
        {
            GameObjectTools.AddChild(transform, achievementSign.transform);
        }
        notifications.Enqueue(new AchievementEntry
        {
            achievement = achievement
        });
    }

    public void ShowDailyRocket(string text, string subText)
    {
        if (dailyRocketSign.transform.parent != transform)
        {
            GameObjectTools.AddChild(transform, dailyRocketSign.transform);
        }
        notifications.Enqueue(new DailyRocketEntry
        {
            text = text, 
            subText = subText
        });
    }

    private void Update()
    {
        // True when a GameSystem exists and its mode is anything but Career. That case picks the
        // 5-second wait below; otherwise the 3-second one applies.
        bool shouldShowCareerNotifications =
            MonoSingleton<GameSystem>.hasInstance
            && MonoSingleton<GameSystem>.instance.gameMode != GameSystem.GameMode.Career;

        bool shouldShowCareerViewsNotifications =
            MonoSingleton<LogicSystem>.hasInstance
            && (MonoSingleton<LogicSystem>.instance.isRaceClockRunning || Time.timeSinceLevelLoad > 5f);

        // Both waits need a LogicSystem. They pass at once while the race clock runs; otherwise
        // they wait the given seconds after the level loads.
        bool shouldShowNotificationsRaceView =
            MonoSingleton<LogicSystem>.hasInstance
            && (MonoSingleton<LogicSystem>.instance.isRaceClockRunning || Time.timeSinceLevelLoad > 3f);

        bool shouldShowNotifications =
            shouldShowCareerNotifications
            ? shouldShowCareerViewsNotifications
            : shouldShowNotificationsRaceView;
        
        // With no GameSystem at all, notifications show right away, whatever the LogicSystem
        // state.
        bool shouldShowInGameNotification = !MonoSingleton<GameSystem>.hasInstance;

        var hasStuffToShow = notifications.Count > 0;
        if (hasStuffToShow
            && (shouldShowInGameNotification || shouldShowNotifications))
        {
            var notification = notifications.Peek();
            // On the first eligible frame for this entry, the timer starts at 0 with the panel
            // invisible and the matching sign is loaded, so the fade-in begins on the next frame.
            if (currentNotificationShownFor == null)
            {
                currentNotificationShownFor = 0f;
                panel.enabled = true;
                panel.alpha = 0f;

                var achievementNotification = notification as AchievementEntry;
                var dailyRocketHud = notification as DailyRocketEntry;
                if (achievementNotification != null)
                {
                    achievementSign.SetAchievement(achievementNotification.achievement);
                    achievementSign.Reset();
                }
                else if (dailyRocketHud != null)
                {
                    dailyRocketSign.SetText(dailyRocketHud.text, dailyRocketHud.subText);
                    dailyRocketSign.Reset();
                }
            }
            else
            {
                // The ramp below maps elapsed time to alpha. For example, 0.25 s gives 0.5, 1.5 s
                // gives 1, and 2.75 s gives 1 - 0.25 * 2 = 0.5.
                currentNotificationShownFor += RealTime.deltaTime;
            
                if (currentNotificationShownFor <= 0)
                {
                    panel.alpha = 0f;
                }
                else if (currentNotificationShownFor < 0.5f)
                {
                    panel.alpha = currentNotificationShownFor.Value * 2f;
                }
                else if (currentNotificationShownFor < (Entry.showForTime - 0.5f))
                {
                    panel.alpha = 1f;
                }
                else if (currentNotificationShownFor < Entry.showForTime)
                {
                    panel.alpha = 1f - (float)((currentNotificationShownFor - (Entry.showForTime - 0.5f)) * 2f);
                }
                else
                {
                    panel.alpha = 0f;
                }
            }

            // Once the timer is strictly past 3 s, both signs are hidden, the timer is cleared and
            // the entry is removed, so the next entry starts on the following frame.
            if (currentNotificationShownFor > Entry.showForTime)
            {
                currentNotificationShownFor = 0f;
                if ((bool)this.dailyRocketSign && (bool)this.dailyRocketSign.gameObject)
                {
                    this.dailyRocketSign.gameObject.SetActive(value: false);
                }
                if ((bool)this.achievementSign && (bool)this.achievementSign.gameObject)
                {
                    this.achievementSign.gameObject.SetActive(value: false);
                }
                currentNotificationShownFor = null;
                notifications.Dequeue();
            }
        }
        else
        {
            // Disabling the panel leaves the timer and queue alone, so a notification blocked
            // midway resumes where it stopped once showing is allowed again.
            panel.enabled = false;
        }
    }
}
