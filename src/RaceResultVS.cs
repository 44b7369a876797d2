using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// Results menu for a race against one opponent or a ranked list of riders; each Init overload sets
/// up one of the two layouts.
/// </summary>
public class RaceResultVS : Menu
{
	/// <summary>
	/// Score object.
	/// </summary>
	public class Score
	{
		/// <summary>
		/// Null when the rider has no time; FormatTime then shows "N/A".
		/// </summary>
		public Nullable<float> time = new Nullable<float>();
		public string name;
		public Profile profile;
	}

	// Show Big track name.
	[SerializeField] UILabel lblBigTrackName = null;

	// Track name.
	[SerializeField] UILabel lblTrackName = null;

	// Your name.
	[SerializeField] UILabel lblYourName = null;

	// Your time.
	[SerializeField] UILabel lblYourTime = null;

	// Opponent name.
	[SerializeField] UILabel lblTheirName = null;

	// Opponent time.
	[SerializeField] UILabel lblTheirTime = null;

	// Input text.
	[SerializeField] UILabel lblInputText = null;

	// Result text.
	[SerializeField] UILabel lblResultText = null;

	// VS sign.
	[SerializeField] UISprite lblVs = null;

	// VS frame.
	[SerializeField] UISprite vsFrame = null;

	// Text Field
	[SerializeField] UIInput input = null;

	// Animations Node
	[SerializeField] GameObject buttonAnimations = null;

	// Menu buttons
	[SerializeField] MenuButton exitToMenuButton = null;
	[SerializeField] MenuButton restartButton = null;

	// Bike.
	[SerializeField] GameObject bike = null;

	[SerializeField] GameObject wonBackground = null;
	[SerializeField] GameObject lostBackground = null;

	// Tweet.
	BoxCollider tweetCollider = null;

	// Panel object.
	[SerializeField] GameObject panelObject = null;

	// score template
	[SerializeField] RaceResultVsScore scoreTemplate;

	// Jam node
	[SerializeField] GameObject eventNode = null;

	[SerializeField] Color color_1st;
	[SerializeField] Color color_2nd;
	[SerializeField] Color color_3rd;
	[SerializeField] Color color_4th;

	[SerializeField] Color field1;
	[SerializeField] Color field2;
	[SerializeField] Color fieldMe;


	/// <summary>
	/// Created only by the ranked-list Init; Update polls it only while it is non-null.
	/// </summary>
	ProfilePictureDownloader pictureGetter;

	// Prevent accidental twitter click!
	bool twitterButtonEnabled = false;

	// Hotkeys act only after both keys have been seen released on this screen.
	bool hotkeysReleased = false;

	/// <summary>
	/// Button animations stay hidden until Update sees the level finished, which also keeps the
	/// hotkey row out of view during intro animations.
	/// </summary>
	void Awake()
	{
		// Animations are disabled initially.
		buttonAnimations.SetActive(false);
	}

	/// <summary>
	/// Init the specified leftName, leftScore, rightName and rightScore.
	/// </summary>
	public void Init(
		string leftName, string leftScore, 
		string rightName, string rightScore,
		bool playingAgainstSelf, bool won)
	{
		// Unused here; weakInstance does not force the singleton to exist.
		LogicSystem logicSystem = MonoSingleton<LogicSystem>.weakInstance;

		bike.SetActive(won);
		wonBackground.SetActive(won);
		lostBackground.SetActive(!won);
		// The won and lost backgrounds are mutually exclusive, and the bike only shows on a win.
		lblResultText.text = won ? "获胜" : "你失败了";

		// Names.
		lblYourName.text = leftName;
		lblYourTime.text = leftScore;
		lblTheirName.text = rightName;
		lblTheirTime.text = rightScore;

		// Input text.
		lblInputText.text = string.Format("Say something to {0}!", rightName);
		// Forces NGUI to rebuild the label geometry after the text change.
		lblInputText.MarkAsChanged();

		lblTrackName.text = MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name;

		// If opponent name is empty, hide opponent time
		bool isHidden = String.IsNullOrEmpty(rightName);
		lblTheirName.gameObject.SetActive(!isHidden);
		lblTheirTime.gameObject.SetActive(!isHidden);
		lblVs.gameObject.SetActive(!isHidden);
		vsFrame.gameObject.SetActive(!isHidden);
		// The template row and big track name belong to the ranked layout only.
		scoreTemplate.gameObject.SetActive(false);
		lblBigTrackName.gameObject.SetActive(false);

		SetupSmacktalk();
	}

	/// <summary>
	/// scores must be ordered by rank, because the row index becomes the rank number and rank
	/// colour. indexOfMe of -1 highlights no row.
	/// </summary>
	public void Init(Score[] scores, int indexOfMe = -1)
	{
		// Enable bike
		bike.SetActive(true);

		// True only when the player is last and not also first, so a single-rider list still
		// counts as a win.
		bool d = indexOfMe == scores.Length - 1 && indexOfMe != 0 ;

		wonBackground.SetActive(!d);
		lostBackground.SetActive(d);


		// Hide unnecessary things.
		lblResultText.gameObject.SetActive(false);
		lblYourName.gameObject.SetActive(false);
		lblYourTime.gameObject.SetActive(false);
		lblTheirName.gameObject.SetActive(false);
		lblTheirTime.gameObject.SetActive(false);
		lblTheirName.gameObject.SetActive(false);
		lblTheirTime.gameObject.SetActive(false);
		lblVs.gameObject.SetActive(false);
		vsFrame.gameObject.SetActive(false);
		lblTrackName.gameObject.SetActive(false);

		pictureGetter = new ProfilePictureDownloader();

		// start the offset so the top element has an offset of 2 from the top
		float y = scoreTemplate.bg.height;
		int startOffset = 2;

		// Row 0 reuses the template itself, and later rows are clones. Once cloned, scoreTemplate
		// points at the newest clone, so the serialized reference no longer names the original
		// after this runs.
		for (int i = 0; i < scores.Length; ++i)
		{
			Score score = scores[i];

			if (i != 0)
			{
				// create a new item
				GameObject newItem = UnityEngine.Object.Instantiate(scoreTemplate.gameObject) as GameObject;
				GameObjectTools.AddChild(panelObject.transform, newItem.transform);
				RaceResultVsScore resultScore = newItem.GetComponent<RaceResultVsScore>();
				scoreTemplate = resultScore;
			}

            // The clone copies the template's active state, so each row is activated explicitly.
            scoreTemplate.gameObject.SetActive(true);

			scoreTemplate.rank.text = string.Format("{0}", i + 1);
			scoreTemplate.name.text = score.name;
			scoreTemplate.time.text = RaceTimeUtil.FormatTime(score.time, "N/A");

			// pos the obj
			scoreTemplate.offset.transform.localPosition = new Vector2(0.0f, (scores.Length - 1 - i - startOffset) * y);

			// optionally set the unique field for this item
			if(i == indexOfMe)
			{
				// The player's row gets its own background and dark text; other rows alternate
				// field1 and field2.
				scoreTemplate.bg.color = fieldMe;
				scoreTemplate.name.color = Color.black;
				scoreTemplate.time.color = Color.black;
			}
			else
			{
				scoreTemplate.bg.color = i % 2 == 0 ? field1 : field2;
				scoreTemplate.name.color = Color.white;
				scoreTemplate.time.color = Color.white;
			}

			// Ranks past third all share color_4th.
			if(i == 0)
			{
				scoreTemplate.rankBG.color = color_1st;	
			}
			else if(i == 1)
			{
				scoreTemplate.rankBG.color = color_2nd;
			}
			else if(i == 2)
			{
				scoreTemplate.rankBG.color = color_3rd;
			}
			else
			{
				scoreTemplate.rankBG.color = color_4th;
			}

			// profile pics
			UISprite picture = scoreTemplate.pic;
			// score.profile must be non-null here, or this throws.
			if(score.profile.hasPicture)
			{
				pictureGetter.Download(
					score.profile,
					(texture) => {
						// A null texture leaves the default picture in place.
						if (texture != null)
						{
							ProfilePictureDownloader.SetPicture(texture, picture);
						}
					},
					(msg) => {
							Debug.LogWarning(msg);
					});
			}
		}

		// Big name.
		lblBigTrackName.text = MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name;

		SetupSmacktalk();
	}
	
	/// <summary>
	/// The chat input is always hidden, so OnSubmit is not reached through it.
	/// </summary>
	void SetupSmacktalk()
	{
		input.gameObject.SetActive (false);
	}

	protected override void DoBack()
	{
	}

	void OnSubmit(string inputString)
	{
		Debug.Log("Says something: " + inputString);
	}

	protected override void Update()
	{
		base.Update();

		// poll the profile image downloader
		if(pictureGetter != null)
		{
			pictureGetter.Poll();
		}

		// The flag is set only after all touches lift, so a finger still down from the race cannot
		// count as a tap on this screen.
		if (!twitterButtonEnabled && UnityEngine.Input.touchCount == 0)
		{
			twitterButtonEnabled = true;
		}


		// Enable buttons when the last animation is completed
		if (MonoSingleton<GameSystem>.hasInstance &&
			MonoSingleton<LogicSystem>.instance.levelFinished &&
			!buttonAnimations.activeSelf)
		{
			buttonAnimations.SetActive(true);
			MenuAnimation.PlayAnimations(buttonAnimations, MenuAnimation.Direction.PushIn, 0, null);
		}

		// Hotkeys
		if (!MonoSingleton<MenuSystem>.instance.IsTransitioning())
		{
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
			else if (accelerateHeld)
			{
				hotkeysReleased = false;
				OnClickNext();
			}
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		// Allow button
		twitterButtonEnabled = false;
		hotkeysReleased = false;

		// setup the header logo if we are in jam
		if(MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Jam)
		{
			SetupEvent();
		}
	}

	/// <summary>
	/// Adds a tappable event logo under eventNode when the current event atlas has a "jam_logo"
	/// sprite; it does nothing without an atlas or sprite.
	/// </summary>
	void SetupEvent()
	{
		EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
		UIAtlas atlas = eventManager.GetCurrentAtlas();

		if(atlas == null) return;

		UISpriteData logodata = atlas.GetSprite("jam_logo");

		if(logodata != null)
		{
			GameObject logoObj = new GameObject("EventLogo");
			logoObj.layer = LayerMask.NameToLayer("Menu");
			logoObj.transform.parent = eventNode.transform;

			UISprite logoSprite = logoObj.AddComponent<UISprite>();
			logoSprite.atlas = atlas;
			logoSprite.spriteName = "jam_logo";

			logoSprite.MakePixelPerfect();

			// always draw on top of the the popup background
			logoSprite.depth = 5;

			logoSprite.pivot = UIWidget.Pivot.Bottom;
			// Scales the pixel-perfect size to the platform's menu scale before the collider is
			// sized from it.
			logoSprite.width = Platform.GetMenuWidgetSize(logoSprite.width);
			logoSprite.height = Platform.GetMenuWidgetSize(logoSprite.height);

			Drasania.Net.Event e = eventManager.cachedCurrentEvent.Get();

			if(e != null)
			{
				BoxCollider c = logoObj.AddComponent<BoxCollider>();
				c.isTrigger = true;
				// The pivot is Bottom, so the collider centre is raised half the height to cover
				// the sprite.
				c.center = new Vector3(0.0f, logoSprite.height * 0.5f, 0.0f);
				c.size = new Vector2(logoSprite.width, logoSprite.height);

				UIButton button = logoObj.AddComponent<UIButton>();

				// disabled/default (always hover) are white
				// down/pressed (make it red)
				button.defaultColor =button.disabledColor = button.hover = Color.white;
				button.pressed = EventConstants.eventLogoPressedColor;
				button.duration = 0.0f;

				// The URL is read at click time, and nothing opens if "jam_url" is missing or
				// empty.
				button.onClick.Add(new EventDelegate(() => {

					string url = null;
					e.texts.TryGetValue("jam_url", out url);

					if(!string.IsNullOrEmpty(url))
					{
						Application.OpenURL(url);
					}

				}));

				logoSprite.color = Color.white;

			}


			// move to the gOffset
			logoObj.transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Returns the keyed template plus " " and the "tail" entry if present. Any read error is
	/// logged and gives an empty string.
	/// </summary>
	string GetTweetTemplate(string key)
	{
		string directory = Paths.AppContentDataPath;

		string fileName = "tweetTemplates.json";
		string template = string.Empty;

		try
		{
			MutableDictionary dict = new MutableDictionary (System.IO.Path.Combine (directory, fileName));
			template = dict[key].WithDefault (template);

			// Tweet tail.
			String tailKey = "tail";
			if (dict.HasKey (tailKey))
			{
				template = template + " " + (string)dict [tailKey];
			}
		}
		catch(Exception ex)
		{
			Debug.LogException(ex);
		}

		return template;
	}

	//=================================================================
	// Twitter Stuff
	//=================================================================

	/// <summary>
	/// Gets the opponent name optionally with an @ if he has twitter.
	/// </summary>
	static string GetOpponentNameForTwitter(OpponentDetails opponent, bool opponentHasTwitter)
	{
		return opponentHasTwitter ? "@" + opponent.profile.twitterHandle : opponent.name;
	}

	string MakeAggregatedString(
		List<string> list,
		string prefix = "", 
		string suffix = "")
	{
		string result = "";

		for (int i = 0; i < list.Count; ++i)
		{
			// Joins with commas and " and " before the last item, e.g. [a,b,c] gives "a, b and c".
			if (i > 0 && i == list.Count - 1)
			{
				result += " and ";
			}
			else if (i > 0)
			{
				result += ", ";
			}

			result += prefix + list [i] + suffix;
		}

		return result;
	}

	string MakeTwitterFriendly(string text)
	{
		// Twitter only accepts letters and digits.

		StringBuilder builder = new StringBuilder();

		for (int i = 0; i < text.Count<char>(); ++i)
		{
			// Lowercases and keeps only letters and digits, so "Big Rider 2" becomes "bigrider2".
			char c = char.ToLower(text[i]);
			if (char.IsLetterOrDigit(c))
			{
				builder.Append(c);
			}
		}

		return builder.ToString();
	}

	///////////////////////////////////////////////////////////
	// Button actions:
	///////////////////////////////////////////////////////////

	void OnClickExitToMenu()
	{
		RaceResults.ExitToMenu();
	}

	void OnClickRestart()
	{
		RaceResults.RestartTrack();
	}

	void OnClickNext()
	{
		// weakInstance may be null outside a race, so each branch checks game first.
		GameSystem game = MonoSingleton<GameSystem>.weakInstance;
		if (game && game.gameMode == GameSystem.GameMode.Jam)
		{
			// For now, just send them all to main menu after beating a track
			RaceResults.ExitToMenu();
		}
		else if (game && game.gameMode == GameSystem.GameMode.Challenge)
		{
			// For now, just proceed directly back to the main menu until challenge results are ready to be specified
			if (game.opponents.Count() != 0) {
			} else {
				Debug.Log ("Exit to menu");
				SceneLoader.Load (
					Scenes.menuScene,
					() => {
						// Set up new menu to push.
						MonoSingleton<MenuSystem>.instance.Push (new string[]{
							"MainMenu",
							"PvPChallenges"
						});
					}
				);
			}
		}
		else
		{
			// for now, just pop off the top
			MonoSingleton<MenuSystem>.instance.Pop();
		}
	}

}

public class RaceResultVsScore : UnityEngine.MonoBehaviour
{
	public UILabel rank;
	public UISprite rankBG;
	public UILabel name;
	public UILabel time;
	public Transform offset;
	public UISprite bg;
	public UISprite pic;
}
