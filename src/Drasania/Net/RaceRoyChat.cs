/*
 * Models a timed jam round made of several levels, with per-level best scores, a phase and
 * countdown label taken from server time, and a device notification for the next round. Each level
 * finds its track file on disk from its board id and merges its stored score with a locally
 * recorded one. The round adds up level scores, rebuilds its countdown text only when the
 * whole-minute count changes, and compares itself field by field, including level contents. A
 * static helper schedules the notification only when the next round number is higher than the last
 * one saved in prefs.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;

namespace Drasania.Net
{
	public class JamRound : CachedItem<JamRound>
	{
		public class Level : IEquatable<Level>
		{
			public string id;
			public string name;
			public string designer;
			public BoardId boardId;
			public string gameMode;
			public int laps;
			public JamRound jamRound;
			public long attempts;
			public long userAttempts;

			internal long score;
			internal long? secondaryScore;

			public int index;

			public string trackPath
			{
				get
				{
					// Invalid characters are stripped from the board id before it becomes a file
					// name under the track directory.
					string boardId = Paths.RemoveInvalidCharacters(this.boardId.id);
					return Path.Combine(JamManager.TrackDirectory, boardId);
				}
			}

			public bool hasTrackFile
			{
				get
				{
					return File.Exists(this.trackPath);
				}
			}

			public TrackDescriptor CreateTrackDescriptor()
			{
				TrackDescriptor descriptor = new TrackDescriptor(this, this.trackPath, this.laps, this.name, this.boardId, "mountain");
				descriptor.allowRockets = false;
				return descriptor;
			}

			public long GetScore()
			{
				LocalScores.Score localScore = TurboNet.instance.GetLocalScores().FindScore(this.boardId.id);
				// Lower scores count as better: the local score wins when one exists and the
				// stored score is unset or higher. With stored 5000 and local 4800 the result is
				// 4800; with stored 0 and local 4800 it is also 4800.
				return localScore != null && (this.score <= 0 || localScore.score < this.score) ? localScore.score : this.score;
			}

			public string GetScoreText()
			{
				return RaceTimeUtil.FormatScore(this.GetScore(), "N/A");
			}

			public bool Equals(Level other)
			{
				// Dereferences both board ids, so neither may be null; the owning round reference
				// is not compared.
				return
					this.id == other.id &&
					this.name == other.name &&
					this.designer == other.designer &&
					this.boardId.id == other.boardId.id &&
					this.gameMode == other.gameMode &&
					this.laps == other.laps &&
					this.attempts == other.attempts &&
					this.userAttempts == other.userAttempts &&
					this.score == other.score &&
					this.secondaryScore == other.secondaryScore &&
					this.index == other.index;
			}
		}

		public string id;
		public string name;
		public long roundNumber;
		public string previousRoundId;
		public DateTime openTime;
		public DateTime closeTime;
		public Level[] levels;
		public BoardId boardId;
		public long attempts;
		public long userAttempts;
		public long players;
		public long premiumRoundsLeft;
		public long starStreak;
		public string eventId;

		public bool hasPremium
		{
			get
			{
				return this.premiumRoundsLeft > 0;
			}
		}

		public bool isClosed
		{
			get
			{
				return TimeUtil.serverTimeIfAvailable >= this.closeTime;
			}
		}

		public Level GetLevelByBoardId(string boardId)
		{
			// Returns null when no level has that board id.
			return this.levels.FirstOrDefault(level => level.boardId.id == boardId);
		}

		public long GetCombinedScore()
		{
			long total = 0;
			// The total stays 0 unless every level has a positive score; scores 100, 0, 200 give
			// 0.
			for (int i = 0; i < this.levels.Length; ++i)
			{
				long score = this.levels[i].GetScore();
				if (score <= 0)
					return 0;
				total += score;
			}
			return total;
		}

		public enum Phase
		{
			WAITING_TO_OPEN,
			OPEN,
			CLOSED,
		};

		public Phase GetPhaseFromCurrentTime()
		{
			DateTime now = TimeUtil.serverTimeIfAvailable;
			if (now < this.openTime)
				return Phase.WAITING_TO_OPEN;
			else if (now < this.closeTime)
				return Phase.OPEN;
			else
				return Phase.CLOSED;
		}
			
		/// <summary>
		/// The -1 start value matches no real count, so the first call always builds the text.
		/// </summary>
		private int minutesLeftInRound = -1;
		private string jamTimeText = string.Empty;
		public string GetJamTimeText(bool isCurrentRound)
		{
			if (!isCurrentRound)
				return "This round has ended";

			string nextRoundLabel = string.Empty;
			DateTime goalTime;
			DateTime now = TimeUtil.serverTimeIfAvailable;
			if (now < this.openTime)
			{
				nextRoundLabel = "Next round will begin in";
				goalTime = this.openTime;
			}
			else if (now < this.closeTime)
			{
				nextRoundLabel = "This round will end in";
				goalTime = this.closeTime;
			}
			else
			{
				return "Waiting for next round to start...";
			}
				
			// Rounds up, so 90.2 minutes left shows as 91, which splits into 1 hour 31 minutes;
			// 1500 minutes gives 1 day 1 hour, and the minutes are dropped whenever days are
			// shown.
			int minutesLeft = Mathf.CeilToInt((float)(goalTime - now).TotalMinutes);
			if (minutesLeft != minutesLeftInRound)
			{
				this.minutesLeftInRound = minutesLeft;
				int daysLeft = minutesLeft / (60 * 24);
				minutesLeft -= daysLeft * (60 * 24);
				int hoursLeft = minutesLeft / 60;
				minutesLeft -= hoursLeft * 60;

				if (daysLeft > 0)
				{
					if (hoursLeft > 0)
						this.jamTimeText = string.Format("{0}: {1} days {2} hours", nextRoundLabel, daysLeft, hoursLeft);
					else
						this.jamTimeText = string.Format("{0}: {1} days", nextRoundLabel, daysLeft);
				}
				else if (hoursLeft > 0)
				{
					if (minutesLeft > 0)
						this.jamTimeText = string.Format("{0}: {1} hours {2} minutes", nextRoundLabel, hoursLeft, minutesLeft);
					else
						this.jamTimeText = string.Format("{0}: {1} hours", nextRoundLabel, hoursLeft);
				}
				else
				{
					this.jamTimeText = string.Format("{0}: {1} minutes", nextRoundLabel, minutesLeft);
				}
			}

			return this.jamTimeText;
		}

		public override bool Equals(JamRound other)
		{
			bool equals = this.id == other.id &&
			this.name == other.name &&
			this.roundNumber == other.roundNumber &&
			this.previousRoundId == other.previousRoundId &&
			this.openTime == other.openTime &&
			this.boardId.id == other.boardId.id &&
			this.attempts == other.attempts &&
			this.userAttempts == other.userAttempts &&
			this.players == other.players &&
			this.premiumRoundsLeft == other.premiumRoundsLeft &&
			this.starStreak == other.starStreak;
			// Levels are compared by content, using each Level's Equals.
			equals &= this.levels.IsContentEqual(other.levels);
			return equals;
		}
	};


	public static class JamRoundNotification
	{
		public static void CheckSendNotification(JamRound currentRound)
		{
			// The notification is for the next round, which starts when this one closes, hence the
			// +1.
			int week = (int)(currentRound.roundNumber + 1);
			if (week > GamePrefs.lastNotifiedJamRound)
			{
				//Schedule notification to be sent when a new round actually starts
				DateTime time = currentRound.closeTime.ToLocalTime();
				// Moves times outside 8:00–21:59 to 8 o'clock: hour 23 adds 9 hours to land at 8
				// the next day, and hour 3 adds 5; minutes are kept.
				if (time.Hour >= 22)
					time = time.AddHours(32 - time.Hour);
				else if (time.Hour <= 7)
					time = time.AddHours(8 - time.Hour);

				LocalNotification.Schedule(time, "Jam week " + week + " has started", string.Empty);
				// Saved right away so later checks for the same round do not schedule it again.
				GamePrefs.lastNotifiedJamRound = week;
				GamePrefs.Save();
			}
		}
	}
}
