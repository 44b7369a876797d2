/*
 * Drives one bike entry on the pits screen. It lights stat dots, shows a stop sign that blocks
 * purchase, and builds a column of cup rows from a template, one row per achievement requirement.
 * Equip and buy clicks go to the owning Pits, and equip also saves the bike number to the player's
 * profile. PitsItem, the base class, holds the Pits reference and an id.
 */
using System.Collections.Generic;
using UnityEngine;
using Drasania;

public class PitsBikeItem : PitsItem
{
	public UILabel label;
	public UIButton equipButton;
	public UIButton buyButton;
	public UILabel buyButtonLabel;
	public UISprite equipped;
	public Transform bikePosition;
	public PitsItemCup templateCup;
	public MenuBike bike;
	public List<UISprite> speedDots;
	public List<UISprite> accelerationDots;
	[SerializeField]
	UISprite stopSign;
	/// <summary>
	/// Container for the cup rows, created on the first SetAchievements call that has requirements;
	/// once it exists, later calls only re-show it.
	/// </summary>
	GameObject requirements;
	int m_bikeNumber;

	public int bikeNumber
	{
		get { return m_bikeNumber; }
		set { m_bikeNumber = value;}
	}

    public void ShowStopSign(bool show)
	{
		stopSign.gameObject.SetActive(show);
	}

	public bool isPurchaseAllowed
	{
		// Purchase permission is read from the stop sign's own active flag, so ShowStopSign(true)
		// makes this false.
		get { return !stopSign.gameObject.activeSelf; }
	}

    void LateUpdate()
	{
		if (bike != null)
		{
			// Runs after all Update calls each frame and passes the label to the bike's
			// render-order method.
			bike.SetRenderOrderTarget(label);
		}
	}
	
	public void SetupStats(int speed, int acceleration)
	{
		// Dot i is lit when i is below the value; e.g. speed 3 with five dots lights dots 0 to 2.
		// Values above the count light every dot, and zero or less lights none.
		for (int i=0; i<speedDots.Count; ++i)
		{
			speedDots[i].enabled = (i<speed);	
		}

		for (int i=0; i<accelerationDots.Count; ++i)
		{
			accelerationDots[i].enabled = (i<acceleration);	
		}
	}

	public void SetAchievements(Achievements.Achievement achievement)
	{
		var achievementSystem = AchievementSystem.instance;
		var divisions = Divisions.instance;
		// A null achievement or an empty requirement list hides both the template cup and any
		// existing container.
		if (achievement == null || achievement.requirements.Count < 1)
		{
			templateCup.gameObject.SetActive(false);
			if (requirements != null)
				requirements.SetActive(false);
		}
		else
		{
			// Rows are built only once, so their text and cup states stay as first shown even if
			// progress changes later.
			if (requirements != null)
			{
				templateCup.gameObject.SetActive(true);
				requirements.SetActive(true);
				return;
			}

			if (!achievement.unlocked)
			{
				// The &= does not short-circuit, so isFulfilled is read on every requirement; the
				// unlock runs with no display.
				bool unlock = true;

				foreach (var need in achievement.requirements)
				{
					unlock &= need.isFulfilled;
				}

				if (unlock)
				{
					achievement.Unlock(Achievements.DisplayMode.None);
				}
			}
			
			requirements = new GameObject();
			requirements.transform.parent = transform;

			for (int i = 0; i < achievement.requirements.Count; ++i)
			{
				var require = achievement.requirements[i];
				// Only UnlockedAchievementRequirement entries get a row, but skipped entries still
				// advance i, which leaves a gap in the column.
				if (require is Achievements.UnlockedAchievementRequirement)
				{
					var aRequire = (require as Achievements.UnlockedAchievementRequirement);
					Debug.Log("___________ID = " + aRequire.achievementId);

					var achieve = achievementSystem.GetAchievement(aRequire.achievementId);

					if (achieve != null)
					{
						var cup = templateCup;

						// The first row reuses the template itself, and later rows are clones that
						// keep the template's name.
						if (i != 0)
						{
							cup = GameObjectTools.Instantiate<PitsItemCup>(templateCup.gameObject);
							cup.name = templateCup.name;
						}

						cup.transform.parent = requirements.transform;

						// Converting to Vector2 drops z, so the assigned position has z of 0; row
						// i sits 35 units lower per index, e.g. i = 2 gives y minus 70.
						Vector2 position = templateCup.transform.position;

						position.y -= i * 35;
						cup.transform.position = position;

						UILabel mainLabel = cup.GetComponentInChildren<UILabel>();
						string description = achieve.description;

						// These ids replace the achievement's own description with fixed text.
						if (achieve.id == "race_against_1_country_leaderboard_players")
						{
							description = string.Format("国家比赛：[F9D042]丘陵[-]赛道上获胜计时赛");
						}
						else if (achieve.id == "career_rocket_mission_1")
						{
							description = string.Format("28秒内完成[F9D042]永恒赛道[-] (可用火箭)");
						}
						else if (achieve.id == "race_against_1_jam_players")
						{
							description = string.Format("参加多玩家[F9D042]Jam[-]模式");
						}
						else if (achieve.id == "career_mission_2")
						{
							description = string.Format("在[F9D042]精挑细选[-]赛道上获胜并做倒翻筋斗");
						}
						else if (achieve.id == "career_mission_3")
						{
							description = string.Format("在[F9D042]冒险[-]赛道上获胜并做前空翻");
						}
						else if (achieve.id == "career_mission_4")
						{
							description = string.Format("在[F9D042]黑马[-]赛道上获胜并做6个倒翻筋斗");
						}
						else if (achieve.id == "career_rocket_mission_2")
						{
							description = string.Format("38秒内完成[F9D042]无名洞窟[-]必须要用[F9D042]火箭[-]");
						}
						
						// Counted achievements that are still locked show progress as "
						// (n/target)" only while n is below the target; e.g. 250 attempts gives "
						// (250/1000)". At or above the target, the suffix is empty and Format
						// ignores the argument.
						if (!achieve.unlocked)
						{
							if (achieve.id == "social_1000_attempts")
							{
								int attempts = achievementSystem.GetVariable<int>("social_attempts", 0);
								description = string.Format(" [F9D042]随便[-] 排行上一千次尝试" + (attempts < 1000 ? " ({0}/1000)" : string.Empty), attempts);
							}
							else if (achieve.id == "jam_win_against_3_players_today")
							{
								int races = achievementSystem.GetVariable<int>("jam_race_wins_today", 0);
								description = string.Format("一天内获胜3个[F9D042]Jam[-]赛道" + (races < 3 ? " ({0}/3)" : string.Empty), races);
							}
							else if (achieve.id == "jam_race_3_days_consecutively")
							{
								int races = achievementSystem.GetVariable<int>("jam_races_consecutive_days", 0);
								description = string.Format("一天内获胜3个[F9D042]Jam[-]比赛" + (races < 3 ? " ({0}/3)" : string.Empty), races);
							}
							else if (achieve.id == "jam_win_3_rounds_consecutively")
							{
								int races = achievementSystem.GetVariable<int>("jam_races_won_consecutive_jam_rounds", 0);
								description = string.Format("连续3周获胜[F9D042]Jam[-]比赛" + (races < 3 ? " ({0}/3)" : string.Empty), races);
							}
							else if (achieve.id == "career_beat_4_tracks")
							{
								int beaten, won;
								// Track-count ids display the beaten total, while ids about first
								// place display won.
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯中完成4个赛道" + (beaten < 4 ? " ({0}/4)" : string.Empty), beaten);
							}
							else if (achieve.id == "career_beat_9_tracks")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯中完成9个赛道" + (beaten < 9 ? " ({0}/9)" : string.Empty), beaten);
							}
							else if (achieve.id == "career_beat_4_aces")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯模式中4个赛道上占第一名" + (won < 4 ? " ({0}/4)" : string.Empty), won);
							}
							else if (achieve.id == "career_beat_18_tracks")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯模式中完成18个赛道" + (beaten < 18 ? " ({0}/18)" : string.Empty), beaten);
							}
							else if (achieve.id == "career_beat_21_aces")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯模式中21个赛道上占第一名" + (won < 21 ? " ({0}/21)" : string.Empty), won);
							}
							else if (achieve.id == "career_beat_36_tracks")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯模式中完成36个赛道" + (beaten < 36 ? " ({0}/36)" : string.Empty), beaten);
							}
							else if (achieve.id == "career_beat_32_aces")
							{
								int beaten, won;
								divisions.CountCompletedTracks(out beaten, out won);
								description = string.Format("生涯模式中32个赛道上占第一名" + (won < 32 ? " ({0}/32)" : string.Empty), won);
							}
						}
						mainLabel.text = description;
						cup.cupEnabled.gameObject.SetActive(achieve.unlocked);
						cup.cupDisabled.gameObject.SetActive(!achieve.unlocked);
					}
					else
					{
						// A missing achievement gets no row, only a warning.
						Debug.LogWarning("Failed to load achievement: " + aRequire.achievementId);
					}
				}
			}
		}
	}

	public void OnClickEquip()
	{
		var me = PublicProfile.GetMe();
		// The profile is updated and saved before Pits is told about the equip.
		me.bikeClass = m_bikeNumber;
		me.UpdateModificationDateAndSave();

		pits.OnClickEquip(m_bikeNumber);
	}

	public void OnClickBuy()
	{
		pits.OnClickBuy(bikeNumber);
	}
}

/// <summary>
/// Shared base for pits entries: the owning Pits screen and an id.
/// </summary>
public class PitsItem : MonoBehaviour
{
	public Pits pits;
	public string id;
	
}
