/*
 * Holds one challenge between the local player and an opponent as plain data: challenge, board and
 * reward ids, a status, a running tally of wins, draws and losses, and the opponent's details in
 * the nested User type. The constructor fills every field except modificationDate, which stays 0
 * unless assigned later. User.ToProfile turns the opponent into a Profile.
 */
using UnityEngine;


namespace Drasania.Net
{
  public class Challenge
  {

    public string id;
    public User opponent;
    public Challenge.Status status;
    public string level;
    public string boardId;
    public string rewardId;
    public long modificationDate;
    public long wins;
    public long draws;
    public long losses;
    /// <summary>
    /// The private setter means only the constructor assigns this, unlike the public fields above.
    /// </summary>
    public bool isCreator { get; private set; }

    public Challenge( string id, string boardId, string rewardId, Challenge.User opponent, Challenge.Status status, long wins, long draws, long losses, string level, bool isCreator )
    {
      this.id = id;
      this.boardId = boardId;
      this.rewardId = rewardId;
      this.opponent = opponent;
      this.status = status;
      this.wins = wins;
      this.draws = draws;
      this.losses = losses;
      this.level = level;

      this.isCreator = isCreator;
    }


    public class User
    {
      public string userId { get; private set; }
      public string facebookId { get; private set; }
      public string twitterId { get; private set; }
      public string twitterHandle{ get; private set; }
      public string name;
      public string username;
      public long level;
      public double levelProgress;

      public User( string userId, string facebookId, string twitterId, string twitterHandle, string name, string username, long level, double levelProgress )
      {
        this.userId = userId;
        this.facebookId = facebookId;
        this.twitterId = twitterId;
        this.twitterHandle = twitterHandle;
        this.name = name;
        this.username = username;
        this.level = level;
        this.levelProgress = levelProgress;
      }


      /// <summary>
      /// Profile.name is filled from username, not from name; level and levelProgress are not
      /// carried over.
      /// </summary>
      public Profile ToProfile()
      {
        return new Profile()
        {
          userId = this.userId,
          facebookId = this.facebookId,
          twitterId = this.twitterId,
          twitterHandle = this.twitterHandle,
          name = username
        };
      }
    }

    public enum Status { None, Invited, Active, WaitingForOpponent, Completed }

  }
}
