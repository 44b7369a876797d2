/*
 * Keeps the logged-in user and the network managers built for that user, as one scene-persistent
 * singleton. Init applies debug settings. Initialize runs once: it builds the request handler and
 * event manager, then loads the saved login and that user's local scores. ConnectUser either
 * installs a new user, merging the in-memory scores into the user's own score file, or merges into
 * the current user. DisconnectUser drops the per-user managers and deletes the saved login.
 * Managers are created lazily by their properties, and Update polls registered clients, the
 * request handler and, unless useLowResources is set, the managers, saving local scores whenever
 * they are dirty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Drasania.Net;

public sealed class TurboNet : MonoSingleton<TurboNet>
{

	/// <summary>
	/// Sent as the "version" field of every request envelope.
	/// </summary>
	public const string protocolVersion = "0.6";

	private const string twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
	private const string twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
	/// <summary>
	/// When true, Update still polls clients, trackChecker and requestHandler, but skips server
	/// time, every manager, auto-login, notifications and saving dirty scores.
	/// </summary>
	public bool useLowResources = false;

	LeaderboardManager m_leaderboardManager;
	JamManager m_jamManager;
	ChallengeManager m_challengeManager;
	FollowManager m_followManager;
	Followings m_followings;
	EventManager m_eventManager;
	GooglePlayAutoLogin googlePlayAutoLogin;
	LocalScores localScores;
	/// <summary>
	/// Guards Initialize so that repeated calls do not replace the request handler or reload the
	/// user.
	/// </summary>
	bool isInitialized = false;
	
	public delegate void HandleUserConnect();
	public delegate void UserConnectHandler(User user, HandleUserConnect onMerge, HandleUserConnect onReplace);

	public delegate void UserSuccessfullyLoggedInListener();
	public UserSuccessfullyLoggedInListener userLoggedInListener;

	public delegate void UserLoggedOutListener();
	public UserLoggedOutListener userLoggedOutListener;
	
	Drasania.Net.FailureSolver failureSolver;
	Drasania.Net.TNRequestHandler requestHandler;

	
	public Drasania.Net.PowerUserNotification powerUserNotification;
	public string game { get { return "madskillsmotocross2-release"; }}
	public string gameVersion { get { return Game.version; }}
	public string platform { get { return "android"; }}
	public string facebookAppId { get { return "YOUR_FACEBOOK_APP_ID"; }}
	public User user { get; private set; }
	public Drasania.Net.DummyFriendManager gameCenterFriendManager { get; private set; }
	public Drasania.Net.DummyFriendManager googlePlayFriendManager { get; set; }

	
	public string TurbonetUrl { get { return TNRequestHandler.turbonetUrl; } }
	/// <summary>
	/// All saved login and social files live in this folder; DisconnectUser deletes only the login
	/// file.
	/// </summary>
	string storedUserDir { get { 
		return Path.Combine(Paths.DocumentsPath, "TurboNetLogin"); 
	} }
	string storedUserFile { get { return Path.Combine(storedUserDir, "user.login"); } }
	string followManagerFile { get { return Path.Combine(storedUserDir, "follow_manager.json"); } }
	string followingsFile { get { return Path.Combine(storedUserDir, "followings.json"); } }
	string googlePlayFriendsFile { get { return Path.Combine(storedUserDir, "googleplay_friends.json"); } }

	#region Initialisations

	/// <summary>
	/// Overwritten from DebugSettings in Init, so the serialized value holds only until Init runs.
	/// </summary>
	[SerializeField]
	bool pollingEnabled = true;


	/// <summary>
	/// The URL is replaced only when the debug setting is non-empty; DontDestroyOnLoad keeps the
	/// singleton and its managers alive across scene loads.
	/// </summary>
	protected override void Init()
	{
		pollingEnabled = DebugSettings.instance.turboNetPollingEnabled;
	
		if (!string.IsNullOrEmpty(DebugSettings.instance.turbonetUrl))
			TNRequestHandler.turbonetUrl = DebugSettings.instance.turbonetUrl;
		
		failureSolver = new FailureSolver();
		
		DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// The request handler is created before LoadUserData, and the user must be loaded before the
	/// manager getters run, since they return null without one.
	/// </summary>
	public void Initialize()
	{
		if (isInitialized) return;
		
		requestHandler = new TNRequestHandler(game, gameVersion, platform, protocolVersion, null, null);
		EnsureEventManagerExists();
		LoadUserData();
		isInitialized = true;
	}
	/// <summary>
	/// Without autoLogin, user stays null and the offline scores file is loaded. With a saved user,
	/// the public profile is filled and the user-bound managers are created. Google Play auto-login
	/// starts only if the saved user holds those credentials.
	/// </summary>
	void LoadUserData()
	{
		if (DebugSettings.instance.autoLogin)
			user = User.Load(storedUserFile);
		
		localScores = LoadLocalScores(GetLocalScoresFilename(user));
		
		if (user != null)
		{
			Debug.Log("TurboNet userId="+user.userId+" name="+user.name);
			
			var profile = PublicProfile.GetMe();
			profile.CopyFromUser(user);
				
			EnsureChallengeManagerExists();
			EnsureJamManagerExists();
			EnsureLeaderboardManagerExists();

			if (user.IsLoggedIn<GooglePlayCredentials>())
			{
				googlePlayAutoLogin = new GooglePlayAutoLogin();
				googlePlayAutoLogin.Login(user, googlePlayFriendsFile);
			}
		}
	}
	#endregion

	#region Login & Logout

	/// <summary>
	/// Only called with a non-null user and after LoadUserData has set localScores. Scores held in
	/// memory, such as offline ones, are merged into those stored for this user, tagged with the
	/// profile nation, and saved under the user's own file. The login is saved before listeners are
	/// told.
	/// </summary>
	void SetUser(User user)
	{
		this.user = user;
		followManager.user = user;
		followings.user = user;

		var scoresFilename = GetLocalScoresFilename(user);
		var storedScores = LoadLocalScores(scoresFilename);

		localScores.Merge(storedScores);
		UpdateLocalScoresWithNation();
		SaveLocalScores(localScores, scoresFilename);

		user.Save(storedUserFile);
		if (userLoggedInListener != null)
			userLoggedInListener();
	}

	public void ConnectUser(User user)
	{
		if (user == null) return;
		
		// Cases: if no user is set, the user is installed; the same userId merges into the current
		// user; a different userId while one is logged in disconnects the current user and returns
		// early, which skips the FailureSolver reset and the analytics update.
		bool haveLoggedInUsers = this.user != null;
		bool loggingInDifferntUser = this.user == null || this.user.userId != user.userId;
		
		if (loggingInDifferntUser && haveLoggedInUsers) 
		{
			Debug.LogError("another user tried to login without the last one logging out, smells fishy");
			DisconnectUser();
			return;
		}
		else if (haveLoggedInUsers) 
		{
			// this branch hits when TurboNet.ConnectUser is called more than once without DisconnectUser
			this.user.MergeIn(user);
			SelectUserName();
			this.user.Save(storedUserFile);
			if (userLoggedInListener != null)
				userLoggedInListener();
		}
		else 
		{
			SetUser(user);
		}
		
		failureSolver = new FailureSolver();

		GameAnalytics.UpdateLoginStatus(this.user);
	}
	
	/// <summary>
	/// The event manager, local scores and any running Google Play auto-login survive logout; only
	/// the user-bound managers are cleared. A failed file delete is logged and logout still
	/// completes.
	/// </summary>
	public void DisconnectUser()
	{
		if (user == null) 
		{
			Debug.LogWarning("User already logged out");
			return;
		}

		Debug.Log("Disconnect "+user.name+" userId="+user.userId+".");
		//clear state for next user

		m_jamManager = null;
		m_leaderboardManager = null;
		m_challengeManager = null;
		m_followManager = null;
		m_followings = null;

		user = null;
		try 
		{
			File.Delete(storedUserFile);
		}
		catch (System.Exception e) 
		{
			Debug.LogException(e);
		}
		if (userLoggedOutListener != null)
			userLoggedOutListener();
	}
	
	public void IsConnected(string facebookId, string twitterId, string email, System.Action<string> onSuccess, System.Action<ResponseStatus, string> onFailed)
	{
		IDictionary<string, object> data = new Dictionary<string, object>();
		data["facebookId"] = facebookId;
		data["twitterId"] = twitterId;
		data["email"] = email;
		
		requestHandler.SendRequest("isconnected", data, (responseData, success, status) => {
			if (!success)
			{
				if (onFailed != null) onFailed(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
				return;
			}
			
			// The callback gets null when the server reply has no "userId".
			if (onSuccess != null) onSuccess(responseData.GetValue<string>("userId", null));
		});
	}
	
	public void IsUsernameAvailable(string username, bool suggestAlternatives, System.Action<string, bool> onSuccess, System.Action<ResponseStatus, string> onFailed)
	{
		IDictionary<string, object> data = new Dictionary<string, object>();
		data["username"] = username;
		data["suggestAlternatives"] = suggestAlternatives;
		
		requestHandler.SendRequest("isusernameavailable", data, (responseData, success, status) => {
			if (!success)
			{
				if (onFailed != null) onFailed(status, responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!"));
				return;
			}
			
			if (onSuccess != null) 
				onSuccess(responseData.GetValue<string>("username", null), responseData.GetRequiredValue<bool>("available"));
		});
	}
	
	public bool IsAuthenticated()
	{
		return user != null;
	}
	
	/// <summary>
	/// Stricter than IsAuthenticated, because it also needs a username and a nation on the player's
	/// public profile.
	/// </summary>
	public bool IsAuthenticationIntact()
	{
		var profile = PublicProfile.GetMe();
		return user != null && user.username != null && profile.nation != null;
	}

	/// <summary>
	/// Used by the manager getters, so reading a manager without a user logs an error and yields
	/// null.
	/// </summary>
	private bool HasNoUser()
	{
		var hasNoUser = user == null;
		if (hasNoUser) Debug.LogError("TurboNet user not set. Call TurboNet.Connect first.");
		return hasNoUser;
	}
	
	#endregion
	
	#region Network communication

	public Client InstantiateClient()
	{
		return new Client(game, gameVersion, platform, protocolVersion);
	}

	public AuthenticatedClient InstantiateAuthenticatedClient()
	{
		return InstantiateAuthenticatedClient(user);
	}
	
	public AuthenticatedClient InstantiateAuthenticatedClient(User user)
	{
		// The client shares this object's follow manager, which the getter creates if needed.
		return new AuthenticatedClient(game, gameVersion, platform, protocolVersion, user) { followManager = followManager };
	}
	
	/// <summary>
	/// Every client in this list is polled on each Update. List semantics allow duplicates, so a
	/// client added twice is polled twice per frame until it is removed twice.
	/// </summary>
	List<Client> handledClients = new List<Client>();

	public void PollClient(Client client)
	{
		handledClients.Add(client);
	}
	
	public void StopPollingClient(Client client)
	{
		handledClients.Remove(client);
	}
	
	#endregion

	#region Managers
	
	public LeaderboardManager leaderboardManager
	{
		get {
			if (HasNoUser()) return null;
			
			if (m_leaderboardManager == null) 
			{
				// Built with the current localScores object; SetLocalScores later keeps this
				// reference in sync.
				m_leaderboardManager = new LeaderboardManager(game, gameVersion, platform, protocolVersion, user, GetLocalScores());
				m_leaderboardManager.followManager = followManager;
			}

			return m_leaderboardManager;
		}
	}

	/// <summary>
	/// Forces creation through the getter; without a user the getter logs an error and the field
	/// stays null.
	/// </summary>
	public void EnsureLeaderboardManagerExists()
	{
		if (m_leaderboardManager == null)
		{
			m_leaderboardManager = leaderboardManager;
		}
	}

	public EventManager eventManager
	{
		get
		{
			if (m_eventManager == null)
			{
				// Unlike the other managers this one needs no user, which is why Initialize can
				// create it before any login.
				m_eventManager = new EventManager(EventConstants.atlasTextures, EventConstants.standaloneTextures);
			}
			
			return m_eventManager;
		}
	}
	
	public void EnsureEventManagerExists()
	{
		if (m_eventManager == null)
		{
			m_eventManager = eventManager;
		}
	}

	public JamManager jamManager
	{
		get 
		{
			if (HasNoUser()) return null;
			
			if (m_jamManager == null)
			{
				m_jamManager = new JamManager(game, platform, protocolVersion, user);
			}
			
			return m_jamManager;
		}
	}
	
	public void EnsureJamManagerExists()
	{
		if (m_jamManager == null)
		{
			m_jamManager = jamManager;
		}
	}

	public ChallengeManager challengeManager
	{
		get 
		{
			if (HasNoUser()) return null;
			
			if (m_challengeManager == null)
			{
				m_challengeManager = new ChallengeManager(game, platform, protocolVersion, user);
			}
			
			return m_challengeManager;
		}
	}
	
	public void EnsureChallengeManagerExists()
	{
		if (m_challengeManager == null)
		{
			m_challengeManager = challengeManager;
		}
	}
	
	
	/// <summary>
	/// Needs no user, so it may be created with a null user; SetUser assigns the user later. An
	/// existing leaderboard manager is relinked to the new instance.
	/// </summary>
	public FollowManager followManager
	{
		get 
		{
			if (m_followManager == null)
			{
				m_followManager = new FollowManager(followManagerFile);
				m_followManager.user = user;
				if (m_leaderboardManager != null)
					m_leaderboardManager.followManager = m_followManager;
			}
			
			return m_followManager;
		}
	}
	
	public Followings followings
	{
		get
		{
			// Reading followings also creates followManager if it does not exist yet.
			if (m_followings == null)
				m_followings = new Followings(user, followManager, followingsFile);

			return m_followings;
		}
	}

	#endregion

	#region Local Scores

	void UpdateLocalScoresWithNation()
	{
		var profile = PublicProfile.GetMe();
		var nation = profile.nation;
		var region = profile.region;
	
		UpdateLocalScoresWithNation(localScores, nation, region);
	}
	
	/// <summary>
	/// For each score, the first board id is the base board and the rest are checked. National and
	/// regional boards that do not match the current nation and region are removed. If a matching
	/// board is missing, the current one is added, the nation properties are rewritten, and the
	/// score is marked as not uploaded. For example, base "Track" with a stale nation board becomes
	/// base plus the new national board named "Track" + " " + nation.name.
	/// </summary>
	internal static void UpdateLocalScoresWithNation(LocalScores localScores, Nation nation, Region region)
	{
		foreach (var score in localScores)
		{
			bool hasNation = nation != null;
			bool hasRegion = region != null;
			bool foundNation = !hasNation; // if profile has no nation there is no need to update
			bool foundRegion = !hasRegion;
			
			var parsed = new BoardId(score.boardIds[0]);
			string name = score.boardNames[0];
			string nationalId = hasNation ? parsed.GetNationalId(nation) : null;
			string regionalId = hasRegion ? parsed.GetRegionalId(nation, region) : null;
			
			// The index advances only when nothing is removed, because RemoveAt shifts the next
			// entry into slot i; boardIds and boardNames are removed together to stay parallel.
			for (int i = 1; i < score.boardIds.Count; )
			{
				var parsedId = new BoardId(score.boardIds[i]);
				bool removedBoard = false;
				
				if (parsedId.IsNation())
				{
					if (parsedId.id == nationalId)
					{
						foundNation = true;
					}
					else
					{
						foundNation = false;
						removedBoard = true;
					}
				}
				else if (parsedId.IsRegion())
				{
					if (parsedId.id == regionalId)
					{
						foundRegion = true;
					}
					else
					{
						foundRegion = false;
						removedBoard = true;
					}
				}
				
				if (!removedBoard)
				{
					i++;
				}
				else
				{
					score.boardIds.RemoveAt(i);
					score.boardNames.RemoveAt(i);
				}
			}
			
			// Scores that already match leave their properties and uploaded flag untouched.
			if (foundNation && foundRegion) continue;
			
			score.properties = score.properties ?? new Dictionary<string, string>();
			
			SetNationProperties(score.properties, nation, region);

			if (hasNation && !foundNation)
			{
				score.boardIds.Add(nationalId);
				score.boardNames.Add(name + " " + nation.name);
			}
			
			if (hasRegion && !foundRegion)
			{
				score.boardIds.Add(regionalId);
				score.boardNames.Add(name + " " + region.name);
			}
			
			score.uploaded = false;
		}
	}
	
	/// <summary>
	/// A null nation or region removes its key instead of storing null, so stale values do not stay
	/// behind.
	/// </summary>
	public static void SetNationProperties(Dictionary<string, string> properties, Nation nation, Region region)
	{
		if (nation == null) properties.Remove("nation");
		else properties["nation"] = nation.id;
	 
		if (region == null) properties.Remove("region");
		else properties["region"] = region.id;
	}
	
	/// <summary>
	/// For example, user "42" gives LocalScores/42.msm2, or 42.json with raw files, and no user
	/// gives offline.msm2. The folder is created if it is missing.
	/// </summary>
	string GetLocalScoresFilename(User user)
	{
		string filename;
		if (user == null)
		{
			filename = DebugSettings.instance.useRawUserFiles ? "offline.json" : "offline.msm2";
		}
		else
		{
			filename = user.userId + (DebugSettings.instance.useRawUserFiles ? ".json" : ".msm2");
		}
		
		var directory = Path.Combine(Paths.DocumentsPath, "LocalScores");
		Directory.CreateDirectory(directory);
		return Path.Combine(directory, filename);
	}

	/// <summary>
	/// Never returns null: a missing, unreadable or corrupt file yields an empty LocalScores, and
	/// errors are only logged.
	/// </summary>
	LocalScores LoadLocalScores(string path)
	{
		LocalScores localScores = null;
		
		if (File.Exists(path))
		{
			try
			{
				if (DebugSettings.instance.useRawUserFiles)
				{
					using (var stream = File.OpenRead(path))
					{
						localScores = LocalScores.Load(stream);
					}
				}
				else
				{
					using (var memory = new MemoryStream())
					{
						// The zipped format stores the scores as a single entry named "data", the
						// same name SaveLocalScores packs under.
						ZipUtil.UnpackFile("data", File.OpenRead(path), memory);
						// The stream is rewound because unpacking leaves the position at the end.
						memory.Seek(0, SeekOrigin.Begin);
						localScores = LocalScores.Load(memory);
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
			
			if (localScores == null)
			{
				Debug.LogError("Couldn't load local scores.");
			}
		}
		
		if (localScores == null)
		{
			localScores = new LocalScores();
		}

		return localScores;
	}
	
	void SaveLocalScores(LocalScores scores, string path)
	{
		try
		{
			if (DebugSettings.instance.useRawUserFiles)
			{
				// AtomicFileWriter is used for both formats, and any exception is logged rather
				// than rethrown, so a failed save does not interrupt the caller.
				using (var stream = AtomicFileWriter.Open(path))
				{
					scores.Save(stream);
				}
			}
			else
			{
				using (var memory = new MemoryStream())
				{
					scores.Save(memory);
					// The serialized scores are rewound so that packing reads them from the start.
					memory.Seek(0, SeekOrigin.Begin);

					using (var stream = AtomicFileWriter.Open(path))
					{
						ZipUtil.PackFile("data", memory, stream);
					}
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	public LocalScores GetLocalScores()
	{
		return localScores;
	}
	
	/// <summary>
	/// The leaderboard manager gets the same object, so both keep working on one set of scores.
	/// </summary>
	public void SetLocalScores(LocalScores localScores)
	{
		this.localScores = localScores;
		if (m_leaderboardManager != null)
			m_leaderboardManager.localScores = localScores;
	}
	
	public void AddScore(IList<string> boardIds, IList<string> boardNames, string blobFilePath, long score, long? secondaryScore=null, IList<string> playedUserIds=null, Dictionary<string, string> properties=null, bool saveToDisk=true)
	{
		if (IsAuthenticated())
		{
			leaderboardManager.AddScore(boardIds, boardNames, blobFilePath, score, secondaryScore, playedUserIds, properties);
		}
		else
		{
			localScores.AddScore(boardIds, boardNames, blobFilePath, score, secondaryScore, playedUserIds, properties);
		}
		
		// With saveToDisk false, the scores are written later by Update once localScores reports
		// itself dirty, as long as useLowResources is off.
		if (saveToDisk)
		{
			SaveScores();
		}
	}

	public void SaveScores()
	{
		// The target file follows the current user, so scores saved after logout go to the offline
		// file.
		var scoresFilename = GetLocalScoresFilename(user);
		SaveLocalScores(localScores, scoresFilename);
	}

	#endregion

	public bool IsLoggedIn<T>() where T : class, Credentials
	{
		return user != null && user.IsLoggedIn<T>();
	}

	#region FailureSolver

	public FailureAction HandleFacebookFailure(ResponseStatus status)
	{
		return failureSolver.HandleFacebookFailure(status);
	}

	public FailureAction HandleTwitterFailure(ResponseStatus status)
	{
		return failureSolver.HandleTwitterFailure(status);
	}
	
	public FailureAction HandleTwitterFailure(string error, int? errorCode)
	{
		return failureSolver.HandleTwitterFailure(error, errorCode);
	}
	
	public FailureAction HandleFailure(ResponseStatus status)
	{
		return failureSolver.HandleFailure(status);
	}

	public FailureAction HandleFailure()
	{
		return failureSolver.HandleFailure();
	}

	#endregion

	public bool LogOut<T>() where T : class, Credentials
	{
		return user != null && user.LogOut<T>();
	}

	void SelectUserName()
	{
		if (user == null) return;
	}
	
	void TryDeleteCachedUserNetworkData<T>() where T : class, Credentials
	{
	}

	/// <summary>
	/// Only credentials of type T are dropped; the user object stays set and is saved again with
	/// the remaining credentials.
	/// </summary>
	public void LogOutHard<T>() where T : class, Credentials
	{
		if (user == null) return;
		
		this.LogOut<T>();
		
		TryDeleteCachedUserNetworkData<T>();
		user.Save(storedUserFile);
	}

	#region Polling
	
	/// <summary>
	/// Forwarded only when the event manager already exists; no manager is created here.
	/// </summary>
	public void OnLoadNewScene()
	{
		if(m_eventManager != null)
			m_eventManager.OnLoadNewScene();
	}
	
	void Update()
	{	
		// A for loop over Count is used, so the client list is read afresh on each step of the
		// loop.
		for (int i = 0; i < handledClients.Count; ++i)
		{
			var tnrestClient = handledClients[i];
			tnrestClient.Poll();
		}

		// poll TrackChecker
		if (trackChecker != null) 
		{
			trackChecker.Poll();
		}

		//Poll TurboNet
		if (requestHandler != null)
		{
			requestHandler.Poll();
		}
		
		if(!useLowResources)
		{	
			TimeUtil.PollServerTime();
			
			if (m_leaderboardManager != null)
			{
				m_leaderboardManager.Poll();
			}
			
			if (m_jamManager != null)
			{
				m_jamManager.Poll();
			}
			
			if (m_challengeManager != null)
			{
				m_challengeManager.Poll();
			}
			
			if (m_eventManager != null)
			{
				m_eventManager.Poll();
			}
			
			if (m_followManager != null)
			{
				m_followManager.Poll();
			}
			if (m_followings != null)
			{
				m_followings.Poll();
			}
			if (googlePlayAutoLogin != null)
			{
				googlePlayAutoLogin.Poll();
				// The auto-login is dropped once finished so it is not polled again.
				if (googlePlayAutoLogin.IsDone())
					googlePlayAutoLogin = null;
			}

			if(powerUserNotification != null)
			{
				powerUserNotification.Poll();
				// The notification is released after it has sent its email, which ends its
				// polling.
				if(powerUserNotification.didSendEmail)
				{
					powerUserNotification = null;
				}
			}
		
			// Checked every frame, so any change that marks the scores dirty is written to the
			// current user's file.
			if (localScores != null && localScores.isDirty)
			{
				SaveScores();
			}
		}
	}

	#endregion
	
	/// <summary>
	/// Polled on every Update, even when useLowResources is set.
	/// </summary>
	public TrackChecker trackChecker = new TrackChecker();
}
