/*
 * Feeds race and career events into the achievement system as named variables. Each public entry
 * point first checks IsAllowedToCheck, then reads counters with GetVariable defaults, writes new
 * values with SetVariable and usually ends with SaveIfDirty. A race begins with NewLevel, which
 * resets the per-race variables, sets context flags and counts an attempt. Stunt and finish-line
 * results are written during and after the race, and Restarted resets them and may count another
 * attempt. The Jam branch of CrossedFinishLine keeps streaks keyed on the day of year and on the
 * jam round number.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Achievements;
using Drasania.Net;

public static class GameAchievements {

    /// <summary>
    /// True when no GameSystem instance exists yet or when the mode is not Gumbler; every other
    /// method here returns early when this is false.
    /// </summary>
    public static bool IsAllowedToCheck() {
        return !MonoSingleton<GameSystem>.hasInstance || 
            MonoSingleton<GameSystem>.instance.gameMode != GameSystem.GameMode.Gumbler;
    }

    public static void NewLevel() {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
        bool isWatchingReplay = gameSystem.isWatchingReplay;

        // Per-race counters are reset before the context variables are set and before AddAttempt
        // counts this race.
        BeginNewRace();
        
        achievementSystem.SetVariable( "track_name", 
            MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name );
        achievementSystem.SetVariable( "game_mode", 
            MonoSingleton<GameSystem>.instance.gameMode.ToString().ToUpper() );

        achievementSystem.SetVariable( "playing_country", 
            !isWatchingReplay && gameSystem.settings.isPlayingNationOrRegion );
        // Any() is checked first so First() never runs on an empty list; the flag follows only the
        // first opponent's friend status.
        achievementSystem.SetVariable( "playing_social", 
            !isWatchingReplay && gameSystem.opponents.Any() && gameSystem.opponents.First().profile.isFriend );
        // "playing_jam" is true if we're taking part in a Jam, regardless of whether we're spectators. This because "spectate_jam" was created later, and the check "false if jam spectate" is not added everywhere playing_jam is used...
        achievementSystem.SetVariable( "playing_jam", 
            !isWatchingReplay && gameSystem.gameMode == GameSystem.GameMode.Jam );

		AddAttempt();
    }

    /// <summary>
    /// Clears stunt counters and the result; finish_time goes to float.MaxValue so any real
    /// finishing time is smaller.
    /// </summary>
    private static void BeginNewRace() {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        achievementSystem.SetVariable( "won", false );
        achievementSystem.SetVariable( "backflips", 0 );
        achievementSystem.SetVariable( "backflips_consecutive", 0 );
        achievementSystem.SetVariable( "frontflips", 0 );
        achievementSystem.SetVariable( "frontflips_consecutive", 0 );
        achievementSystem.SetVariable( "stoppie_duration", 0.0f );
        achievementSystem.SetVariable( "wheelie_duration", 0.0f );
        achievementSystem.SetVariable( "rocketsUsed", 0 );
        achievementSystem.SetVariable( "finish_time", float.MaxValue );
    }

    public static void CareerTrackFinished( bool won ) {
		// This log line runs even when checks are not allowed, since it comes before the guard.
		UnityEngine.Debug.Log("____CarreTrackFinished____  Start");
        if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        int numCompletedTracks = 0;
        int numCompletedAces = 0;
        // Totals come from the division data, not from the won argument, so they reflect all
        // completed tracks.
        Divisions.instance.CountCompletedTracks( out numCompletedTracks, out numCompletedAces );
		
        achievementSystem.SetVariable( "career_tracks_completed", numCompletedTracks );
        achievementSystem.SetVariable( "career_aces_completed", numCompletedAces );
        
        achievementSystem.SaveIfDirty();
    }

    public static void UnlockedBonusTrack( TrackDescriptor trackDesc ) {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        // One flag per track file name; a track whose filename is t5 sets unlocked_track_t5.
        achievementSystem.SetVariable( string.Format( "unlocked_track_{0}", trackDesc.filename ), true );
        achievementSystem.SaveIfDirty();
    }

    public static void CrossedFinishLine( bool won, float playerTime ) {
		if( IsAllowedToCheck() == false )
			return;

        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;

        // Result values are written in every mode; the leaderboard and Jam counters below depend
        // on mode and win.
        achievementSystem.SetVariable( "rocketsUsed", MonoSingleton<LogicSystem>.instance.rocketsUsed );
        achievementSystem.SetVariable( "finish_time", playerTime );
        achievementSystem.SetVariable( "won", won ); 


		// Wins in Jam and in ReplayAttack both add one to win_leaderboard.
		if( ( gameSystem.gameMode == GameSystem.GameMode.Jam ||
				gameSystem.gameMode == GameSystem.GameMode.ReplayAttack ) && won ) {
			
			int winLeaderboard = achievementSystem.GetVariable<int>( "win_leaderboard", 0 );
			achievementSystem.SetVariable( "win_leaderboard", winLeaderboard + 1 );

		}
		
		if( gameSystem.gameMode == GameSystem.GameMode.Jam ) {
			// Day of year, 1 to 366, taken from server time when available and converted to local
			// time; the streak checks below compare stored days with it.
			int now = TimeUtil.serverTimeIfAvailable.ToLocalTime().DayOfYear;

			// Races Won Today
			if( won ) {
				int lastJamWinDay = achievementSystem.GetVariable<int>( "last_jam_win_day", 0 );
				int jamRaceWinsToday = achievementSystem.GetVariable<int>( "jam_race_wins_today", 0 );
				// The count resets only when the stored day is neither today nor one day ahead,
				// and is not stored day 1 seen from day 365 or 366. E.g. stored 40, now 41: count
				// goes to 0, the day becomes 41 and 1 is written. Stored 42, now 41: day and count
				// are kept and the count still grows.
				if( lastJamWinDay != now ) {
					if( lastJamWinDay != now + 1 ) {
						if( now < 365 || lastJamWinDay != 1 ) {
							jamRaceWinsToday = 0;
                            achievementSystem.SetVariable( "last_jam_win_day", now );
						}
					}
				}
				achievementSystem.SetVariable( "jam_race_wins_today", jamRaceWinsToday + 1 );
			}

			// Races Completed in days in a row
			int lastJamRaceDay = achievementSystem.GetVariable<int>( "last_jam_race_day", 0 );
			int jamRacesConsecutiveDays = achievementSystem.GetVariable<int>( "jam_races_consecutive_days", 0 );
			// A stored day one behind (or 365/366 before day 1) extends the streak; a stored day
			// one ahead (or day 1 seen from 365/366) writes nothing; any other gap restarts at 1.
			// E.g. stored 41, now 42 adds one; stored 30, now 42 gives 1.
			if( lastJamRaceDay != now ) {
				bool skippedSomeDay = false;
				if( lastJamRaceDay == now - 1 || (lastJamRaceDay >= 365 && now == 1) ) {
					++jamRacesConsecutiveDays;
				} else if( lastJamRaceDay == now + 1 || (now >= 365 && lastJamRaceDay == 1) ) {
					skippedSomeDay = true;
				} else {
					jamRacesConsecutiveDays = 1;
				}
				if( !skippedSomeDay ) {
                    achievementSystem.SetVariable( "last_jam_race_day", now );
                    achievementSystem.SetVariable( "jam_races_consecutive_days", jamRacesConsecutiveDays );
				}
			}
			
			// Win X Races During Y Jam Rounds in a Row
			if( won ) {
				int currentJamRoundNumber = (int)MonoSingleton<TurboNet>.instance.jamManager.jamRound.roundNumber;
				// With the int.MinValue default, a first win takes the reset branch for any round
				// number other than int.MinValue + 1.
				int lastJamRoundNumber = achievementSystem.GetVariable<int>( "last_jam_round_number", int.MinValue );
				int jamRacesWonConsecutiveJamRounds = achievementSystem.GetVariable<int>( "jam_races_won_consecutive_jam_rounds", 0 );
				// More wins in the same round change nothing, a win in the next round adds one,
				// and a win after a gap restarts at 1; e.g. stored round 7 with streak 2 becomes 3
				// in round 8 but 1 in round 10.
				if( currentJamRoundNumber != lastJamRoundNumber ) {
					if( currentJamRoundNumber == lastJamRoundNumber + 1 ) {
						++jamRacesWonConsecutiveJamRounds;
					} else {
						jamRacesWonConsecutiveJamRounds = 1;
					}
					achievementSystem.SetVariable("jam_races_won_consecutive_jam_rounds", jamRacesWonConsecutiveJamRounds);
					achievementSystem.SetVariable("last_jam_round_number", currentJamRoundNumber);
				}
			}

			// Win X Jam Races
			if( won ) {
				int jamWonRace = achievementSystem.GetVariable<int>( "jam_won_race", 0 );
				achievementSystem.SetVariable("jam_won_race", ++jamWonRace);
			}
		}

        achievementSystem.SaveIfDirty();
    }

	public static void UpdateTrackAchievements()
	{
		if( IsAllowedToCheck() == false )
			return;
		AchievementSystem achSys = MonoSingleton<AchievementSystem>.instance;
		// The required ace count is the division's track total but never below 48; 40 tracks still
		// requires 48.
		int totalTrackNumber = UnityEngine.Mathf.Max(Divisions.instance.totalNumberOfTracks, 48);

		Achievement allTracksAced = achSys.GetAchievement("all_tracks_aced");
		if (allTracksAced != null)
		{
			List<Requirement> requirements = allTracksAced.requirements;
			for (int i = 0; i < requirements.Count; ++i) 
			{
				// Only an int requirement on career_aces_completed gets the new target; any other
				// requirement of this achievement just logs a warning, and nothing is saved here.
				VariableRequirement<int> varReq = requirements[i] as VariableRequirement<int>;
				if (varReq != null && varReq.type == "int" && varReq.variable == "career_aces_completed") 
				{
					varReq.UpdateRequiredValue(totalTrackNumber);
				}
				else{
					UnityEngine.Debug.LogWarning("requirement of wrong type...");
				}
			}
		}
	}

    public static void Restarted( float distanceFromStart ) {
		if( IsAllowedToCheck() == false )
			return;

        BeginNewRace();
        // BeginNewRace runs on every restart, but an attempt is counted only past 60.0 from the
        // start.
        if( distanceFromStart > 60.0f )
            AddAttempt();
        
        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        achievementSystem.SaveIfDirty();
    }

    private static void AddAttempt() {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;

        // 'Social attempts' is used in several places in achievements.xml to separate online events from offline.
        if( gameSystem.settings.isPlayingOnLeaderboard || gameSystem.gameMode == GameSystem.GameMode.Jam ) {
            int attempts = achievementSystem.GetVariable<int>( "social_attempts", 0 );
            achievementSystem.SetVariable( "social_attempts", attempts + 1 );
        }

        // Jam races count toward both social_attempts and jam_attempts.
        if( gameSystem.gameMode == GameSystem.GameMode.Jam ) {
            int attempts = achievementSystem.GetVariable<int>( "jam_attempts", 0 );
            achievementSystem.SetVariable( "jam_attempts", attempts + 1 );
        }
        achievementSystem.SaveIfDirty();
    }

    public static void CustomizeChangedBikeColor() {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        achievementSystem.SetVariable( "customize_bike_1_completed", true );
        achievementSystem.SaveIfDirty();
    }

	public static void LoginTurboNet()
	{
		if( IsAllowedToCheck() == false )
			return;

		AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
		achievementSystem.SetVariable("login_turbonet_completed", true);
		achievementSystem.SaveIfDirty();
	}

    public static void DidStunts( int backflips, int backflipsconsecutive, int frontflips, int frontflipsconsecutive, float stoppie, float wheelie ) {
		if( IsAllowedToCheck() == false )
			return;

        // Overwrites the stunt variables with the caller's totals rather than adding, and makes no
        // save here.
        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        achievementSystem.SetVariable( "backflips", backflips );
        achievementSystem.SetVariable( "backflips_consecutive", backflipsconsecutive );
        achievementSystem.SetVariable( "frontflips", frontflips );
        achievementSystem.SetVariable( "frontflips_consecutive", frontflipsconsecutive );
        achievementSystem.SetVariable( "stoppie_duration", stoppie );
        achievementSystem.SetVariable( "wheelie_duration", wheelie );
    }

    public static void CheckReachDivision( JamDivision jamDivision ) {
		if( IsAllowedToCheck() == false )
			return;

        AchievementSystem achievementSystem = MonoSingleton<AchievementSystem>.instance;
        // With 11 as the default, only a lower division number replaces the stored one, so the
        // variable keeps the lowest division seen; stored 7 followed by division 9 leaves 7.
        int jamReachDivision = achievementSystem.GetVariable<int>( "jam_reach_division", 11 );
        if ( jamDivision.division < jamReachDivision ) {
            achievementSystem.SetVariable( "jam_reach_division", jamDivision.division );
            achievementSystem.SaveIfDirty();
        }
    } 

	public static void ShowAchievement( Achievement achievement )
	{
		if( IsAllowedToCheck() == false )
			return;

		// Display is skipped in Gumbler mode, like every other entry point here.
		MonoSingleton<AchievementDisplay>.instance.ShowAchievement( achievement);
	}


	public static int CheckShowBikeUnlocked() {
		if( IsAllowedToCheck() == false )
			return -1;

		AchievementSystem achievementSys = MonoSingleton<AchievementSystem>.instance;
		int shownBike = -1;
		// Checks bike1 to bike6. Each unlocked bike not yet shown is marked shown and made
		// persisting with the Max merge operator. If several qualify in one call, all are marked
		// but only the highest index is returned.
		for (int i = 1; i < 7; i++) {
			Achievement achievement = achievementSys.GetAchievement("bike" + i);
			if (achievement != null && achievement.unlocked) {
				string saveValueName = "did_show_bike" + i;
				bool hasShown = achievementSys.GetVariable<bool>(saveValueName, false);
				if (!hasShown) {
					achievementSys.SetVariable<bool>(saveValueName, true);
					achievementSys.MarkVariableAsPersisting(saveValueName, Achievements.MergeOperator.Max);
					shownBike = i;
				}
			}
		}
		// Saves only when some bike was newly marked; a return of -1 means none was.
		if (shownBike >= 0) {
			achievementSys.SaveIfDirty();
		}
		return shownBike;
	}
}
