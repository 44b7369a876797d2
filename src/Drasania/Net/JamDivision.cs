/*
 * Tracks the user's jam division (1 to NumDivisions, or the qualifier) for a given round and
 * board, plus their ranks from the previous round. The constructor calls Load, which resets
 * defaults and then reads a zipped JSON file from the user's persistent directory; Save writes the
 * same format back, and both copy the division into the public profile. Poll starts a board-rank
 * request when a newer jam round appears, and GetBoardRanksSuccessful moves the division toward
 * the one the rank earns, then saves. Merge reconciles data received from another source.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
/// Data structure that represents the user's jam division.
public class JamDivision : Synchronizable
{
  /// <summary>
  /// Load sets this to -1 as "no round yet"; Poll only requests ranks when the current jam round is
  /// strictly greater.
  /// </summary>
  public long roundNumber { get; private set; }
  public int division { get; private set; }
  /// <summary>
  /// Stays null until Poll first sees a jam round; while it is null, Poll records the round instead
  /// of asking for ranks.
  /// </summary>
  public string boardId { get; private set; }
  
  /// <summary>
  /// Copied from division just before each rank-based update, and passed to UpdateLastRanks.
  /// </summary>
  public int previousDivision { get; private set; }
  
  public string name
  {
    get
    {
      if (division == QualifierDivision)
      {
        return "Qualifier Division";
      }
      else
      {
        return "Division #" + division;
      }
    }
  }
  
  /// <summary>
  /// Set true after a computed update; Merge keeps a local copy whose flag is false over an
  /// incoming one whose flag is true.
  /// </summary>
  public bool isNewDivision;

  /// The rank data of the previous division
  public long? lastGlobalRank, lastDivisionRank, lastNationalRank, lastRegionalRank;
  /// <summary>
  /// Any of these stays null when the matching board had no rank or score count.
  /// </summary>
  public long? lastGlobalNumScores, lastDivisionNumScores, lastNationalNumScores, lastRegionalNumScores;

  
  // private stuff
  public const int NumDivisions = 10;
  /// <summary>
  /// Lies outside 1..NumDivisions, so the clamp in GetBoardRanksSuccessful always turns it into a
  /// ranked division.
  /// </summary>
  public const int QualifierDivision = 11;
  
  private JamManager jamManager;
  
  /// <summary>
  /// Non-null while a rank request is in flight; Poll then only polls it and starts nothing new.
  /// </summary>
  private AuthenticatedClient divisionUpdateClient;
  private bool lastDivisionUpdateFailed;
  private DateTime lastDivisionUpdateTime = DateTime.MinValue;
  /// <summary>
  /// Applies only after a failure, because success clears lastDivisionUpdateFailed.
  /// </summary>
  private const float retrySeconds = 5.0f;
  
  public JamDivision(JamManager jamManager)
  {
    this.jamManager = jamManager;
    // Loads before registering, so the synchronizer never sees default values.
    Load();
    
    MonoSingleton<Synchronizer>.instance.AddSynchronizeable(this);
  }
  
  /// <summary>
  /// Key names must match those read by FromDictionary and Merge.
  /// </summary>
  public Dictionary<string, object> AsDictionary()
  {
    var dict = new Dictionary<string, object>();
    dict["roundNumber"] = roundNumber;
    dict["division"] = division;
    dict["boardId"] = boardId;
    dict["previousDivision"] = previousDivision;
    dict["isNewDivision"] = isNewDivision;
    dict["lastGlobalRank"] = lastGlobalRank;
    dict["lastDivisionRank"] = lastDivisionRank;
    dict["lastNationalRank"] = lastNationalRank;
    dict["lastRegionalRank"] = lastRegionalRank;
    dict["lastGlobalNumScores"] = lastGlobalNumScores;
    dict["lastDivisionNumScores"] = lastDivisionNumScores;
    dict["lastNationalNumScores"] = lastNationalNumScores;
    dict["lastRegionalNumScores"] = lastRegionalNumScores;
    return dict;
  }
  
  private string GetDivisionFile()
  {
    return Path.Combine(jamManager.userPersistentDirectory, "division.msm2");
  }
  
  private void Load()
  {
    
    // Defaults are set first, so a missing or unreadable file leaves a qualifier state with no
    // board; Wipe relies on this.
    roundNumber = -1;
    division = QualifierDivision;
    boardId = null;
    
    previousDivision = QualifierDivision;
    
    isNewDivision = false;
    
    var file = GetDivisionFile();
    if (File.Exists(file))
    {
      try
      {
        Dictionary<string, object> dict;
        using (MemoryStream memStream = new MemoryStream())
        {
          using (var archive = File.OpenRead(file))
          {
            // The archive holds one entry named "data" with the JSON text.
            ZipUtil.UnpackFile("data", archive, memStream);
          }
        
          // Rewinds past the bytes just written so the JSON reader starts at the beginning.
          memStream.Seek(0, SeekOrigin.Begin);
          dict = JSON.LoadFromStream(memStream);
        }
        FromDictionary(dict);
      }
      catch (Exception ex)
      {
        // The error is only logged, and any fields FromDictionary set before it threw keep their
        // new values.
        Debug.LogException(ex);
      }
    }
    
    // Runs whether or not the file loaded.
    UpdateDivisionInProfile();
  }
  
  public void FromDictionary(Dictionary<string, object> dict)
  {
    roundNumber = dict.GetRequiredValue<long>("roundNumber");
    // JSON numbers arrive as long and are narrowed to int.
    division = (int)dict.GetRequiredValue<long>("division");
    boardId = dict.GetValue<string>("boardId", null);
    previousDivision = (int)dict.GetRequiredValue<long>("previousDivision");
    isNewDivision = dict.GetRequiredValue<bool>("isNewDivision");
    // Optional keys fall back to null.
    lastGlobalRank = dict.GetValue<long>("lastGlobalRank", null);
    lastDivisionRank = dict.GetValue<long>("lastDivisionRank", null);
    lastNationalRank = dict.GetValue<long>("lastNationalRank", null);
    lastRegionalRank = dict.GetValue<long>("lastRegionalRank", null);
    lastGlobalNumScores = dict.GetValue<long>("lastGlobalNumScores", null);
    lastDivisionNumScores = dict.GetValue<long>("lastDivisionNumScores", null);
    lastNationalNumScores = dict.GetValue<long>("lastNationalNumScores", null);
    lastRegionalNumScores = dict.GetValue<long>("lastRegionalNumScores", null);
  }

  public bool isPublic
  {
    get { return false; }
  }
  
  public void Save()
  {
    var dict = AsDictionary();
        
        var file = GetDivisionFile(); 
    
    try
    {
      using (Stream stream = new MemoryStream())
      {
        JSON.SaveToStream(stream, dict);
        stream.Seek(0, SeekOrigin.Begin);
        
        dict = null;
        
        // Packs the JSON under the same "data" entry that Load unpacks.
        using (Stream archive = AtomicFileWriter.Open(file))
        {
          ZipUtil.PackFile("data", stream, archive);
        }
      }
    }
    catch (Exception ex)
    {
      Debug.LogException(ex);
    }
    
    UpdateDivisionInProfile();
  }
  
  /// Merge the ranking data of a non trusted source.
  /// Return true if data is stale (outdated) and should resend.
  public bool Merge(Dictionary<string, object> dict)
  {
    // Returns true when the local data wins, so the caller should send it back. Lower division
    // numbers are better. For example, with local round 5 division 3, an incoming round 5 division
    // 2 is taken, while an incoming division 4 returns true.
    long newRoundNumber = dict.GetRequiredValue<long>("roundNumber");
    int newDivision = (int)dict.GetRequiredValue<long>("division");
    bool newIsNewDivision = dict.GetRequiredValue<bool>("isNewDivision");
    
    // An incoming qualifier division never replaces the data.
    if (newDivision == QualifierDivision)
    {
      // Stale only if the local data already holds a ranked division.
      return division != QualifierDivision;
    }
    
    // A qualifier division is always replaced.
    if (division != QualifierDivision)
    {
      // Strictly later round: keep mine.
      if (roundNumber > newRoundNumber)
      {
        return true;
      }
      // Same round: keep the better division.
      else if (roundNumber == newRoundNumber)
      {
        if (division < newDivision)
        {
          return true;
        }
        // Same division, mine already seen and the new one not: keep mine.
        else if (division == newDivision && !isNewDivision && newIsNewDivision)
        {
          return true;
        }
      }
    }
    
    // Reached when the local data is the qualifier, is from an earlier round, or ranks the same or
    // worse in the same round.
    FromDictionary(dict);
    return false;
  }
  
  public void Wipe()
  {
    Load();
  }

  public string identifier
  {
    get { return "jam division"; }
  }

  public void Poll()
  {
    if (divisionUpdateClient != null)
    {
      divisionUpdateClient.Poll();
      return;
    }
    
    JamRound jamRound = jamManager.jamRound;
    
    if (jamRound == null)
    {
      // no jam round available: can't update division
      return;
    }
    
    // On the first jam round seen, the round is recorded as qualifier without a request; ranks are
    // fetched once a later round appears.
    if (boardId == null)
    {
      roundNumber = jamRound.roundNumber;
      division = QualifierDivision;
      boardId = jamRound.boardId.id;
      Save();
      return;
    }
    
    if (jamRound.roundNumber <= roundNumber)
    {
      return;
    }
    
    // try only once every 5 seconds
    if (lastDivisionUpdateFailed && TimeUtil.IsUpToDate(DateTime.UtcNow, lastDivisionUpdateTime, retrySeconds))
    {
      return;
    }
    
    divisionUpdateClient = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
    
    BoardId jamBoardId = new BoardId(boardId);
    // Board ids come from the stored, previous round's board.
    List<string> divisionBoardId = jamBoardId.GetBoardIdList(PublicProfile.GetMe(), MonoSingleton<TurboNet>.instance.jamManager.jamDivision);

    BoardRank.GetBoardRanks(divisionUpdateClient, divisionBoardId.ToArray(), GetBoardRanksSuccessful, GetBoardRanksFailed);
    // Stamped when the request starts, so the retry window counts from then.
    lastDivisionUpdateTime = DateTime.UtcNow;
  }
  
  private void GetBoardRanksSuccessful(BoardRankList rankList)
  {
    divisionUpdateClient = null;
    lastDivisionUpdateFailed = false;
    
    JamRound jamRound = jamManager.jamRound;
    
    // Guards against a stored round that moved forward while the request was pending.
    if (roundNumber >= jamRound.roundNumber)
    {
      // round number changed while we're getting the division stuff: do nothing
      return;
    }
    
    if (rankList.ranks.Count == 0)
    {
      // no rank available: can't update division
      Debug.LogWarning("Jam division got no ranks. Can't update division.");
      return;
    }
    
    // Looks up the rank on the stored board, which is still the previous round's.
    BoardRank boardRank = rankList.GetRankByBoardId(boardId);
    
    previousDivision = division;
    
    // Rounds skipped entirely. For example, stored round 3 and current round 6 give 6-3-1 = 2, and
    // each adds one to the division number.
    int numRoundsWithNoScore = System.Math.Max((int)(jamRound.roundNumber - this.roundNumber - 1), 0);
    
    // Having no score on the previous board counts as one more missed round.
    if (boardRank.rank == null || boardRank.numberOfScores == null)
    {
      numRoundsWithNoScore += 1;
    }
    else
    {
      // Compute the ideal division
      long rank = boardRank.rank.Value;
      long numberOfScores = boardRank.numberOfScores.Value;
    
      // Note that the rank is 1-based, so the 0th division is actually empty.
      long numPeoplePerDivision = numberOfScores / NumDivisions;
      // With fewer than NumDivisions scores, each rank is treated as its own slice.
      if (numPeoplePerDivision == 0)
      {
        numPeoplePerDivision = 1;
      }
      // With 250 scores, each division holds 25 people: rank 10 gives 1+0 = 1, rank 60 gives 1+2 =
      // 3, and rank 250 gives 11, which is capped to 10.
      int idealDivision = (int)System.Math.Min(1 + rank / numPeoplePerDivision, NumDivisions);
      
      // The qualifier jumps straight to the ideal division, while a ranked division moves at most
      // one step per round.
      if (this.division == QualifierDivision)
      {
        // Any division better than Qual
        this.division = idealDivision;
      }
      else if (this.division < idealDivision)
      {
        // Best tracks go UP
        this.division += 1;
      }
      else if (this.division > idealDivision)
      {
        // Worst tracks go DOWN
        this.division -= 1;
      }
    }
    
    this.division += numRoundsWithNoScore;
    // Clamps to 1..NumDivisions. For example, division 9 plus 3 missed rounds gives 12, which is
    // clamped to 10.
    this.division = System.Math.Min(System.Math.Max(this.division, 1), NumDivisions);
    
    this.roundNumber = jamRound.roundNumber;
    // Switches to the current round's board, so the next update starts from here.
    this.boardId = jamRound.boardId.id;
    
    this.isNewDivision = true;
    
    // Uses the division the scores were submitted under.
    UpdateLastRanks(rankList, previousDivision);
    
    Save();
  }

  private void UpdateLastRanks(BoardRankList rankList, int lastDivision)
  {
    BoardId boardId = new BoardId(this.boardId);
    
    PublicProfile me = PublicProfile.GetMe();
    Nation nation = me.nation;
    Region region = me.region;
    
    string globalId = boardId.id;
    string divisionId = boardId.GetDivisionId(lastDivision);
    // These ids are null when the profile has no nation, or for regional no nation or region.
    string nationalId = nation == null ? null : boardId.GetNationalId(nation);
    string regionalId = nation == null || region == null ? null : boardId.GetRegionalId(nation, region);
    
    
    BoardRank globalRank = rankList.GetRankByBoardId(globalId);
    BoardRank divisionRank = rankList.GetRankByBoardId(divisionId);
    BoardRank nationalRank = rankList.GetRankByBoardId(nationalId);
    BoardRank regionalRank = rankList.GetRankByBoardId(regionalId);
    
    lastGlobalRank = globalRank.rank;
    lastDivisionRank = divisionRank.rank;
    lastNationalRank = nationalRank.rank;
    lastRegionalRank = regionalRank.rank;
    
    lastGlobalNumScores = globalRank.numberOfScores;
    lastDivisionNumScores = divisionRank.numberOfScores;
    lastNationalNumScores = nationalRank.numberOfScores;
    lastRegionalNumScores = regionalRank.numberOfScores;
  }

  private void GetBoardRanksFailed(ResponseStatus status, string errorMessage)
  {
    divisionUpdateClient = null;
    // Starts the retry window, so Poll waits retrySeconds before asking again.
    lastDivisionUpdateFailed = true;
  }
  
  private void UpdateDivisionInProfile()
  {
    PublicProfile me = PublicProfile.GetMe();
    // Saves the profile only when the value changed.
    if (me.division != division)
    {
      me.division = division;
      me.UpdateModificationDateAndSave();
    }
  }
}

} //  namespace Drasania.Net
