using System;
using System.IO;
using System.Collections.Generic;

namespace Drasania.Net
{

/// Jam data manager. Client code can access jam data through this object.
/// Data like the current jam track and the user's jam division can be accessed.
/// User jam track attempts are automatically sent as they are reported by TrackProgress
/// and added to the private profile object.
public class JamManager : Pollable
{
  /// <summary>
  /// Can be null when no round is cached; callers must check.
  /// </summary>
  public JamRound jamRound
  {
    get
    {
      return cachedJamRound.Get();
    }
  }
  
  public JamDivision jamDivision
  {
    get;
    private set;
  }
  
  public PremiumJam premiumJam
  {
    get;
    private set;
  }

  public static string CacheDirectory
  {
    get
    {
      string path = Path.Combine(Paths.AppTemporaryDataPath, "Jam");
      Directory.CreateDirectory(path);
      return path;
    }
  }
  
  public static string TrackDirectory
  {
    get
    {
      string path = Path.Combine(CacheDirectory, "Tracks");
      Directory.CreateDirectory(path);
      return path;
    }
  }
  
  public static string ReplayDirectory
  {
    get
    {
      string path = Path.Combine(CacheDirectory, "Replays");
      Directory.CreateDirectory(path);
      return path;
    }
  }
  
  /// Current user's jam cache directory.
  public string userCacheDirectory
  {
    get
    {
      // Keys are run through RemoveInvalidCharacters so user, board and user IDs can be used in
      // file names.
      string dir = Paths.RemoveInvalidCharacters(user.userId);
      
      string path = Path.Combine(CacheDirectory, dir);
      Directory.CreateDirectory(path);
      
      return path;
    }
  }

  /// Current user's jam persistent (in the Documents directory on iOS) directory.
  public string userPersistentDirectory
  {
    get
    {
      string dir = Paths.RemoveInvalidCharacters(user.userId);
      
      string path = Path.Combine(Paths.DocumentsPath, Path.Combine("Jam", dir));
      Directory.CreateDirectory(path);
      
      return path;
    }
  }
  
  /// Return a jam cached multiple highscore object for the boardId.
  public CachedMultipleHighscores GetCachedMultipleHighscore(string boardId, int betterCount, int worseCount)
  {
    CachedMultipleHighscores obj;
    
    if (cachedMultipleHighscores.TryGetValue(boardId, out obj))
    {
      return obj;
    }
    
    // One cache object per board ID. The better and worse counts only apply when the object is
    // first created; later calls with other counts get the existing object.
    obj = new CachedMultipleHighscores(this, boardId, betterCount, worseCount);
    cachedMultipleHighscores.Add(boardId, obj);
    
    return obj;
  }
  
  /// Return a jam cached better highscore object for the boardId.
  public CachedBetterHighscore GetCachedBetterHighscore(string boardId)
  {
    CachedBetterHighscore obj;
    
    if (cachedBetterHighscores.TryGetValue(boardId, out obj))
    {
      return obj;
    }
    
    obj = new CachedBetterHighscore(this, boardId);
    cachedBetterHighscores.Add(boardId, obj);
    
    return obj;
  }
  
  /// Return a jam cached board rank object for the boardId.
  public CachedBoardRanks GetCachedBoardRanks(string boardId)
  {
    CachedBoardRanks obj;
    
    if (cachedBoardRanks.TryGetValue(boardId, out obj))
    {
      return obj;
    }
    
    obj = new CachedBoardRanks(this, new string[] { boardId });
    cachedBoardRanks.Add(boardId, obj);
    
    return obj;
  }

  /// Return a jam cached board leaders object for the boardId.
  public CachedBoardLeaders GetCachedBoardLeaders(string boardId)
  {
    CachedBoardLeaders obj;
    
    if (cachedBoardLeaders.TryGetValue(boardId, out obj))
    {
      return obj;
    }
    
    obj = new CachedBoardLeaders(this, new string[] { boardId });
    cachedBoardLeaders.Add(boardId, obj);
    
    return obj;
  }
  
  /// Return a jam cached replay path for the boardId and userId.
  /// Returns null if replay is not available.
  public string GetCachedReplayPath(string boardId, string userId)
  {
    if (string.IsNullOrEmpty(boardId) || string.IsNullOrEmpty(userId))
    {
      return null;
    }
    
    string safeBoardId = Paths.RemoveInvalidCharacters(boardId);
    string safeUserId = Paths.RemoveInvalidCharacters(userId);
    
    string name = "replay_" + safeBoardId + "_" + safeUserId + ".msm2";
    return Path.Combine(ReplayDirectory, name);
  }

  /// Set the attempts as dirty, so they will try to be resent to the server
  /// within the next SecondsBetweenAttemptsUploads.
  /// This is kind of a hack. It shouldn't be public, but it is for convenience when
  /// the Shared profile wants to force a resend, which is not automatically done.
  public void SetAttemptsDirty()
  {
    // Only the flag is set; the upload still waits for the interval between uploads.
    attemptsDirty = true;
  }
  
  // Internal stuff
  
  private User user;
  public CachedJamRound cachedJamRound;
  
  private const float secondsBetweenAttemptsUploads = 10.0f;
  
  public JamManager(string game, string platform, string protocolVersion, User user)
  {
    this.user = user;
    
    // The division is created before cachedJamRound, so its loading and the first profile update
    // can't depend on the round.
    jamDivision = new JamDivision(this);
    cachedJamRound = new CachedJamRound(userCacheDirectory);
    cachedMultipleHighscores = new Dictionary<string, CachedMultipleHighscores>();
    cachedBetterHighscores = new Dictionary<string, CachedBetterHighscore>();
    cachedBoardRanks = new Dictionary<string, CachedBoardRanks>();
    cachedBoardLeaders = new Dictionary<string, CachedBoardLeaders>();
    premiumJam = new PremiumJam(this);
  }

  private Client attemptsClient;
  
  private Dictionary<string, CachedMultipleHighscores> cachedMultipleHighscores;
  private Dictionary<string, CachedBetterHighscore> cachedBetterHighscores;
  private Dictionary<string, CachedBoardRanks> cachedBoardRanks;
  private Dictionary<string, CachedBoardLeaders> cachedBoardLeaders;

  private bool attemptsDirty;
    /// <summary>
    /// MinValue makes the first upload due at once.
    /// </summary>
    private DateTime lastAttemptsUpload = DateTime.MinValue;

  private void SendAttemptsIfDirty()
  {
    // we don't want more a threaded requests
    if (attemptsClient != null)
    {
      return;
    }
    
    // attempts already sent
    if (!attemptsDirty)
    {
      return;
    }
    
    // only update in intervals to spare our server
    if (TimeUtil.IsUpToDate(DateTime.UtcNow, lastAttemptsUpload, secondsBetweenAttemptsUploads))
    {
      return;
    }
    
    // nothing to send without a jam round
    if (jamRound == null)
    {
      return;
    }
    
    
    // consider new update attempt was sent from now
    lastAttemptsUpload = DateTime.UtcNow;
    
    // Holds the round so the reply is applied to the same levels and counts that were sent.
    var round = jamRound;
    
    var attemptsSinceLastUpdate = new long[round.levels.Length];
    
    for (var i = 0; i < round.levels.Length; i++)
    {
      // Counts are read once and sent as a snapshot; attempts made while the request runs stay not
      // uploaded.
      attemptsSinceLastUpdate[i] = MonoSingleton<PrivateProfile>.instance.attempts.GetNotUploadedAttempts(
        round.levels[i].CreateTrackDescriptor());
    }
    
    attemptsClient = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
    
    var data = new Dictionary<string, object>();
    data["roundId"] = round.id;
    data["attemptsSinceLastUpdate"] = attemptsSinceLastUpdate;
    
    // Always sent as zero.
    data["defeatedPlayersSinceLastUpdate"] = 0L;
    attemptsClient.SendRequest("jam/updateroundstats", data,
      delegate(IDictionary<string, object> response, bool success, ResponseStatus status)
    {
      attemptsClient = null;
      
      if (success)
      {
        for (var i = 0; i < round.levels.Length; i++)
        {
          // On success only the sent counts are marked as uploaded. On failure attemptsDirty stays
          // set, so the next interval retries.
          MonoSingleton<PrivateProfile>.instance.attempts.IncreaseUploadedAttempts(
            round.levels[i].CreateTrackDescriptor(), attemptsSinceLastUpdate[i]);
        }
        
        MonoSingleton<PrivateProfile>.instance.Save();
        
        attemptsDirty = false;
      }
    });
  }
  
  /// Register email to latest jam.
  public Pollable RegisterEmail(string email, bool subscribeToSponsor, Action onSuccess = null, Action<string> onFailed = null)
  {
    JamRound round = jamRound;
    if (round == null)
    {
      // Callers must check that a round exists, since this throws instead of reporting through
      // onFailed.
      throw new Exception("Unable to register email, no jamround available");
    }
    
    var client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
    
    var data = new Dictionary<string, object>();
    data["email"] = email;
    data["roundId"] = round.id;
    data["subscribeToSponsor"] = subscribeToSponsor;
    
    client.SendRequest("jam/registeremail", data,
      delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status)
    {
      if (success)
      {
        if (onSuccess != null)
        {
          onSuccess();
        }
      }
      else
      {
        if (onFailed != null)
        {
          // A reply without an errorMessage still gives onFailed a placeholder message.
          onFailed(responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
        }
      }
    });
    
    // The caller must poll the returned client for the request to progress.
    return client;
  }
  
  /// Send player attempts and highscores to all the levels and the global rank.
  public void SendHighscore(TrackDescriptor trackDesc, string blobPath, long score)
  {
    JamRound round = jamRound;
    if (round == null)
    {
      throw new Exception("Unable to send highscore, no jamround available");
    }
    
    var jamLevel = jamRound.GetLevelByBoardId(trackDesc.boardId.id);
    
    if (jamLevel == null)
    {
      throw new Exception(string.Format("Unable to send highscore, no jam level corresponds to boardId '{0}'", trackDesc.boardId));
    }
    
    var me = PublicProfile.GetMe();
    Nation nation = me.nation;
    Region region = me.region;
    
    var properties = new Dictionary<string,string>();
    TurboNet.SetNationProperties(properties, nation, region);
    
    // The score goes to the level board and its nation, region and division variants.
    List<string> boardIds = jamLevel.boardId.GetBoardIdList(nation, region, jamDivision.division);
    List<string> boardNames = jamLevel.boardId.GetBoardNameList(jamLevel.name, nation, region, jamDivision.name);

    MonoSingleton<TurboNet>.instance.AddScore(boardIds, boardNames, blobPath, score, properties : properties);

    // Combined level score is also sent to global rank
    long combinedScore = round.GetCombinedScore();
    // A combined score of zero or less is not sent to the round boards.
    if (combinedScore > 0)
    {
      List<string> roundBoardIds = round.boardId.GetBoardIdList(nation, region, jamDivision.division);
      List<string> roundBoardNames = round.boardId.GetBoardNameList(round.name, nation, region, jamDivision.name);
  
      MonoSingleton<TurboNet>.instance.AddScore(roundBoardIds, roundBoardNames, null, combinedScore, properties : properties);
    }

    // The scores added above are only written to storage by this call.
    MonoSingleton<TurboNet>.instance.SaveScores();
  }

  public void Poll()
  {
    jamDivision.Poll();
    premiumJam.Poll();
    
    // The upload is started before polling, so a request created here gets its first poll in the
    // same call.
    SendAttemptsIfDirty();
    if (attemptsClient != null)
    {
      attemptsClient.Poll();
    }
  }
}

} // namespace Drasania.Net
