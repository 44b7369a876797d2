/*
 * Shows one bike's number and its unmet unlock requirements. bikeNumber stores and displays the
 * given index plus one. LateUpdate ties the bike's render order to the number label.
 * ShowAchievements lists the descriptions of locked prerequisite achievements.
 */
using UnityEngine;

public class BikeRequirements : MonoBehaviour
{
    public UILabel lblBikeNumber;
    public Transform bikePosition;
    public UILabel lblRequirements;

    [HideInInspector]
    public MenuBike bike;

    private int m_bikeNumber;
    public int bikeNumber
    {
        set
        {
            // Setting 0 stores and shows 1 ("  #1"), so the getter returns the shifted value, not
            // the one that was set.
            m_bikeNumber = value + 1; // our list starts at 1
            lblBikeNumber.text = "  #" + m_bikeNumber;
        }
        get
        {
            return m_bikeNumber;
        }
    }

    void LateUpdate()
    {
        if (bike != null)
        {
            bike.SetRenderOrderTarget(lblBikeNumber);
        }
    }

    /// <summary>
    /// Only UnlockedAchievementRequirement entries count, and achievements already unlocked add
    /// nothing. An empty label therefore means no outstanding prerequisites of that kind.
    /// </summary>
    public void ShowAchievements(Achievements.Achievement achievement) {
        string requirementsString = string.Empty;
        for (int j = 0; j < achievement.requirements.Count; ++j)
        {
            Achievements.Requirement req = achievement.requirements[j];
            if (req is Achievements.UnlockedAchievementRequirement)
            {
                Achievements.UnlockedAchievementRequirement achReq = req as Achievements.UnlockedAchievementRequirement;
                Debug.Log("achReq" + achReq);
                Achievements.Achievement a = MonoSingleton<AchievementSystem>.instance.GetAchievement(achReq.achievementId);
                if (!a.unlocked)
                {
                    // A newline goes only between entries, never before the first one.
                    if (requirementsString != string.Empty)
                    {
                        requirementsString += "\n";
                    }
                    requirementsString += a.description;
                    Debug.Log("achString = " + a.value);
                }
            }
        }
        lblRequirements.text = requirementsString;
    }
}
