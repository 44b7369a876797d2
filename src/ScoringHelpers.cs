/*
 * Two notification views built on Notification, whose title and description labels they fill.
 * AchievementNotification shows an achievement's title, description and value, and DailyRocket
 * shows free text. Each one's Reset restarts its animations from the start.
 */
using UnityEngine;
using Drasania.Net;

public class AchievementNotification : Notification
{
  [SerializeField]
  UILabel value;

  Animation achievementAnimation;
  float waitDuration;

  public AchievementNotification()
  {
  }

  void Awake()
  {
    // Cached here, so Reset must not run before Awake.
    this.achievementAnimation = this.GetComponent<Animation>();
  }

  public override void Reset()
  {
    base.Reset();
    this.RestartAnimation(this.achievementAnimation);
  }

  void RestartAnimation(Animation animation)
  {
    animation.Stop();
    animation.Play();
  }

  public void SetAchievement(Achievements.Achievement achievement)
  {
    this.title.text = achievement.title;
    this.title.MarkAsChanged();

    this.description.text = achievement.description;
    this.description.MarkAsChanged();

    this.value.text = achievement.value.ToString();
    this.value.MarkAsChanged();
  }
}

public class DailyRocket : Notification
{
  Animation[] animations;

  public DailyRocket()
  {
  }

  void Start()
  {
    // Includes inactive children; the null check in Reset covers a Reset that runs before Start.
    this.animations = this.GetComponentsInChildren<Animation>(true);
  }

  public void SetText(string text, string subText)
  {
    this.title.text = text;
    this.description.text = subText;
  }

  public override void Reset()
  {
    base.Reset();
    for (int i = 0; this.animations != null && i < this.animations.Length; i++)
    {
      this.animations[i].Stop();
      this.animations[i].Play();
    }
  }
}
