using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Local scores. Local scores are the saved states of score requests that were unable to be sent at some prior point in time. <para />
	/// Generally speaking, local scores only exist because the device did not have internet when a user tried to post a score. <para />
	/// In addition to containing the user's score, local scores also contain a serialized version of the game state when the user finished, so when
	/// a device has internet capability again, this data can be uploaded.
	/// </summary>
	public class LocalScores : IEnumerable, IEnumerable<LocalScores.Score>
	{
		/// <summary>
		/// Ordering is by primary score, then secondary score, with a missing secondary score
		/// counted as 0. AddScore keeps the lower value as the better one.
		/// </summary>
		public class Score : IComparable<Highscore>, IComparable<LocalScores.Score>
		{
			public string id { get; private set; }
			public IList<string> boardIds { get; private set; }
			public IList<string> boardNames { get; private set; }
			public long score { get; private set; }
			public long? secondaryScore { get; private set; }
			public IList<string> passedUserIds { get; internal set; }
			public IList<string> playedUserIds { get; private set; }
			public Dictionary<string, string> properties;
			public string blobFilePath { get; private set; }
			public string uuid { get; private set; }
			public bool uploaded { get; set; }

			private Score ()
			{

			}

			private Score (string id)
			{
				this.id = id;
			}

			/// <summary>
			/// Each new score gets a fresh uuid. Two scores with identical values are still told
			/// apart when saved.
			/// </summary>
			public Score (string id, IList<string> boardIds, IList<string> boardNames, long score, long? secondaryScore, IList<string> playedUserIds, string blobFilePath, Dictionary<string, string> properties) : this(id)
			{
				this.boardIds = boardIds;
				this.boardNames = boardNames;
				this.score = score;
				this.secondaryScore = secondaryScore;
				this.playedUserIds = playedUserIds;
				this.blobFilePath = blobFilePath;
				this.properties = properties;
				uuid = UUID.Generate (null);
			}

			/// <summary>
			/// Constructs a score from an existing highscore.
			/// This would be the case of a user sending a highscore to be posted, but the device didn't
			/// have internet, so the score needs to be cached somewhere.
			/// </summary>
			/// <param name="score">Highscore.</param>
			public Score (string id, IList<string> boardIds, IList<string> boardNames, Highscore score) : this(id)
			{
				this.boardIds = boardIds;
				this.boardNames = boardNames;
				this.score = score.score;
				this.secondaryScore = score.secondaryScore;
				this.playedUserIds = null;
				uuid = UUID.Generate (null);
			}

			public Dictionary<string, object> ToDict ()
			{
				var dict = new Dictionary<string, object>();
				dict["scoreId"        ] = this.id;
				dict["boardIds"       ] = this.boardIds;
				dict["boardNames"     ] = this.boardNames;
				dict["score"          ] = this.score;
				// Optional keys are left out rather than written as null. FromDict reads them back
				// with GetValue and a null default.
				if (this.secondaryScore.HasValue) dict["secondaryScore"] = this.secondaryScore;
				if (this.playedUserIds    != null) dict["playedUserIds"] = this.playedUserIds;
				if (this.blobFilePath     != null) dict["blobFilePath" ] = this.blobFilePath;
				dict["UUID"           ] = this.uuid.ToString ();
				dict["uploaded"       ] = this.uploaded;
				dict["properties"     ] = this.properties;
				return dict;
			}
				
			/// <summary>
			/// The private constructor lets this fill every field, including uuid and uploaded, as
			/// they were saved.
			/// </summary>
			public static Score FromDict (Dictionary<string, object> dict)
			{
				var score = new Score ();
				score.id                = dict.GetRequiredValue<string>             ("scoreId"        );
				score.boardIds          = new List<string>(dict.GetRequiredValue<IList<object>> ("boardIds").Cast<string>      ());
				score.boardNames        = new List<string>(dict.GetRequiredValue<IList<object>> ("boardNames").Cast<string>    ());
				score.score             = dict.GetRequiredValue<    long>           ("score"          );
				score.secondaryScore    = dict.GetValue        <    long> ("secondaryScore", null);
				var playedUserIds       =        dict.GetValue        <IList<object>>("playedUserIds", null);
				score.playedUserIds     = playedUserIds == null ? null : new List<string>(playedUserIds.Cast<string>());
				score.blobFilePath      = dict.GetValue        <string>              ("blobFilePath", null);
				score.uuid              = dict.GetRequiredValue<string>              ("UUID"           );
				score.uploaded          = dict.GetRequiredValue<bool>              ("uploaded"           );
				// A pending score is dropped when its replay file has gone, since it cannot be
				// uploaded without it. An uploaded score needs no file, so it is kept.
				if (!score.uploaded && score.blobFilePath != null && File.Exists (score.blobFilePath) == false)
				{
					// Missing blob file but need the blob data
					return null;
				}
				var properties          = dict.GetValue        <Dictionary<string, object>>("properties", null);
				// Property values are cast to string, so a non-string value saved in properties
				// throws here.
				score.properties        = properties == null ? null : properties.ToDictionary(item => item.Key, item => (string)item.Value);
				return score;
			}

			public void DeleteBlobFile ()
			{
				try
				{
					File.Delete (blobFilePath);
				}
				catch (Exception e)
				{
					Debug.LogError ("Could not delete blob file due to: " + e);
				}
			}

			public void PersistBlobFile ()
			{
				// The timestamp keeps the new name unique when the same board and score are stored
				// twice, for example "b1#500#<timestamp>.replay".
				var pathUUID = UUID.Timestamp ();
				// Needs to be unique
				var newFilePath = Path.Combine (Paths.UserReplaysPath, Paths.RemoveInvalidCharacters (id + "#" + score + "#" + pathUUID + ".replay"));
				try
				{
					Directory.CreateDirectory (Paths.UserReplaysPath);
					if (!File.Exists (blobFilePath))
					{
						Debug.LogWarning ("Trying to persist blob file that doesn't exist: " + blobFilePath + " (" + score + ", " + id + ", " + uploaded + ")");
					}
					if (File.Exists (newFilePath))
					{
						Debug.LogWarning ("Trying to persist blob file over an already existing file: " + newFilePath);
					}
					// File.Move throws if the target already exists. In that case the catch below
					// leaves blobFilePath pointing at the old file.
					File.Move (blobFilePath, newFilePath);
					if (File.Exists (blobFilePath))
					{
						// uhh this is weird, why is a file moved but still exists?
						Debug.LogWarning ("Persisted blob, but the old file still exists. Was it in use?: " + blobFilePath);
					}
					// This runs only after a successful move, so blobFilePath always names a file
					// this code believes exists.
					blobFilePath = newFilePath;
				}
				catch (Exception e)
				{
					Debug.LogError ("Could not persist blob file due to: " + e);
				}
			}

			/// <summary>
			/// Gets the blob data.
			/// Returns null if the blob data was not persisted and could not be stored in the 
			/// serialized data of this score.
			/// </summary>
			public byte[] GetBlobData ()
			{
				byte[] data = null;
				if (!string.IsNullOrEmpty (blobFilePath))
				{
					try
					{
						data = File.ReadAllBytes (blobFilePath);
					}
					catch (Exception e)
					{
						data = null;
						Debug.LogError ("Could not load blob data due to: " + e);
					}
				}
				return data;
			}

			public int CompareTo (Score otherHighscore)
			{
				int ret = score.CompareTo(otherHighscore.score);
				if(ret == 0)
				{
					// A missing secondary score counts as 0, so null and 0 compare as equal.
					ret = (secondaryScore ?? 0).CompareTo(otherHighscore.secondaryScore ?? 0);
				}
				return ret;
			}

			public int CompareTo (Highscore otherHighscore)
			{
				int ret = score.CompareTo(otherHighscore.score);
				if(ret == 0)
				{
					ret = (secondaryScore ?? 0).CompareTo(otherHighscore.secondaryScore ?? 0);
				}
				return ret;
			}
		}

		/// <summary>
		/// Keyed by the first board id. One entry per board holds only that board's best unsent
		/// score.
		/// </summary>
		IDictionary<string, Score> scores = new Dictionary<string, Score>();

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		public bool isDirty { get; internal set; }

		/// <summary>
		/// Lower is better here. A new score replaces the stored one only if its primary score is
		/// smaller, or if the primary scores tie and its secondary score (null as 0) is smaller.
		/// For example, with 120 stored, 100 replaces it and 130 is discarded. boardIds must hold
		/// at least one id.
		/// </summary>
		public Score AddScore (IList<string> boardIds, IList<string> boardNames, string blobFilePath, long score, long? secondaryScore = null, IList<string> playedUserIds = null, Dictionary<string, string> properties = null)
		{
			bool improvementOrFirstTimeScored = false;
			Score oldScore;
			var id = boardIds[0];
			if (scores.ContainsKey (id))
			{
				oldScore = scores[id];
				// A score whose blob path matches the stored one is the same attempt re-added. It
				// is rejected before any file is touched, so the stored blob survives.
				if (blobFilePath != null && blobFilePath == oldScore.blobFilePath)
				{
					// I don't know why but this would happen sometimes. It's a duplicate score (since the upload failed).
					return null;
				}
				if (score < oldScore.score)
				{
					improvementOrFirstTimeScored = true;
				}
				else if (score == oldScore.score && (secondaryScore ?? 0) < (oldScore.secondaryScore ?? 0))
				{
					improvementOrFirstTimeScored = true;
				}
			}
			else
			{
				oldScore = null;
				improvementOrFirstTimeScored = true;
			}
			var newScore = new Score(id, boardIds, boardNames, score, secondaryScore, playedUserIds, blobFilePath, properties);
			if (improvementOrFirstTimeScored)
			{
				// The new blob is moved into the replays folder before the old one is deleted. The
				// board's replay is never removed before its replacement is kept.
				scores[id] = newScore;
				if (newScore.blobFilePath != null)
				{
					newScore.PersistBlobFile ();
				}
				if (oldScore != null && oldScore.blobFilePath != null)
				{
					// The replaced score is flagged as uploaded so anything still holding it will
					// not try to send it.
					oldScore.uploaded = true;
					oldScore.DeleteBlobFile ();
				}
				isDirty = true;
				return newScore;
			}
			else
			{
				// A score that is not an improvement has its replay file deleted here. Callers
				// must not rely on the file passed in afterwards.
				if (newScore.blobFilePath != null)
				{
					newScore.DeleteBlobFile ();
				}
				return null;
			}
		}

		public Score AddScore (IList<string> boardIds, IList<string> boardNames, Highscore highscore)
		{
			// With a null blob path, the duplicate-path check never matches, so only the score
			// comparison decides.
			var ret = AddScore (boardIds, boardNames, null, highscore.score, highscore.secondaryScore, null);
			if (ret != null)
			{
				// This score came from the server, so it is stored as already uploaded and only
				// acts as the bar for later local scores.
				ret.uploaded = true;
			}
			return ret;
		}

		public void Merge (LocalScores other)
		{
			foreach (Score score in other.scores.Values)
			{
				// Merged scores go through the same best-only rule. Properties are not passed, so
				// merged entries lose them. Moving the blobs can change the paths in other's
				// entries.
				AddScore (score.boardIds, score.boardNames, score.blobFilePath, score.score, score.secondaryScore, score.playedUserIds);
			}
		}

		public Score GetScore (string scoreId)
		{
			return scores.ContainsKey (scoreId) ? scores[scoreId] : null;
		}

		/// <summary>
		/// Returns the first entry listing boardId, in the order of the dictionary's entries, or
		/// null when none does.
		/// </summary>
		public Score FindScore (string boardId)
		{
			try
			{
				var pair = scores.First (pair2 => pair2.Value.boardIds.Contains (boardId));
				return pair.Value;
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		/// <summary>
		/// The blob file is deleted even when the score is not in the collection. Removal needs the
		/// stored entry to equal the given one, not just the id.
		/// </summary>
		public bool RemoveScore (Score score)
		{
			if (score.blobFilePath != null)
			{
				score.DeleteBlobFile ();
			}
			var ret = scores.Remove (new KeyValuePair<string, Score> (score.id, score));
			if (ret)
			{
				isDirty = true;
			}
			return ret;
		}

		public IEnumerator<Score> GetEnumerator ()
		{
			return scores.Values.GetEnumerator ();
		}

		public int Count
		{
			get
			{
				return scores.Count;
			}
		}

		#region Save/Load
		public void Save (Stream stream)
		{
			var dict = new Dictionary<string, object>();
			foreach (var score in scores.Values)
			{
				dict[score.id] = score.ToDict ();
			}
			JSON.SaveToStream (stream, dict);
			// Clearing isDirty only after a successful write means a failed save leaves the
			// collection marked for saving again.
			isDirty = false;
		}

		public static LocalScores Load (Stream stream)
		{
			string serialized = null;
			try
			{
				StreamReader reader = new StreamReader (stream);
				serialized = reader.ReadToEnd ();
				var dict = JSON.DeserializeString (serialized);
				var ret = new LocalScores ();
				foreach (var pair in dict)
				{
					var scoreDict = (Dictionary<string, object>)pair.Value;
					var score = Score.FromDict (scoreDict);
					if (score != null)
					{
						// Add overwrites by id, so duplicate ids in the file keep the last one
						// read.
						ret.Add (score);
					}
					else
					{
						// This was an upload that failed the last time around.
						// It's missing a blob data, so remove it.
						Debug.LogWarning ("Score is missing blob, removing score");
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				Debug.LogError ("Could not load LocalScores:\n" + serialized + "\nException: " + e);
				return new LocalScores ();
			}
		}
		#endregion

		public void Add (Score score)
		{
			scores[score.id] = score;
		}
	}
}
