/*
 * Runs a menu screen that shows leaderboards for one track or a combined jam board, across five
 * tabs: world, division, national, regional and friend. Init builds one panel per tab from a
 * template, lays out the tab toggles and usually opens the remembered tab. ShowLeaderboard first
 * fills a panel from cached offline data, then stores a pending fetch in leaderboardUpdater, which
 * LateUpdate polls; the success and failure callbacks fill the panel and mark it in
 * updatedLeaderboards. Clicking an entry turns the button arguments into a Profile, downloads a
 * jam track if needed, and hands off to LeaderboardPanel.WatchOrPlay. Init must run before OnEnter
 * or any tab change, because it creates the arrays they index.
 */
using System;
using UnityEngine;
using Drasania.Net;

public class TrackLeaderboard : Menu {
	/// <summary>
	/// These values index leaderboards, updatedLeaderboards and leftToggleButtons alike.
	/// GetSelectedBoardId and UpdateFilterLabel switch on the raw numbers, so renumbering here
	/// means changing those cases too.
	/// </summary>
	public static class LeaderboardIndex {
		public const int World = 0;
		public const int Division = 1;
		public const int National = 2;
		public const int Regional = 3;
		public const int Friend = 4;
	}
	/// <summary>
	/// Static, so it outlives this screen. It is written only when a track is started from the
	/// board, and OpenLeaderboard reads it when no rocket choice is passed.
	/// </summary>
	private static bool lastUsedRocketFilter;
	/// <summary>
	/// -1 means no tab has been chosen yet, and GetLastUsedLeaderboard then falls back to a default
	/// tab.
	/// </summary>
	private static int lastUsedLeaderboardIndexFilter = -1;
	private ReplayDownloader replayDownloader = new ReplayDownloader();
	/// <summary>
	/// -1 means no tab is shown, so ShowLeaderboard's same-tab early return can never skip the
	/// first open.
	/// </summary>
	private int currentLeaderboardIndex = -1;

	[SerializeField]
	private UILabel trackLabel;
	[SerializeField]
	private UILabel filterLabel;
	[SerializeField]
	private LeaderboardPanel leaderboardPanelTemplate;
	[SerializeField]
	private GameObject connectPanel;
	[SerializeField]
	private BackgroundActivityIndicator activityIndicator;
	[SerializeField]
	private GameObject tabs;
	[SerializeField]
	private UIToggle worldToggle;
	[SerializeField]
	private UIToggle divisionToggle;
	[SerializeField]
	private UIToggle nationalToggle;
	[SerializeField]
	private UIToggle regionalToggle;
	[SerializeField]
	private UIToggle friendsToggle;
	[SerializeField]
	private UIToggle rocketToggle;
	[SerializeField]
	private MenuButton exitToMenuButton;
	[SerializeField]
	private MenuButton restartButton;
	[SerializeField]
	private MenuButton refreshButton;
	[SerializeField]
	private MenuButton continueButton;
	[SerializeField]
	private UILabel lblDivisionNumber;
	
	private bool isShowingConnectPanel;
	private bool isShowingTabs;
	private LeaderboardPanel[] leaderboards;
	/// <summary>
	/// One flag per tab. It is true once a fresh first page has been fetched;
	/// RequireRefreshOnAllLeaderboards and RefreshLeaderboard clear it to force a refetch.
	/// </summary>
	private bool[] updatedLeaderboards;
	private LeaderboardPanel friendLeaderboardPanel;
	[RestoreFromStash]
	private TrackDescriptor track;
	[RestoreFromStash]
	private BoardId boardId;
	[RestoreFromStash]
	private string boardName;
	private TrackDownloader trackDownloader;
	
	/// <summary>
	/// The fetch currently in flight. While it is non-null, load-more requests are ignored; each
	/// callback and each tab switch resets it to null.
	/// </summary>
	private Pollable leaderboardUpdater;
	private TurboNetLoginFlow login;
	/// <summary>
	/// Seconds LateUpdate waits before polling leaderboardUpdater. OnClickRetryConnection sets it
	/// to 1.
	/// </summary>
	private float delayLeaderboardUpdate;
	/// <summary>
	/// Set in Start. OnToggleLeaderboard and OnToggleRockets use it to ignore toggle events raised
	/// before Start.
	/// </summary>
	private bool started;
	[RestoreFromStash]
	private bool useRockets;
	[RestoreFromStash]
	private bool isJam;
	[RestoreFromStash]
	private bool enablePlay;
	[RestoreFromStash]
	private CachedEvent cachedEvent;
	private bool isRaceResults;
	// Hotkeys act only after both keys have been seen released on this screen.
	private bool hotkeysReleased;
	
	/// <summary>
	/// Used only to build the division board id. It is set only for jam boards with a logged-in
	/// user, and otherwise stays 0.
	/// </summary>
	private int divisionNumber;
	private string divisionName;
	/// <summary>
	/// Captured once in Awake so Init always shrinks from the base size. Repeated calls therefore
	/// don't shrink the label again and again.
	/// </summary>
	private int lblDivisionNumberFontSize;
	private UIToggle[] leftToggleButtons;
	private AuthenticatedClient deleteClient;
	
	private void Awake() {
		lblDivisionNumberFontSize = lblDivisionNumber.fontSize;
	}
	
	/// <summary>
	/// With no track, the combined path uses InitCombined's default isJam of true. Either path
	/// passes isRaceResults false, so the restored screen opens a tab at once.
	/// </summary>
	public override void StashRestore() {
		if (track == null) {
			InitCombined(boardId, boardName);
		} else {
			bool isRaceResults = false;
			Init(track, isRaceResults, enablePlay, cachedEvent);
		}
	}

	/// <summary>
	/// Clearing track is what makes Init choose the JamCombined panel type. Play stays enabled and
	/// no event is attached.
	/// </summary>
	public void InitCombined(BoardId boardId, string boardName, bool isJam = true) {
		this.track = null;
		this.boardId = boardId;
		this.boardName = boardName;
		Init(isJam, false, true, null);
	}

	/// <summary>
	/// Takes the board id, the title and the jam flag from the track, so track must not be null.
	/// </summary>
	public void Init(TrackDescriptor track, bool isRaceResults, bool enablePlay=true, CachedEvent cachedEvent=null) {
		this.track = track;
		this.boardId = track.boardId;
		this.boardName = track.name;
		Init(track.isJamTrack, isRaceResults, enablePlay, cachedEvent);
	}

	/// <summary>
	/// Builds the screen's state. The template panel is destroyed at the end, so this can run only
	/// once per instance; a second call would find leaderboardPanelTemplate null.
	/// </summary>
	private void Init(bool isJam, bool isRaceResults, bool enablePlay=true, CachedEvent cachedEvent=null) {
		this.isJam = isJam;
		this.enablePlay = enablePlay;
		this.cachedEvent = cachedEvent;
		this.isRaceResults = isRaceResults;
		
		trackLabel.text = boardName;

		// The exit, restart and continue buttons appear only when the screen follows a finished
		// race.
		exitToMenuButton.gameObject.SetActive(isRaceResults);
		restartButton.gameObject.SetActive(isRaceResults);
		continueButton.gameObject.SetActive(isRaceResults);

		// Read after this.isJam is set above, because the fallback choice in
		// GetLastUsedLeaderboard depends on it.
		int lastUsedIndex = GetLastUsedLeaderboard();
		currentLeaderboardIndex = -1;
		activityIndicator.gameObject.SetActive(false);
		leaderboards = new LeaderboardPanel[5];
		leaderboards[0] = GameObjectTools.Instantiate<LeaderboardPanel>(leaderboardPanelTemplate.gameObject);
		leaderboards[1] = GameObjectTools.Instantiate<LeaderboardPanel>(leaderboardPanelTemplate.gameObject);
		leaderboards[2] = GameObjectTools.Instantiate<LeaderboardPanel>(leaderboardPanelTemplate.gameObject);
		leaderboards[3] = GameObjectTools.Instantiate<LeaderboardPanel>(leaderboardPanelTemplate.gameObject);
		leaderboards[4] = GameObjectTools.Instantiate<LeaderboardPanel>(leaderboardPanelTemplate.gameObject);
		leaderboards[0].name = "World";
		leaderboards[1].name = "Division";
		leaderboards[2].name = "National";
		leaderboards[3].name = "Regional";
		leaderboards[4].name = "Friend";
		for (int i = 0; i < leaderboards.Length; i++) {
			leaderboards[i].Init();
		}
		// The friend panel is also kept in its own field, because the friend callbacks and the
		// login flow address it directly.
		friendLeaderboardPanel = leaderboards[4];
		updatedLeaderboards = new bool[leaderboards.Length];
		// The panel type comes from two inputs: a jam with no track gives JamCombined, a jam track
		// gives Jam, and anything else gives Career.
		LeaderboardPanel.Type leaderboardType;
		if (isJam) {
			if (track == null) {
				leaderboardType = LeaderboardPanel.Type.JamCombined;
			} else {
				leaderboardType = LeaderboardPanel.Type.Jam;
			}
		} else {
			leaderboardType = LeaderboardPanel.Type.Career;
		}
		for (int i = 0; i < leaderboards.Length; i++) {
			leaderboards[i].type = leaderboardType;
			leaderboards[i].enablePlay = enablePlay;
			// Each copy is moved under the template's parent before the template is destroyed.
			// Only the remembered tab starts active.
			GameObjectTools.AddChild(leaderboardPanelTemplate.transform.parent, leaderboards[i].transform);
			leaderboards[i].SetLeaderboardActive((i == lastUsedIndex), true);
		}
		GameObject.DestroyImmediate(leaderboardPanelTemplate.gameObject);
		leaderboardPanelTemplate = null;
		
		// Kept in the same order as LeaderboardIndex, so OpenLeaderboard can select a toggle by
		// tab index.
		this.leftToggleButtons = new UIToggle[5];
		this.leftToggleButtons[0] = worldToggle;
		this.leftToggleButtons[1] = divisionToggle;
		this.leftToggleButtons[2] = nationalToggle;
		this.leftToggleButtons[3] = regionalToggle;
		this.leftToggleButtons[4] = friendsToggle;
		
		PositionLeftToggleButtons();
		
		// The font size drops by 10 for two-digit divisions. For example, division 7 keeps the
		// base size, while division 12 uses the base size minus 10.
		if (isJam && TurboNet.instance.user != null) {
			JamDivision division = TurboNet.instance.jamManager.jamDivision;
			divisionNumber = division.division;
			divisionName = division.name;
			this.lblDivisionNumber.text = string.Format("{0}", division.division);
			this.lblDivisionNumber.fontSize = division.division < 10 ? lblDivisionNumberFontSize : lblDivisionNumberFontSize - 10;
		}
		
		// Caches the panels' real active state, so the same-state early returns in
		// ShowConnectPanel and ShowTabs compare against what is on screen.
		isShowingConnectPanel = connectPanel.activeSelf;
		isShowingTabs = tabs.activeSelf;
		
		// Jam boards hide the rocket filter and never ask for login. Career boards show the
		// connect panel without animation when authentication is not intact.
		if (isJam) {
			rocketToggle.gameObject.SetActive(false);
			ShowLogin(false, false);
		} else {
			ShowLogin(!TurboNet.instance.IsAuthenticationIntact(), false);
		}
		
		// For race results, no tab is opened or fetched here. The public OpenLeaderboard or
		// OpenPreviousLeaderboard can do that later.
		if (!isRaceResults) {
			OpenLeaderboard(lastUsedIndex, useRockets);
		}
	}

	/// <summary>
	/// Needs leftToggleButtons to be filled and PublicProfile.GetMe to return a profile. Visible
	/// toggles are stacked downward, 105 units apart; for example, a career board with no nation or
	/// region puts World at 0 and Friends at -105.
	/// </summary>
	private void PositionLeftToggleButtons() {
		PublicProfile me = PublicProfile.GetMe();
		Nation targetNation =  me.nation;
		Region targetRegion = me.region;
		
		divisionToggle.gameObject.SetActive(isJam);
		nationalToggle.gameObject.SetActive(targetNation != null);
		regionalToggle.gameObject.SetActive(targetRegion != null);
		
		int yPos = 0;
		for (int i = 0; i < leftToggleButtons.Length; i++) {
			if (!leftToggleButtons[i].gameObject.activeSelf) {
				continue;
			}
			leftToggleButtons[i].transform.localPosition = new Vector3(0, yPos, 0);
			yPos -= 105;
		}
	}
	
	public void OpenPreviousLeaderboard(bool? useRockets=null) {
		int index = GetLastUsedLeaderboard();
		OpenLeaderboard(index, useRockets);
	}

	/// <summary>
	/// A null useRockets falls back to the static filter. If the rocket choice changed, every tab
	/// is marked stale and the tab is refetched; otherwise ShowLeaderboard does nothing when the
	/// tab is already current.
	/// </summary>
	public void OpenLeaderboard(int index, bool? useRockets = null) {
		
		bool value = (useRockets.HasValue ? useRockets.Value : lastUsedRocketFilter);
		
		if (this.useRockets != value) {
			this.useRockets = value;
			// The index is set first because RefreshLeaderboard reads currentLeaderboardIndex.
			this.currentLeaderboardIndex = index;
			RequireRefreshOnAllLeaderboards();
			RefreshLeaderboard();
		} else {
			ShowLeaderboard(index);
		}
		
		// The toggles are synced after the tab is shown. A toggle event for the tab already shown
		// hits ShowLeaderboard's early return.
		leftToggleButtons[index].value = true;
		this.rocketToggle.value = value;
	}

	/// <summary>
	/// The tabs and the connect panel are always switched in opposite directions.
	/// </summary>
	public void ShowLogin(bool showLogin, bool animate=true) {
		ShowTabs(!showLogin, animate);
		ShowConnectPanel(showLogin, animate);
	}

	/// <summary>
	/// Adjusts the remembered tab to one that can be shown. Signed out, the result is always
	/// Friend. Signed in with no history, it is World for jam and Friend for career. A stored
	/// Division on a career board gives Friend, and a stored National or Regional without a nation
	/// or region gives World.
	/// </summary>
	public int GetLastUsedLeaderboard() {
		int index = lastUsedLeaderboardIndexFilter;
		if (TurboNet.instance.IsAuthenticated()) {
			if (index < 0) {
				return isJam ? LeaderboardIndex.World : LeaderboardIndex.Friend;
			} else {
				PublicProfile me = PublicProfile.GetMe();
				Nation targetNation =  me.nation;
				Region targetRegion=  me.region;
				if (index == LeaderboardIndex.Division && !isJam) {
					return LeaderboardIndex.Friend;
				}
				if (index == LeaderboardIndex.National && targetNation == null) {
					return LeaderboardIndex.World;
				}
				if (index == LeaderboardIndex.Regional && targetRegion == null) {
					return LeaderboardIndex.World;
				}
				return index;
			}
		} else {
			return LeaderboardIndex.Friend;
		}
	}
	
	protected override void Start() {
		base.Start();
		this.started = true;
	}

	/// <summary>
	/// Resets the hotkey latch, so keys already held on entry don't fire. The tab already on screen
	/// keeps its content, because ShowLeaderboard returns early for it; other tabs refetch when
	/// switched to.
	/// </summary>
	public override void OnEnter() {
		hotkeysReleased = false;
		RequireRefreshOnAllLeaderboards();
		if (cachedEvent != null) {
			EventManager eventManager = TurboNet.instance.eventManager;
			// Uses the cached event's "jam_background" texture as the menu background.
			MenuSystem.instance.ChangeBackground(eventManager.GetTexture(cachedEvent.Get(), "jam_background"));
		}
	}
	
	private void RequireRefreshOnAllLeaderboards() {
		for (int i = 0; i < updatedLeaderboards.Length; i++) {
			updatedLeaderboards[i] = false;
		}
	}

	private void OnClickRefresh() {
		RefreshLeaderboard();
	}

	/// <summary>
	/// The friend panel is hidden while the login flow runs, and LateUpdate polls that flow. The
	/// same handler is passed for both failure callbacks.
	/// </summary>
	private void OnClickConnect() {
		ShowConnectPanel(false);
		friendLeaderboardPanel.SetLeaderboardActive(false, false);
		string origin = isRaceResults ? "race_results" : (isJam ? "jam_leaderboard" : "time_attack");
		login = new TurboNetLoginFlow(this.gameObject, origin, OnConnectSuccess, OnConnectFailure, OnConnectFailure);
		login.Start();
	}

	/// <summary>
	/// The toggles are laid out again because the profile may now have a nation or region. The
	/// current tab is then refetched.
	/// </summary>
	private void OnConnectSuccess() {
		login = null;
		PositionLeftToggleButtons();
		ShowTabs(true);
		RefreshLeaderboard();
	}

	private void OnConnectFailure() {
		login = null;
		ShowConnectPanel(true);
		friendLeaderboardPanel.SetLeaderboardActive(true, false);
	}

	/// <summary>
	/// The refresh button is hidden while the indicator shows, so a manual refresh can't start
	/// during a fetch.
	/// </summary>
	private void ShowActivityIndicator(bool show) {
		refreshButton.gameObject.SetActive(!show);
		activityIndicator.Show(show);
	}

	/// <summary>
	/// Does nothing if the panel is already in the requested state. An animated hide deactivates
	/// the panel only when the PopOut animation completes.
	/// </summary>
	private void ShowConnectPanel(bool show, bool animate = true) {
		if (show == isShowingConnectPanel) {
			return;
		}
		this.isShowingConnectPanel = show;
		if (show) {
			this.connectPanel.SetActive(true);
			if (animate) {
				MenuAnimation.PlayAnimations(this.connectPanel, MenuAnimation.Direction.PushIn, 0);
			}
		} else {
			if (animate) {
				MenuAnimation.PlayAnimations(this.connectPanel, MenuAnimation.Direction.PopOut, 0, new EventDelegate(() => {
					this.connectPanel.SetActive(false);
				}));
			} else {
				this.connectPanel.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Mirrors ShowConnectPanel, with the same no-op and deferred-hide rules.
	/// </summary>
	private void ShowTabs(bool show, bool animate = true) {
		if (show == isShowingTabs) {
			return;
		}
		this.isShowingTabs = show;
		if (show) {
			this.tabs.SetActive(true);
			if (animate) {
				MenuAnimation.PlayAnimations(this.tabs, MenuAnimation.Direction.PushIn, 0);
			}
		} else {
			if (animate) {
				MenuAnimation.PlayAnimations(this.tabs, MenuAnimation.Direction.PopOut, 0, new EventDelegate(() => {
					this.tabs.SetActive(false);
				}));
			} else {
				this.tabs.SetActive(false);
			}
		}
	}

	//-----------------公共代码-----------------
	private void FetchFriendLeaderboardSuccess(Leaderboard board) {
		// The local score is found by the fetched board's own id. It is null when there are no
		// local scores, and the InsertMissingSelf call receives that null.
		ShowActivityIndicator(false);
		leaderboardUpdater = null;
		Drasania.Net.LocalScores.Score myScore = TurboNet.instance.GetLocalScores() != null ? TurboNet.instance.GetLocalScores().FindScore(board.boardId) : null;
		updatedLeaderboards[LeaderboardIndex.Friend] = true;
		friendLeaderboardPanel.Clear().InsertRemoteBoard(board).
		InsertMissingSelf(myScore).
		InsertMissingFacebookFriends().
		InsertTestData(20, 20).
		ShowFriendFinder(true).
		ApplyChanges();
		friendLeaderboardPanel.RestrictWithinBounds(false);
	}
	
	/// <summary>
	/// LoginAgain refetches the tab and brings back the connect panel, while Retry shows a retry
	/// row. Any other action leaves the panel unchanged.
	/// </summary>
	private void FetchFriendLeaderboardFailed(ResponseStatus status) {
		ShowActivityIndicator(false);
		leaderboardUpdater = null;
		switch (TurboNet.instance.HandleFailure(status)) {
		case FailureAction.LoginAgain:
			RefreshLeaderboard();
			ShowLogin(true);
			break;
		case FailureAction.Retry:
			friendLeaderboardPanel.ShowRetry(true);
			break;
		}
	}
	
	/// <summary>
	/// The panel is chosen by currentLeaderboardIndex when the callback runs. A tab switch nulls
	/// leaderboardUpdater, so LateUpdate stops polling an older fetch.
	/// </summary>
	private void GetFirstWorldLeaderboardPageSuccess(Leaderboard board) {
		leaderboardUpdater = null;
		ShowActivityIndicator(false);
		
		LeaderboardPanel panel = leaderboards[currentLeaderboardIndex];
		updatedLeaderboards[currentLeaderboardIndex] = true;
		panel.Clear().InsertRemoteBoard(board).ShowMessageIfEmpty(true).ApplyChanges();
		panel.RestrictWithinBounds(false);
	}

	/// <summary>
	/// Appends the next page to the rows already shown, without clearing them first.
	/// </summary>
	private void GetNextWorldLeaderboardPageSuccess(Leaderboard board) {
		leaderboardUpdater = null;
		ShowActivityIndicator(false);
		
		LeaderboardPanel panel = leaderboards[currentLeaderboardIndex];
		panel.InsertRemoteBoard(board).ApplyChanges(false);
		panel.RestrictWithinBounds(false);
	}
	
	/// <summary>
	/// When a new login is needed, the screen falls back to the Friend tab with the connect panel.
	/// </summary>
	private void GetWorldLeaderboardPageFailed(ResponseStatus status) {
		leaderboardUpdater = null;
		ShowActivityIndicator(false);

		int index = currentLeaderboardIndex;
		LeaderboardPanel panel = leaderboards[index];
		switch (TurboNet.instance.HandleFailure(status)) {
		case FailureAction.LoginAgain:
			ShowLeaderboard(LeaderboardIndex.Friend);
			ShowLogin(true);
			break;
		case FailureAction.Retry:
			panel.ShowRetry(true);
			break;
		}
	}
	
	//-----------------公共代码-----------------
	private void TryJam(MenuButton.ClickEvent e, GameSystemSettings settings) {
		// Jam play needs a premium round or the debug premium flag; otherwise a teaser popup is
		// pushed.
		JamRound jamRound = TurboNet.instance.jamManager.jamRound;
		if ((jamRound != null && jamRound.hasPremium) || DebugSettings.instance.premiumEnabled) {
			StartTrack(e, settings);
		} else {
			PopupSystem.instance.Push("PremiumJamNagTeaser");
		}
	}
	
	/// <summary>
	/// Differs from OnClickWatch only in isWatchingReplay.
	/// </summary>
	private void OnClickPlay(MenuButton.ClickEvent e) {
		GameSystemSettings settings = new GameSystemSettings();
		settings.isWatchingReplay = false;
		settings.evnt = cachedEvent == null ? null : cachedEvent.Get();
		if (isJam) {
			TryJam(e, settings);
		} else {
			StartTrack(e, settings);
		}
	}

	private void OnClickWatch(MenuButton.ClickEvent e) {
		GameSystemSettings settings = new GameSystemSettings();
		settings.isWatchingReplay = true;
		settings.evnt = cachedEvent == null ? null : cachedEvent.Get();

		if (isJam) {
			TryJam(e, settings);
		} else {
			StartTrack(e, settings);
		}
	}
	
	private void OnClickDeleteHighscore(MenuButton.ClickEvent e) {
	}

	/// <summary>
	/// The button arguments are laid out as: 0 user id, 2 nickname, 3 item type name, 4 whether a
	/// score exists, 5 score, 6 to 8 social ids, 9 friend flag. Index 1 is not read. When
	/// arguments[4] is "False", the score is null and arguments[5] is never parsed.
	/// </summary>
	private void StartTrack(MenuButton.ClickEvent e, GameSystemSettings settings) {
		string userId = e.arguments[0];
		string name = e.arguments[2];
		LeaderboardItem.ItemType type = (LeaderboardItem.ItemType) Enum.Parse(typeof(LeaderboardItem.ItemType), e.arguments[3]);
		long? score = bool.Parse(e.arguments[4]) ? long.Parse(e.arguments[5]) : (long?) null;
		string facebookId = e.arguments[6];
		string twitterId = e.arguments[7];
		string twitterHandle = e.arguments[8];
		bool isFriend = bool.Parse(e.arguments[9]);
		if (string.IsNullOrEmpty(name)) {
			if (type == LeaderboardItem.ItemType.Me) {
				name = "Yourself";
			} else {
				name = "<Missing Nickname>";
			}
		}
		Profile profile = new Profile();
		profile.userId           = userId;
		profile.name             = name;
		profile.facebookId       = facebookId;
		profile.twitterId        = twitterId;
		profile.twitterHandle    = twitterHandle;
		profile.isFriend         = isFriend;

		// Remembered statically, so the next screen reopens with the same rocket filter.
		lastUsedRocketFilter = useRockets;
		settings.isPlayingOnLeaderboard = true;
		settings.isPlayingNationOrRegion = currentLeaderboardIndex == LeaderboardIndex.National || currentLeaderboardIndex == LeaderboardIndex.Regional;
		settings.leaderboardName = GetLeaderboardName(currentLeaderboardIndex);
		DownloadTrackAndWatchOrPlay(track, profile, type, score, settings);	
	}
	
	/// <summary>
	/// The board id follows the current tab and the rocket filter. A jam track without a local file
	/// is downloaded first; closing the progress popup drops the downloader, so LateUpdate stops
	/// polling it.
	/// </summary>
	private void DownloadTrackAndWatchOrPlay(TrackDescriptor track, Profile profile, LeaderboardItem.ItemType type, long? score, GameSystemSettings settings) {
		string boardId = GetSelectedBoardId();
		Debug.Log((settings.isWatchingReplay ? "Watch replay " : "Play against ") + profile.name + " [" + profile.userId + "] on " + boardId);
		if (track.isJamTrack && !track.jamLevel.hasTrackFile) {
			ActivityPopup.Show("Downloading track...", delegate(ActivityPopup popup) {
				trackDownloader = null;
			});
			trackDownloader = new TrackDownloader();
			trackDownloader.DownloadTrack(track, delegate() {
				PopupSystem.instance.Pop();
				trackDownloader = null;
				WatchOrPlay(track, boardId, profile, type, score, settings);
			}, delegate(string errorMessage) {
				PopupSystem.instance.Pop();
				trackDownloader = null;
				Alert.ShowError("Couldn't download track.\nPlease check your Internet connection.", errorMessage, Alert.Type.Ok);
			});
		} else {
			WatchOrPlay(track, boardId, profile, type, score, settings);
		}
	}

	private void WatchOrPlay(TrackDescriptor track, string boardId, Profile profile, LeaderboardItem.ItemType type, long? score, GameSystemSettings settings) {
		LeaderboardPanel.WatchOrPlay(replayDownloader, track, boardId, profile, type, score, settings);
	}
	
	/// <summary>
	/// Acts only on a toggle turning on, so the event from the previously selected toggle turning
	/// off is ignored.
	/// </summary>
	public void OnToggleLeaderboard() {
		if (started && UIToggle.current.value) {
			if (UIToggle.current == worldToggle) {
				ShowLeaderboard(LeaderboardIndex.World);
			} else if (UIToggle.current == divisionToggle) {
				ShowLeaderboard(LeaderboardIndex.Division);
			} else if (UIToggle.current == nationalToggle) {
				ShowLeaderboard(LeaderboardIndex.National);
			} else if (UIToggle.current == regionalToggle) {
				ShowLeaderboard(LeaderboardIndex.Regional);
			} else if (UIToggle.current == friendsToggle) {
				ShowLeaderboard(LeaderboardIndex.Friend);
			} else {
				Debug.LogError("Toggled to unknown leaderboard.");
			}
		}
	}
	
	/// <summary>
	/// Resetting currentLeaderboardIndex to -1 defeats ShowLeaderboard's same-tab early return.
	/// Clearing the tab's flag forces a network fetch. The panel scrolls to the top both before and
	/// after it is refilled.
	/// </summary>
	private void RefreshLeaderboard() {
		int index = currentLeaderboardIndex;
		currentLeaderboardIndex = -1;
		
		updatedLeaderboards[index] = false;
		
		leaderboards[index].ScrollToTopInstant();
		
		ShowLeaderboard(index);
		
		leaderboards[index].ScrollToTopInstant();
    }
	
	/// <summary>
	/// Sets currentLeaderboardIndex before GetSelectedBoardId runs, because that method switches on
	/// it. Any pending fetch is dropped.
	/// </summary>
	private void ShowLeaderboard(int index) {
		if (index == currentLeaderboardIndex) {
			return;
		}
		
		currentLeaderboardIndex = index;
		lastUsedLeaderboardIndexFilter = index;
		LeaderboardPanel leaderboardPanel = leaderboards[index];
		leaderboardUpdater = null;
		string boardId = GetSelectedBoardId();
		switch (index) {
		case LeaderboardIndex.World:
		case LeaderboardIndex.Division:
		case LeaderboardIndex.National:
		case LeaderboardIndex.Regional:
			// A tab that was already fetched is shown as it stands.
			if (updatedLeaderboards[index]) {
				ShowActivityIndicator(false);
			} else {
				// First World page //////////////////////////////////////////
				LeaderboardManager leaderboardManager = TurboNet.instance.leaderboardManager;
				// Get returns cached data, which is shown at once. The empty message appears only
				// if that data was actually fetched.
				Cached<Leaderboard> leaderboard = leaderboardManager.FetchWorldLeaderboard(boardId);
				leaderboard.onUpdate = GetFirstWorldLeaderboardPageSuccess;
				leaderboard.onFail = GetWorldLeaderboardPageFailed;
				leaderboardUpdater = leaderboard;
				// Offline
				Leaderboard firstOfflinePage = leaderboard.Get();
				leaderboardPanel.Clear().InsertRemoteBoard(firstOfflinePage).
				ShowMessageIfEmpty(firstOfflinePage.isFetched).
					ApplyChanges();
				// The closure captures this tab's index and panel. Requests are ignored while a
				// retry row shows or a fetch is pending, and a stale tab is refetched from the
				// first page. A null cursor means no more pages, except in the debug infinite
				// mode, which nulls the cursor and requests anyway.
				leaderboardPanel.onLoadMoreRequest = delegate(Leaderboard lb) {
					if (leaderboardPanel.isShowingRetry || leaderboardUpdater != null) {
						return;
					}
					if (updatedLeaderboards[index]) {
						if (DebugSettings.instance.infiniteLeaderboards) {
							lb.cursor = null;
						}
						if (lb.cursor != null || DebugSettings.instance.infiniteLeaderboards) {
							leaderboardPanel.ShowRetry(false);
							// Next World page /////////////////////////////////
							leaderboard = leaderboardManager.FetchNextLeaderboard(lb);
							leaderboard.onUpdate = GetNextWorldLeaderboardPageSuccess;
							leaderboard.onFail = GetWorldLeaderboardPageFailed;
							leaderboardUpdater = leaderboard;
							ShowActivityIndicator(true);
						} else {
							// Nothing more to load
						}
					} else {
						RefreshLeaderboard();
					}
				};
				ShowActivityIndicator(true);
			}
			break;
		// While the connect panel shows, nothing is fetched and only the local own score is
		// listed.
		case LeaderboardIndex.Friend:
			TurboNet turboNet = TurboNet.instance;
            Drasania.Net.LocalScores.Score myScore = turboNet.GetLocalScores() != null ? turboNet.GetLocalScores().FindScore(boardId) : null;
			if (!isShowingConnectPanel) {
				if (updatedLeaderboards[index]) {
					ShowActivityIndicator(false);
				} else {
					Cached<Leaderboard> friendLeaderboard = turboNet.leaderboardManager.FetchFriendLeaderboard(boardId);
					friendLeaderboard.onUpdate = FetchFriendLeaderboardSuccess;
					friendLeaderboard.onFail = FetchFriendLeaderboardFailed;
					leaderboardUpdater = friendLeaderboard;
					// Offline
					Leaderboard firstOfflinePage = friendLeaderboard.Get();
					friendLeaderboardPanel.Clear().InsertRemoteBoard(firstOfflinePage).
					InsertMissingSelf(myScore).
						InsertMissingFacebookFriends().
						InsertTestData(20, 20).
						ShowNotPlayedYet(firstOfflinePage.isFetched).
						ShowFriendFinder(true).
						ApplyChanges();
					ShowActivityIndicator(true);
				}
			} else {
				friendLeaderboardPanel.Clear().InsertMissingSelf(myScore).ApplyChanges();
			}
			break;
		}
		// Exactly one panel is left active: the chosen one.
		for (int i = 0; i < leaderboards.Length; i++) {
			leaderboards[i].SetLeaderboardActive((i == index), false);
		}
		UpdateFilterLabel();
	}
	
	/// <summary>
	/// Retry is hidden before load-more is re-run because onLoadMoreRequest ignores calls while
	/// retry shows. Friend and unknown tabs refetch instead, with a one-second delay before polling
	/// starts.
	/// </summary>
	private void OnClickRetryConnection() {
		if (TurboNet.instance.IsAuthenticated()) {
			int index = currentLeaderboardIndex;
			switch (index) {
			case LeaderboardIndex.World:
			case LeaderboardIndex.Division:
			case LeaderboardIndex.National:
			case LeaderboardIndex.Regional:
				LeaderboardPanel leaderboardPanel = leaderboards[index];
				leaderboardPanel.ShowRetry(false);
				leaderboardPanel.onLoadMoreRequest(leaderboardPanel.lastRemoteLeaderboard);
				break;
			default:
				RefreshLeaderboard();
				this.delayLeaderboardUpdate = 1.00f;
				break;
			}
		} else {
			ShowLeaderboard(LeaderboardIndex.Friend);
			RefreshLeaderboard();
			ShowLogin(true);
		}
	}
	
	/// <summary>
	/// The current tab is refetched when the popup closes.
	/// </summary>
	private void OnClickFindFriends() {
		PopupSystem popupSystem = PopupSystem.instance;
		FindFriend popup = popupSystem.CreatePopup<FindFriend>("FindFriend");
		popup.onClickClose = delegate() {
			RefreshLeaderboard();
		};
		popupSystem.Push(popup);
	}
	//-----------------公共代码-----------------
	
	protected override void DoBack() {
		// Back is disabled on race results, which leave through their own buttons.
		if (!isRaceResults) {
			base.DoBack();
		}
	}
	
	protected override void OnClickBack() {
		if (!isRaceResults) {
			ShowActivityIndicator(false);
			MenuSystem.instance.Pop();
		}
	}

	/// <summary>
	/// Each frame this polls every operation in flight. The leaderboard fetch waits until the delay
	/// has counted down.
	/// </summary>
	private void LateUpdate() {
		if (login != null) {
			login.Poll();
		}
		if (deleteClient != null) {
			deleteClient.Poll();
		}
		if (leaderboardUpdater != null) {
			// For example, a delay of 1.0 at 60 frames per second lasts about 60 frames, and the
			// value is clamped at 0.
			this.delayLeaderboardUpdate = Mathf.Max(this.delayLeaderboardUpdate - Time.deltaTime, 0);
			if (delayLeaderboardUpdate <= 0) {
				leaderboardUpdater.Poll();
			}
		}
		if (trackDownloader != null) {
			trackDownloader.Poll();
		}
		replayDownloader.Poll();
	}

	/// <summary>
	/// Only a real change counts. Before Start, the value is just stored; afterward, every tab is
	/// marked stale and the current one is refetched.
	/// </summary>
	public void OnToggleRockets() {
		if (useRockets != UIToggle.current.value) {
			useRockets = UIToggle.current.value;
			if (started) {
				RequireRefreshOnAllLeaderboards();
				RefreshLeaderboard();
			}
		}
	}

	/// <summary>
	/// Starts from the rocket variant when the filter is on. World, Friend and -1 use the plain id,
	/// while the other tabs derive an id from the division number or the profile's nation and
	/// region.
	/// </summary>
	private string GetSelectedBoardId() {
		BoardId selectedBoard = useRockets ? boardId.rocketId : boardId;
		PublicProfile me = PublicProfile.GetMe();
		Nation targetNation =  me.nation;
		Region targetRegion =  me.region;
		switch (currentLeaderboardIndex) {
		case 1:// LeaderboardIndex.Division:
			return selectedBoard.GetDivisionId(divisionNumber);
		case 2: // LeaderboardIndex.National:
			return selectedBoard.GetNationalId(targetNation);
		case 3: // LeaderboardIndex.Regional:
			return selectedBoard.GetRegionalId(targetNation, targetRegion);
		default:
			return selectedBoard.id;
		}
	}
	
	/// <summary>
	/// National and Regional read the profile's names. The switch has no default, so at -1 the
	/// label is left as it was.
	/// </summary>
	private void UpdateFilterLabel() {
		PublicProfile me = PublicProfile.GetMe();
		Nation targetNation =  me.nation;
		Region targetRegion =  me.region;
		//分别是xxx赛道的世界纪录，你的奖牌排名，你的国家排名，你的区域排名，你的好友排名
		switch (currentLeaderboardIndex) {
		    case 0://LeaderboardIndex.World: 
			filterLabel.text = TranlationStr.m_WorldRecord;
			break;
		    case 1: //LeaderboardIndex.Division:
			filterLabel.text = divisionName;
			break;
		    case 2: // LeaderboardIndex.National:
			filterLabel.text = targetNation.name;
			break;
		    case 3: // LeaderboardIndex.Regional:
			filterLabel.text = targetRegion.name;
			break;
		    case 4: // LeaderboardIndex.Friend:
			filterLabel.text = TranlationStr.m_YouFasterTime;
			break;
		}
	}

	/// <summary>
	/// Maps the current tab to the name stored in GameSystemSettings.leaderboardName; any index
	/// outside 0 to 4 gives "unknown".
	/// </summary>
	private string GetLeaderboardName(int index) {
		switch (currentLeaderboardIndex) {
		case LeaderboardIndex.World: 
			return "world";
		case LeaderboardIndex.Division:
			return "division";
		case LeaderboardIndex.National:
			return "national";
		case LeaderboardIndex.Regional:
			return "regional";
		case LeaderboardIndex.Friend:
			return "friend";
		default:
			return "unknown";
		}
	}

	private void OnClickTrackSelect() {
		RaceResults.ExitToMenu();
	}

	private void OnClickRestart() {
		RaceResults.RestartTrack();
	}

	/// <summary>
	/// The screen is deactivated before moving on to the next track.
	/// </summary>
	private void OnClickContinue() {
		gameObject.SetActive(false);
		RaceResults.ContinueToNextTrack();
	}

	/// <summary>
	/// Works as a hotkey latch. If Accelerate is still held when results appear, nothing fires
	/// until both keys are released; a later press of Restart restarts the track, or Accelerate
	/// continues, with Restart winning if both are pressed. Hotkeys are skipped while the menu is
	/// transitioning.
	/// </summary>
	protected override void Update() {
		if (isRaceResults && !MenuSystem.instance.IsTransitioning()) {
			bool restartHeld = Drasania.Input.GetButton("Restart");
			bool accelerateHeld = Drasania.Input.GetButton("Accelerate");
			if (!hotkeysReleased)
			{
				hotkeysReleased = !restartHeld && !accelerateHeld;
			}
			else if (restartHeld)
			{
				hotkeysReleased = false;
				OnClickRestart();
			}
			else if (accelerateHeld) {
				hotkeysReleased = false;
				OnClickContinue();
			}
		}
		base.Update();
	}

}
