/*
 * Shows the current Jam round from the cached copy at once, then fetches it again and redraws it
 * when the server sends a newer one; each redraw rebuilds one button per level, cloned from a
 * hidden template. A level click passes the premium check and a once-only intro popup, downloads
 * the track when the level has none, then fetches opponents from the level's board and either
 * races alone or hands them to the replay downloader. The round and opponents listeners and the
 * track downloader sit in fields that Update polls; each callback clears its own field, which
 * stops the polling, while replayDownloader is polled every frame.
 */
using System.Linq;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// The Jam's main screen, pushed by MainMenu.OpenJamMain: the current round (name, time text, the
/// event look), a JamMainLevelButton row per level, the round board's summary, the premium button
/// and the way to the Jam profile. A level's race goes through the premium check, then against
/// Config.jamOpponentCount players of the level's board.
/// </summary>
public class JamMain : JamMenu
{
	/// <summary>
	/// The key HasSeen and DidSee share, so the intro popup comes up only on the first level
	/// clicked for this profile.
	/// </summary>
	private const string multiOpponentIntro = "MultiOpponentIntroPopup";

	[SerializeField] private UILabel lblRoundName;
	[SerializeField] private UILabel lblTime;
	[SerializeField] private JamMainLevelButton levelButtonTemplate;
	[SerializeField] private LeaderboardSummary leaderboardSummary;

	/// <summary>
	/// Set by ShowRound; Update skips the time label while it is still null.
	/// </summary>
	private JamRound round;
	private CachedEvent cachedEvent;
	/// <summary>
	/// Starts empty so the first ShowRound has no old buttons to destroy.
	/// </summary>
	private JamMainLevelButton[] levelButtons = new JamMainLevelButton[0];
	/// <summary>
	/// Non-null only while a round refresh is waiting for its reply.
	/// </summary>
	private FileCacheListener roundListener;
	private FileCacheListener opponentsListener;
	private CachedMultipleHighscores opponents;
	private TrackDownloader trackDownloader;
	private ReplayDownloader replayDownloader = new ReplayDownloader();

	protected override void Start()
	{
		base.Start();
		CachedJamRound cachedJamRound = TurboNet.instance.jamManager.cachedJamRound;
		ShowRound(cachedJamRound.Get());
		// Fetched again on entry, so counts such as the premium rounds left are the server's.
		roundListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
			// Clearing the field stops Update from polling a finished listener; a failed or
			// unchanged reply keeps the round already shown.
			roundListener = null;
			if (status == FileCacheStatus.Success && fileStatus == FileCacheFileStatus.Updated) {
				ShowRound(cachedJamRound.Get());
			}
		});
		cachedJamRound.MarkOutOfDate();
		cachedJamRound.RefreshNow(roundListener);
	}

	private void ShowRound(JamRound round)
	{
		this.round = round;
		lblRoundName.text = round.name;
		// The round number is cast to int to fit the stored preference.
		GamePrefs.lastEnteredJamRound = (int)round.roundNumber;
		cachedEvent = GetEvent(round, true);
		SetupEvent(cachedEvent, false);
		leaderboardSummary.Refresh(round.boardId);

		// Old buttons are destroyed first, so a redraw after the refresh replaces the rows rather
		// than stacking a second set.
		for (int i = 0; i < levelButtons.Length; i++) {
			Destroy(levelButtons[i].gameObject);
		}
		levelButtons = new JamMainLevelButton[round.levels.Length];
		// Taken once per redraw: outside the OPEN phase every level button is disabled, and it
		// stays so until ShowRound runs again, even if the phase changes.
		bool open = round.GetPhaseFromCurrentTime() == JamRound.Phase.OPEN;
		for (int i = 0; i < round.levels.Length; i++) {
			JamRound.Level level = round.levels[i];
			JamMainLevelButton button = GameObjectTools.Instantiate<JamMainLevelButton>(levelButtonTemplate.gameObject);
			button.name = "Level" + i;
			GameObjectTools.AddChild(levelButtonTemplate.transform.parent, button.transform);
			// Rows go downwards from the template's parent origin, e.g. with heightAndMargins 80
			// the third level (i = 2) sits at y = -160.
			button.transform.localPosition = new Vector3(0, -i * button.heightAndMargins, 0);
			// Activated explicitly, because a clone made on a later redraw copies a template that
			// has already been hidden.
			button.gameObject.SetActive(true);
			// A score above zero counts as raced and shows the flag; zero shows the disabled flag.
			bool raced = level.GetScore() > 0;
			button.sprFlag.gameObject.SetActive(raced);
			button.sprDisabledFlag.gameObject.SetActive(!raced);
			button.lblBestScore.text = level.GetScoreText();
			button.lblButtonText.text = level.name;
			button.btnButtonImage.isEnabled = open;
			button.menuButton.GetComponent<UIButton>().isEnabled = open;
			// Every MenuButton of the row carries the level index as argument 0, which
			// OnClickLevel and OnClickLevelLeaderboard parse back into round.levels.
			foreach (MenuButton menuButton in button.GetComponentsInChildren<MenuButton>(true)) {
				menuButton.SetArgument(0, i.ToString());
			}
			levelButtons[i] = button;
		}
		levelButtonTemplate.gameObject.SetActive(false);
	}

	private void OnClickLevel(MenuButton.ClickEvent e)
	{
		JamRound.Level level = round.levels[int.Parse(e.arguments[0])];
		// Racing needs the round's premium or the debug switch; without either, only the nag
		// teaser opens.
		if (!round.hasPremium && !DebugSettings.instance.premiumEnabled) {
			PopupSystem.instance.Push("PremiumJamNagTeaser");
		} else if (PrivateProfile.instance.HasSeen(multiOpponentIntro)) {
			DownloadTrackAndRace(level.CreateTrackDescriptor());
		} else {
			// Marked seen before the popup shows, so closing it without OK still keeps it from
			// appearing again.
			PrivateProfile.instance.DidSee(multiOpponentIntro);
			MultiOpponentIntroPopup.Show().onClickOK = () => DownloadTrackAndRace(level.CreateTrackDescriptor());
		}
	}

	private void DownloadTrackAndRace(TrackDescriptor track)
	{
		// A level that already has its track file races at once, with no popup and no download.
		if (track.jamLevel.hasTrackFile) {
			Race(track);
			return;
		}
		// Closing the activity popup clears trackDownloader, so Update stops polling that
		// download.
		ActivityPopup.Show("Downloading track...", delegate(ActivityPopup popup) {
			trackDownloader = null;
		});
		trackDownloader = new TrackDownloader();
		// Success and failure both pop the activity popup first and clear the field before racing
		// or alerting.
		trackDownloader.DownloadTrack(track, delegate() {
			PopupSystem.instance.Pop();
			trackDownloader = null;
			Race(track);
		}, delegate(string errorMessage) {
			PopupSystem.instance.Pop();
			trackDownloader = null;
			Alert.ShowError("Couldn't download track.\nPlease check your Internet connection.", errorMessage, Alert.Type.Ok);
		});
	}

	/// <summary>The board's players next to your time (all of them, by a missing time) as opponents.</summary>
	private void Race(TrackDescriptor track)
	{
		string boardId = track.boardId.id;
		// Asks for Config.jamOpponentCount scores of the level's board, with 0 as the last
		// argument.
		opponents = TurboNet.instance.jamManager.GetCachedMultipleHighscore(boardId, Config.instance.jamOpponentCount, 0);
		// The listener acts on any outcome: a null result gives no profiles, and the race then
		// starts against the player's own best alone.
		opponentsListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
			opponentsListener = null;
			MultipleHighscores scores = opponents.Get();
			// Better scores come first, then worse ones, e.g. 3 better and 2 worse give 5 profiles
			// and isPlayingMultiplePeople is true.
			Profile[] profiles = scores == null ? new Profile[0] : scores.betterScores.Concat(scores.worseScores).Select(s => s.ToProfile()).ToArray();
			GameSystemSettings settings = new GameSystemSettings();
			settings.evnt = cachedEvent == null ? null : cachedEvent.Get();
			settings.isPlayingMultiplePeople = profiles.Length > 1;
			if (profiles.Length == 0) {
				settings.isPlayingAgainstMyself = true;
				GameSystem.StartLevel(GameSystem.GameMode.Jam, track, settings, new OpponentDetails[0]);
			} else {
				replayDownloader.DownloadAndPlayReplays(track, boardId, profiles, settings);
			}
		});
		// Marked out of date before the refresh, as the round is in Start.
		opponents.MarkOutOfDate();
		opponents.RefreshNow(opponentsListener);
	}

	private void OnClickLevelLeaderboard(MenuButton.ClickEvent e)
	{
		JamRound.Level level = round.levels[int.Parse(e.arguments[0])];
		// The menu is made, initialised with the level's track and the round's event, and only
		// then pushed.
		TrackLeaderboard leaderboard = MenuSystem.instance.CreateMenu<TrackLeaderboard>("TrackLeaderboard");
		leaderboard.Init(level.CreateTrackDescriptor(), false, true, cachedEvent);
		MenuSystem.instance.Push(leaderboard);
	}

	private void OnClickRoundLeaderboard()
	{
		TrackLeaderboard leaderboard = MenuSystem.instance.CreateMenu<TrackLeaderboard>("TrackLeaderboard");
		leaderboard.InitCombined(round.boardId, round.name);
		MenuSystem.instance.Push(leaderboard);
	}

	private void OnClickPremium()
	{
		PopupSystem.instance.Push("PremiumJamNagTeaser");
	}

	private void OnClickProfile()
	{
		MenuSystem.instance.Push("JamProfile");
	}

	protected override void Update()
	{
		base.Update();
		if (round != null) {
			// Refreshed every frame so the round's time text keeps counting.
			lblTime.text = round.GetJamTimeText(true);
		}
		if (roundListener != null) {
			roundListener.Poll();
		}
		if (opponentsListener != null) {
			opponentsListener.Poll();
		}
		if (trackDownloader != null) {
			trackDownloader.Poll();
		}
		// Polled even when no download is running, since its request has no field to clear.
		replayDownloader.Poll();
	}
}
