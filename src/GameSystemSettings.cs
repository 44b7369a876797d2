/*
 * Plain data holder of public session flags, an optional leaderboard name and an event, each
 * starting false or null.
 */
using Drasania.Net;

public class GameSystemSettings {

    public bool isTeaserPlay = false;
    public bool isPlayingNationOrRegion = false;
    public bool isPlayingAgainstMyself = false;
    public bool isWatchingReplay = false;
    public bool isPlayingOnLeaderboard = false;
    public string leaderboardName = null;
    public bool isPlayingMultiplePeople = false;
    public Event evnt = null;
    
}
