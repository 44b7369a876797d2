/*
 * Fetches opponent or replay blobs from the server and starts a level with them, falling back to
 * cached or local replays. A download makes progress only while Poll runs and client is non-null,
 * so clearing client stops further polling. ReadReplayFromStream unpacks the archive's "blob"
 * entry into a MemoryStream. The multi-profile path waits until every profile has an entry. The
 * single-profile path sends each failure to PlayAgainstLocalFile, which chooses between the
 * player's own score, a solo race or failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;
using System.Text;
using Drasania.Net;
using static Drasania.Net.LocalScores;
using UnityEngine;

/// <summary>Downloads and plays replays for new level.</summary>
public class ReplayDownloader : Pollable {

    /// <summary>
    /// Alert texts. Setting one to null or empty makes SuccessWithErrors or Failure act at once
    /// without a popup.
    /// </summary>
    public string alertWatchReplayFailed = "Couldn't download replay.\nPlease make sure you have an Internet connection.";
    public string alertPlayAgainstMyself = "Couldn't download opponent.\nWould you like to race against your own best time?";
    public string alertPlayWithoutOpponent = "Couldn't download opponent.\nWould you like to race solo?";
    public string alertCantPlayWithoutOpponent = "Couldn't download opponent.\nPlease make sure you have an Internet connection.";

    /// <summary>
    /// Set while a request is pending and pumped by Poll.
    /// </summary>
    Client client;

    public void DownloadAndPlayReplays(TrackDescriptor track, string boardId, Profile[] profiles, GameSystemSettings settings) {
        GameSystem.GameMode gameMode = track.isJamTrack ? GameSystem.GameMode.Jam : GameSystem.GameMode.Career;
        // Cancelling only drops the client, so Poll stops pumping it; this path has no cancel
        // callback.
        ActivityPopup.Show(settings.isWatchingReplay ? "Downloading replays..." : "Downloading opponents...", delegate(ActivityPopup popup) {
            client = null;
        });
        client = TurboNet.instance.InstantiateClient();
        // Shared by all callbacks, with one entry per userId and null for a failed profile. The
        // level starts once the count reaches profiles.Length.
        Dictionary<string, MemoryStream> streams = new Dictionary<string, MemoryStream>();
        foreach (Profile profile in profiles) {
            UnityEngine.Debug.Log("Requesting blob for: " + profile.userId);
            client.RequestBlob(boardId, profile.userId, delegate(byte[] bytes) {
                UnityEngine.Debug.Log("Download replay was successful");
                MemoryStream replayStream = null;
                try {
                    // A first byte of "{" is logged as an invalid replay and nothing is stored,
                    // which lets the cache lookup below run.
                    var start = Encoding.UTF8.GetString(bytes, 0, 1);
                    if (start == "{") {
                        UnityEngine.Debug.LogWarning("Invalid downloaded replay:\n" + System.Text.Encoding.UTF8.GetString(bytes));
                    } else {
                        using (MemoryStream stream = new MemoryStream(bytes)) {
                            replayStream = ReadReplayFromStream(stream);
                        }
                        if (replayStream != null) {
                            // The raw bytes are cached only when the blob entry unpacked.
                            File.WriteAllBytes(TurboNet.instance.jamManager.GetCachedReplayPath(boardId, profile.userId), bytes);
                        }
                        streams[profile.userId] = replayStream;
                    }
                } 
                catch (Exception e) {
                    UnityEngine.Debug.LogError(e);
                }

                // An entry is absent here only when the response started with "{" or an exception
                // was thrown before the assignment. In that case a previously cached archive for
                // this board and user is tried.
                if (!streams.ContainsKey(profile.userId) && File.Exists(TurboNet.instance.jamManager.GetCachedReplayPath(boardId, profile.userId))) {
                    byte[] bytes2 = File.ReadAllBytes(TurboNet.instance.jamManager.GetCachedReplayPath(boardId, profile.userId));
                    using (MemoryStream stream2 = new MemoryStream(bytes2)) {
                        replayStream = ReadReplayFromStream(stream2);
                    }
                    streams[profile.userId] = replayStream;
                }

                // Guarantees an entry so the completion count still advances.
                if (!streams.ContainsKey(profile.userId)) {
                    streams[profile.userId] = null;
                }

                GC.Collect();

                // Runs in whichever callback, success or error, completes the set.
                if (streams.Count >= profiles.Length) {
                    MultipleReplaysHandle(gameMode, track, settings, profiles, streams);
                }
            }, 
            delegate(string errorMessage) {
                UnityEngine.Debug.LogWarning("Replay download failed due to: " + errorMessage);
                streams[profile.userId] = null;

                if (streams.Count >= profiles.Length) {
                    MultipleReplaysHandle(gameMode, track, settings, profiles, streams);
                }
            });
        }
    }

    /// <summary>
    /// Drops the client, closes the activity popup and starts the level with only the profiles
    /// whose stream is non-null; failed opponents are left out.
    /// </summary>
    private void MultipleReplaysHandle(GameSystem.GameMode gameMode, TrackDescriptor track, GameSystemSettings settings, Profile[] profiles, Dictionary<string, MemoryStream> streams) {
        client = null;
        PopupSystem.instance.Pop(null);
        List<OpponentDetails> opponentDetails = new List<OpponentDetails>();
        foreach (Profile profile in profiles) {
            MemoryStream replayStream = streams[profile.userId];
            if (replayStream == null) {
                continue;
            }
            opponentDetails.Add(new OpponentDetails(profile, replayStream));
        }
        GameSystem.StartLevel(gameMode, track, settings, opponentDetails.ToArray());
    }


	/// <summary>Starts level with a replay. If fails, pops up dialog asking retry, "race against yourself" or "race solo".</summary>
	/// <param name="track">Track to play.</param>
	/// <param name="boardId">Leaderboard ID.</param>
	/// <param name="profile">User profile, that time is on board.</param>
	/// <param name="settings">Game settings.</param>
	/// <param name="gameMode">Game mode: race or time attack.</param>
	/// <param name="fallbackOnLocalScore">If true, old local score will be used, if server score isn't available.</param>
	/// <param name="cacheFilepath">Where to cache replay contents for next time offline. Can be null, then no cache is used and offline option is a placebo. </param>
    /// <param name="onSuccess">Callback on successful playback</param>
    /// <param name="onCancel">Callback, if user cancels the operation</param>
    /// <param name="onFail">Callback, if download or playback fails and no fallback replay is used.</param>
	public void DownloadAndPlayReplay(TrackDescriptor track, string boardId, Profile profile, GameSystemSettings settings, GameSystem.GameMode gameMode, bool fallbackOnLocalScore=false, string cacheFilepath=null, Action onSuccess=null, Action onCancel=null, Action onFail=null) {
		// Detects racing against oneself by comparing the signed-in user's id with the profile's.
		settings.isPlayingAgainstMyself = TurboNet.instance.user != null && TurboNet.instance.user.userId == profile.userId;

        // With no opponent id there is nothing to download. Passing no cache path sends
        // PlayAgainstLocalFile straight to its local-score fallback.
        if (string.IsNullOrEmpty(profile.userId))
        {
			Debug.Log("Download replay got null opponent. Trying to play against my own best time instead.");
			settings.isPlayingAgainstMyself = true;
			PlayAgainstLocalFile(gameMode, track, boardId, profile, settings, fallbackOnLocalScore, null, onSuccess, onCancel, onFail);
            return; 
        }

        ActivityPopup.Show(settings.isWatchingReplay ? "Downloading replay..." : "Downloading opponent...", delegate(ActivityPopup popup) {
			client = null;
			if (onCancel != null) onCancel();
		});

		client = TurboNet.instance.InstantiateClient();
		client.RequestBlob(boardId, profile.userId,
		(byte[] bytes) => {
			Debug.Log("Download replay was successful");
			client = null;
			PopupSystem.instance.Pop(null);

            MemoryStream replayStream = null;
			try {
				var start = Encoding.UTF8.GetString(bytes, 0, 1);
				if(start == "{") {
					Debug.LogWarning("Invalid downloaded replay:\n" + System.Text.Encoding.UTF8.GetString(bytes));
				}
				else {
					// Write to cache
					try {
						// Cache writing has its own try, so a write failure is logged without
						// stopping playback.
						if (cacheFilepath != null) {
							var replayDir = Path.GetDirectoryName(cacheFilepath);
							Directory.CreateDirectory(replayDir);
							using (var writer = AtomicFileWriter.Open(cacheFilepath)) {
								writer.Write(bytes, 0, bytes.Length);
							}
						}
					}
					catch (Exception e) {
						Debug.LogException(e);
					}

					using (MemoryStream stream = new MemoryStream(bytes)) {
						replayStream = ReadReplayFromStream(stream);
					}
				}
			} 
			catch (Exception e) {
				Debug.LogError(e);
			}

			GC.Collect();

			// A null stream here means invalid data, a failed unpack or an exception; all take the
			// same fallback as a network error.
			if (replayStream == null) {
				PlayAgainstLocalFile(gameMode, track, boardId, profile, settings, fallbackOnLocalScore, cacheFilepath, onSuccess, onCancel, onFail);
			} 
			else {
                // onSuccess runs before StartLevel, as in the fallbacks below.
                if (onSuccess != null) onSuccess();
				GameSystem.StartLevel(gameMode, track, settings, new OpponentDetails(profile, replayStream));
			}
		},
		(string errorMessage) => {
			Debug.Log("Replay download failed due to: " + errorMessage);
			client = null;

			PopupSystem.instance.Pop(null);

			PlayAgainstLocalFile(gameMode, track, boardId, profile, settings, fallbackOnLocalScore, cacheFilepath, onSuccess, onCancel, onFail);
		});
	}

	public void PlayAgainstLocalFile(GameSystem.GameMode gameMode, TrackDescriptor track, string boardId, Profile profile, GameSystemSettings settings, bool fallbackOnLocalScore, string cacheFilepath, Action onSuccess, Action onCancel, Action onFail) {

		MemoryStream replayStream = null;
		
		// First tries the cache from an earlier successful download. Read errors are logged and
		// treated as no cache.
		if (cacheFilepath != null) {
			try {
				replayStream = ReadReaplyFromFile(cacheFilepath);
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		if(replayStream == null) {
			// When watching, the only fallback is the player's own local score replay. It is used
			// only when the opponent is the player and fallbackOnLocalScore is set, and it starts
			// without a prompt.
			if(settings.isWatchingReplay) {
				if(settings.isPlayingAgainstMyself && fallbackOnLocalScore) {
					Score localScore = TurboNet.instance.GetLocalScores().FindScore(boardId);
					if(localScore != null && localScore.blobFilePath != null && File.Exists(localScore.blobFilePath)) {
						if (onSuccess != null) onSuccess();
						GameSystem.StartLevel(gameMode, track, settings, new OpponentDetails(PublicProfile.GetMe().ToProfile(), localScore.blobFilePath));
						return;
					}
				}
				Failure(alertWatchReplayFailed, onFail);
			}
			else {
				// When racing with fallbackOnLocalScore, offers the player's own best time if its
				// replay file exists, otherwise a solo race; both ask the user first.
				if(fallbackOnLocalScore) {
					Score localScore = TurboNet.instance.GetLocalScores().FindScore(boardId);
					if(localScore != null && localScore.blobFilePath != null && File.Exists(localScore.blobFilePath)) {
						settings.isPlayingAgainstMyself = true;
						SuccessWithErrors(alertPlayAgainstMyself, onSuccess, onCancel, () => GameSystem.StartLevel(gameMode, track, settings, new OpponentDetails(PublicProfile.GetMe().ToProfile(), localScore.blobFilePath)) );
						return;
					}

					SuccessWithErrors(alertPlayWithoutOpponent, onSuccess, onCancel, () => GameSystem.StartLevel(gameMode, track, settings) );
					return;
				}

				Failure(alertCantPlayWithoutOpponent, onFail);
			}
		}
		else {
			if (onSuccess != null) onSuccess();
			GameSystem.StartLevel(gameMode, track, settings, new OpponentDetails(profile, replayStream));
		}
	}

	/// <summary>
	/// Empty text starts at once. Otherwise a Yes/No alert runs onSuccess then startLevel only when
	/// the action equals the compared string, and runs onCancel for any other action.
	/// </summary>
	private void SuccessWithErrors(string errorText, Action onSuccess, Action onCancel, Action startLevel) {
		if(string.IsNullOrEmpty(errorText)) {
			if (onSuccess != null) onSuccess();
			startLevel();
		}
		else {
			Alert.Show(errorText, Alert.Type.YesNo, delegate(MessagePopup popup, string action) {
                if (action == "是") {
					if (onSuccess != null) onSuccess();
					startLevel();
				}
				else {
					if (onCancel != null) onCancel();
				}
			});
		}
	}

	/// <summary>
	/// onFail runs when the OK alert closes, or at once when there is no text.
	/// </summary>
	private void Failure(string errorText, Action onFail) {
		if(string.IsNullOrEmpty(errorText)) {
			if(onFail != null) onFail();
		}
		else {
			Alert.Show(errorText, Alert.Type.Ok, delegate(MessagePopup popup, string action) {
				if(onFail != null) onFail();
			});
		}
	}

	/// <summary>
	/// Returns null for a missing file. The FileStream is closed on return because the unpacked
	/// data lives in its own MemoryStream.
	/// </summary>
	private static MemoryStream ReadReaplyFromFile(string filepath) {
		if (!File.Exists(filepath))
			return null;

		using (FileStream fileStream = File.OpenRead(filepath)) {
	        var replayStream = ReadReplayFromStream(fileStream);
			if (replayStream == null) {
				Debug.LogWarning("Failed to read replay " + filepath + ".");
			}
		
			return replayStream;
		}
	}

    static MemoryStream ReadReplayFromStream(Stream fileStream) {
        // The size of the "blob" entry preallocates the output; zero or less rejects the archive
        // before unpacking.
        int blobSize = (int)ZipUtil.GetFileSize("blob", fileStream, true);
		if (blobSize <= 0) {
			Debug.LogWarning("Invalid replay blob size " + blobSize + ".");
            return null;
        }

        var replayStream = new MemoryStream(blobSize);
        // Rewinds so unpacking reads the archive from the start, whatever position the size lookup
        // left.
        fileStream.Seek(0, SeekOrigin.Begin);
        if (!ZipUtil.UnpackFile("blob", fileStream, replayStream)) {
            Debug.LogWarning("Failed to unpack replay blob.");
            replayStream.Close();
            return null;
        }

        return replayStream;
    }
	
	/// <summary>
	/// Must be called regularly for requests to complete, and does nothing when no request is
	/// pending.
	/// </summary>
	public void Poll() {
		if(client != null) client.Poll();
	}


    /// <summary>
    /// Calls are compiled out unless TURBO_DEBUG is defined. It writes the raw bytes to a .replay
    /// file on the desktop, named from the profile name and board id.
    /// </summary>
    [Conditional("TURBO_DEBUG")]
    void DebugSaveReplay(string boardId, Profile profile, byte[] bytes) {
        string pwd = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string name = Paths.RemoveInvalidCharacters(profile.name + "-" + boardId);
        string filename = Path.Combine(pwd, name+".replay");
        using (FileStream stream = new FileStream(path: filename, mode: FileMode.Create, access: FileAccess.Write)) {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
