/*
 * Holds one achievement's definition and unlock state and drives its unlocking. The constructor
 * adds the achievement to each requirement's requiresThis list. RequirementFulfilled unlocks only
 * when every listed requirement is fulfilled. Unlock runs once: it marks the AchievementSystem's
 * unlocks dirty, refreshes its points and offers the achievement to the external service hook. It
 * shows the in-game notification only when that hook did not take it, and finally checks the
 * requirement of any achievement that depends on this one.
 */
using System.Collections.Generic;
using Achievements;
using UnityEngine;

namespace Achievements
{
    public class Achievement
    {
        public delegate bool ShownByExternalServiceDelegate(Achievement achievement, DisplayMode displayMode);

        private Requirement m_unlockRequirement;

        public string id { get; private set; }
        public bool unlocked { get; set; }
        public string icon { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public string googlePlayId { get; set; }
        private string gameCenterId { get; set; }
        private string steamId { get; set; }
        public int value { get; set; }
        /// <summary>
        /// Static hook shared by all achievements. It returns true when the external service
        /// displayed the achievement, which suppresses the in-game notification.
        /// </summary>
        public static ShownByExternalServiceDelegate ShownByExternalService;

        public List<Requirement> requirements { get; private set; }

        /// <summary>
        /// Set by AchievementSystem.LoadAchievements to a requirement naming this achievement.
        /// Unlock checks it, so unlocks can chain.
        /// </summary>
        public Requirement unlockRequirement
        {
            get { return m_unlockRequirement; }
            set { m_unlockRequirement = value; }
        }

        public List<string> rewards { get; private set; }
        public bool display { get; set; }

        public Achievement(string id, string icon, string title, string description, string googlePlayId, string gameCenterId, string steamId, bool unlocked, int value, List< Requirement> requirements, List<string> rewards, bool display)
        {
            this.id = id;
            this.icon = icon;
            this.title = title;
            this.unlocked = unlocked;
            this.description = description;
            
            // Empty ids are normalized to null.
            this.googlePlayId = string.IsNullOrEmpty(googlePlayId) ? null : googlePlayId;
            this.gameCenterId = string.IsNullOrEmpty(gameCenterId) ? null : gameCenterId;
            this.steamId = string.IsNullOrEmpty(steamId) ? null : steamId;

            this.value = value;
            this.requirements = requirements;
            this.rewards = rewards;
            this.display = display;

            if (this.requirements != null)
            {
                for (int i = 0; i < requirements.Count; i++)
                {
                    requirements[i].requiresThis.Add(this);
                }
            }
        }

        /// <summary>
        /// Only the Google Play id is used, so this is null when none was given.
        /// </summary>
        public string externalAchievementId
        {
            get
            {
                return googlePlayId;
            }
        }

        public void Unlock(DisplayMode displayMode)
        {
            // An already-unlocked achievement returns at once, so repeated unlocks neither recount
            // points nor re-notify.
            if (unlocked)
            {
                return;
            }
            
            Debug.Log(" __________________ Unlock ");
            unlocked = true;
            MonoSingleton<AchievementSystem>.instance.areUnlocksDirty = true;
            MonoSingleton<AchievementSystem>.instance.UpdateAchievementPoints();

            var sentToExternalService = false;
            if (ShownByExternalService != null)
            {
                Debug.Log(" __________________ Unlock 1111");
                sentToExternalService = ShownByExternalService(this, displayMode);
            }
            
            Debug.Log(" __________________ Unlock 222");
            // The in-game notification needs Notification mode, display enabled and no external
            // display. Merge uses None to unlock silently.
            if (displayMode == DisplayMode.Notification && display && !sentToExternalService)
            {
                Debug.Log(" __________________ Unlock 3333");
                GameAchievements.ShowAchievement(this);
            }
            
            Debug.Log(" __________________ Unlock 4444");

            if (unlockRequirement != null)
            {
                unlockRequirement.Check(displayMode);
            }
        }

        /// <summary>
        /// Re-offers only unlocked achievements; the hook's result is ignored here.
        /// </summary>
        public void ResendToExternalServiceIfNeeded(DisplayMode display)
        {
            if (ShownByExternalService != null && unlocked)
            {
                ShownByExternalService(this, display);
            }
        }

        /// <summary>
        /// Starts from the given requirement's state and ANDs every other listed one. With three
        /// requirements and one unfulfilled, the achievement stays locked.
        /// </summary>
        public void RequirementFulfilled(Requirement requirement, DisplayMode displayMode)
        {
            var isFulfilled = requirement.isFulfilled;
            
            Debug.Log(" __________________ RequirementFulfilled ");
            
            for (int i = 0; i < requirements.Count; i++)
            {
                var req = requirements[i];
                
                Debug.Log("____________REQ ISFulfilled" + req.isFulfilled);
                
                if (req != requirement)
                {
                    Debug.Log("____req != requirement ");
                    
                    isFulfilled &= req.isFulfilled;
                }
            }

            if (isFulfilled)
            {
                Debug.Log("______ FULLFILLED_UNLOCK");
                
                Unlock(displayMode);
            }
        }

        public override string ToString()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["id"] = id;
            dict["unlocked"] = unlocked;
            dict["icon"] = icon;
            dict["title"] = title;
            dict["description"] = description;
            dict["googlePlayId"] = googlePlayId;
            dict["gameCenterId"] = gameCenterId;
            dict["steamId"] = steamId;
            dict["value"] = value;
            dict["requirements"] = requirements;
            dict["unlockRequirement"] = unlockRequirement;
            dict["rewards"] = rewards;
            dict["display"] = display;
            dict["externalAchievementId"] = externalAchievementId;
            
            return JSON.Serialize(dict);
        }
    }
}
