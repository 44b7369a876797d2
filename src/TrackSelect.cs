/*
 * Builds the track select menu for the current division and starts the chosen track. Start creates
 * a title object for each track and SetTrackButton attaches it to the scene button slot given by
 * trackNumber. That call sets the lock, aced, finished, bonus and leaderboard icons and stores the
 * TrackDescriptor on the button. Awake staggers the button animations in a four-column grid. A
 * click, or DoNextMenu's automatic pick, goes through ClickTrack. ClickTrack opens the leaderboard
 * in ReplayAttack, starts the level in Career, and shows a popup for a locked bonus track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

public class TrackSelect : Menu
{
    [SerializeField]
    private int            trackButtonTitleDepth;
    [SerializeField]
    private GameObject     trackButtonPrefab;
    [SerializeField]
    private GameObject     bonusButtonPrefab;

    /// <summary>
    /// Both arrays have 12 slots indexed by track number; an index of 12 or more throws.
    /// </summary>
    private Transform[]    trackButtonTransforms = new Transform[trackButtonCount];
    private bool[]         aced                = new bool[trackButtonCount];

    private const int trackButtonCount = 12;

    // Given a track index (0...11) and a track title prefab, create a new track button.
    public void SetTrackButton(int index, GameObject title, TrackDescriptor trackDesc)
    {
        Transform trackButtonTransform = transform.Find("TrackButtons/Item" + index + "/Button" + index);
        if (trackButtonTransform == null)
        {
            Debug.LogError("Button not found: Item" + index);
            return;
        }
        trackButtonTransforms[index] = trackButtonTransform;

        // These are the various parts of the track button
        UILabel label               = title.GetComponentInChildren<UILabel>();
        label.text                  = trackDesc.name;
        // Titles of locked tracks are hidden; the lock sprite is shown instead.
        title.SetActive(trackDesc.unlocked);
        // The title is reparented under the button with its local transform reset, so it sits at
        // the button's origin.
        title.transform.parent      = trackButtonTransform;
        title.transform.localPosition = Vector3.zero;
        title.transform.localRotation = Quaternion.identity;
        title.transform.localScale    = Vector3.one;
        // The aced flag is kept so that a later bonus button can show which preceding tracks were
        // aced.
        aced[index] = trackDesc.aced;

        GameObject acedBikeIcon       = trackButtonTransform.Find("Icons/Aced").gameObject;
        UISprite acedBikeIconDisabled = trackButtonTransform.Find("Icons/Aced Disabled").GetComponent<UISprite>();
        GameObject finishLineIcon       = trackButtonTransform.Find("Icons/Finished").gameObject;
        UISprite finishLineIconDisabled = trackButtonTransform.Find("Icons/Finished Disabled").GetComponent<UISprite>();

        // True for every normal track and for unlocked bonus tracks. Each icon is shown either lit
        // or in its disabled form, never both.
        if ((trackDesc.bonusTrack && trackDesc.unlocked) || !trackDesc.bonusTrack)
        {
            acedBikeIcon.SetActive(trackDesc.unlocked && trackDesc.aced);
            acedBikeIconDisabled.enabled = !acedBikeIcon.activeSelf;
            finishLineIcon.SetActive(trackDesc.unlocked && trackDesc.completed);
            finishLineIconDisabled.enabled = !finishLineIcon.activeSelf;
            if ( trackDesc.bonusTrack )
            {
                // An unlocked bonus track hides its three-slot requirement display.
                trackButtonTransform.Find("Bonus").gameObject.SetActive(false);
            }
        }
        else
        {
            // No aced bike, no finish line for locked bonus tracks
            acedBikeIcon.SetActive(false);
            acedBikeIconDisabled.enabled = false;
            finishLineIcon.SetActive(false);
            finishLineIconDisabled.enabled = false;

            // A locked bonus track shows the aced state of the three slots before it. For index 7
            // these are aced[4], aced[5] and aced[6]. Those slots must be filled by earlier
            // SetTrackButton calls, and the index must be at least 3.
            GameObject bonusAcedBikeIcon 		= trackButtonTransform.Find("Bonus/1").gameObject;
            UISprite   bonusAcedBikeIconDisabled = trackButtonTransform.Find("Bonus/1 Disabled").GetComponent<UISprite>();
            bonusAcedBikeIcon.SetActive(aced[index-3]);
            bonusAcedBikeIconDisabled.enabled = !bonusAcedBikeIcon.activeSelf;

            bonusAcedBikeIcon 					= trackButtonTransform.Find("Bonus/2").gameObject;
            bonusAcedBikeIconDisabled 			= trackButtonTransform.Find("Bonus/2 Disabled").GetComponent<UISprite>();
            bonusAcedBikeIcon.SetActive(aced[index-2]);
            bonusAcedBikeIconDisabled.enabled = !bonusAcedBikeIcon.activeSelf;

            bonusAcedBikeIcon 					= trackButtonTransform.Find("Bonus/3").gameObject;
            bonusAcedBikeIconDisabled 			= trackButtonTransform.Find("Bonus/3 Disabled").GetComponent<UISprite>();
            bonusAcedBikeIcon.SetActive(aced[index-1]);
            bonusAcedBikeIconDisabled.enabled = !bonusAcedBikeIcon.activeSelf;
        }

        UISprite leaderboardIcon = trackButtonTransform.Find("Icons/Leaderboard").GetComponent<UISprite>();
        // ReplayAttack hides the finished icons and shows the leaderboard icon on unlocked tracks.
        if (GameMode.chosenMode == GameSystem.GameMode.ReplayAttack)
        {
            finishLineIcon.SetActive(false);
            finishLineIconDisabled.enabled = false;
            leaderboardIcon.enabled = trackDesc.unlocked;
        }
        else
        {
            leaderboardIcon.enabled = false;
        }

        UISprite lockedIcon = trackButtonTransform.Find("Lock").GetComponent<UISprite>();
        lockedIcon.enabled = !trackDesc.unlocked;
        UIButton button = trackButtonTransform.GetComponent<UIButton>();
        // Locked bonus buttons stay clickable so ClickTrack can show the locked popup.
        button.isEnabled = trackDesc.unlocked || trackDesc.bonusTrack;
        BoxCollider collider = trackButtonTransform.GetComponent<BoxCollider>();
        collider.enabled = trackDesc.unlocked || trackDesc.bonusTrack;

        TrackSelectTrackButton trackButton = trackButtonTransform.GetComponent<TrackSelectTrackButton>();
        trackButton.trackDesc = trackDesc;
    }

    private void Awake()
    {
        // Set delays for animation
        Transform trackButtons = transform.Find("TrackButtons");
        for (int i = 0; i < trackButtonCount; i++)
        {
            Transform button = trackButtons.Find("Item" + i);
            MenuAnimation anim = button.gameObject.GetComponent<MenuAnimation>();
            // Note that sameInAndOutDelay = true will override pushOutDelay
            anim.sameInAndOutDelay = false;
            // Slot i sits in column i%4 and row i/4. For i=5 (column 1, row 1) the values are
            // pushIn 0.15+0.08+0.08=0.31 and popIn (3-1)*0.02+1*0.02=0.06. Push-in moves left to
            // right and top to bottom, while pop-in starts from the right-hand column.
            anim.pushInDelay   = 0.15f + ( (i%4) * 0.08f) + ( (i/4) * 0.08f) ;
            anim.popInDelay    = 0.00f + ( (3-i%4) * 0.02f) + ( (i/4) * 0.02f) ;
            anim.pushOutDelay  = anim.popInDelay;
            anim.popOutDelay   = anim.popInDelay;
        }
    }

    public override void OnEnter()
    {
    }

    protected override void Start()
    {
        base.Start();

        Divisions divisions = Divisions.instance;

        // check to make sure last track of any unlocked division has been unlocked
        divisions.CheckDivisionUnlocked(null, false, false, false, false);

        foreach (TrackDescriptor trackDesc in divisions.currentDivision.tracks)
        {
            GameObject original;
            if ( trackDesc.bonusTrack )
            {
                // A bonus track uses the track prefab when no bonus prefab is assigned.
                original = bonusButtonPrefab ?? trackButtonPrefab;
            }
			else
			{
				 original = trackButtonPrefab;
			}
			
			if (original == null )
			{
				Debug.Log("Unable to load track button prefab");
				continue;
			}
			
            GameObject title = Instantiate(original) as GameObject;
            title.name = original.name;

            // List of text (corresponds to the depths we want each text label)
            Transform t = title.transform;
            // Only direct children of the title get the configured widget depth.
            for (int i = 0; i < t.childCount; i++)
            {
                UIWidget label = t.GetChild(i).GetComponent<UIWidget>();
                if (label != null)
                {
                    label.depth = trackButtonTitleDepth;
                }
            }

            // trackNumber, not the list position, chooses the button slot.
            SetTrackButton(trackDesc.trackNumber, title, trackDesc);
        }

        // Work around
        GetComponent<UIPanel>().Refresh();
    }

    private void OnClickTrack(MenuButton.ClickEvent e)
    {
        // The button's first argument is parsed as the track index; text that is not a number
        // throws.
        ClickTrack(int.Parse(e.arguments[0]));
    }

    private void ClickTrack(int index)
    {
        Transform trackButtonTransform = trackButtonTransforms[index];
        TrackSelectTrackButton trackbutton = trackButtonTransform.gameObject.GetComponent<TrackSelectTrackButton>();
        TrackDescriptor trackDesc = trackbutton.trackDesc;

        if ( trackDesc.bonusTrack && !trackDesc.unlocked )
        {
            MonoSingleton<PopupSystem>.instance.Push("BonusTrackLockedPopup");
            return;
        }

        // Modes other than ReplayAttack and Career do nothing on click.
        if (GameMode.chosenMode == GameSystem.GameMode.ReplayAttack)
        {
            TrackLeaderboard trackLeaderboard = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
            trackLeaderboard.Init( trackDesc, false, true );
            MonoSingleton<MenuSystem>.instance.Push(trackLeaderboard);
        }
        else if (GameMode.chosenMode == GameSystem.GameMode.Career)
        {
            GameSystem.StartLevel(GameSystem.GameMode.Career, trackDesc, new GameSystemSettings());
        }
    }

    private void OnClickPits()
    {
        MonoSingleton<MenuSystem>.instance.Push("Pits");
    }

    private void OnClickBuyRockets()
    {
        PopupSystem popupMenu = MonoSingleton<PopupSystem>.instance;
        BuyRocketsPopup popup = popupMenu.CreatePopup<BuyRocketsPopup>("BuyRockets");
        popup.Init( true, "track_select" );
        popupMenu.Push(popup);
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void DoContextMenu()
    {
        MonoSingleton<MenuSystem>.instance.Push("Options");
    }

    protected override void DoNextMenu()
    {
		// Picks a track for the next-menu button. For tracks [completed and aced, completed but
		// not aced, unlocked and not completed], index 2 is chosen. Without the third track, index
		// 1 is chosen.
		int lastAcedTrack = -1;
        int completedSelected = -1;

        // Find the first track which we have not completed/acedd
        Divisions divisions = Divisions.instance;
        List<TrackDescriptor> tracks = divisions.currentDivision.tracks;
        for(int j=0; j<tracks.Count; ++j)
        {
            TrackDescriptor track = tracks[j];
            // The first unlocked track that is not completed wins and ends the scan.
            if (!track.completed && track.unlocked )
            {
                completedSelected = j;
                break;
            }
            // Only the first completed but not-aced track before that point is remembered.
            if( track.completed && !track.aced && lastAcedTrack == -1) 
            {
                lastAcedTrack = j;
            }
        }
        if (completedSelected >= 0)
        {
            ClickTrack(completedSelected);
        }
        else if (lastAcedTrack >= 0)
        {
            ClickTrack(lastAcedTrack);
        }
        else
        {
            // The integer Random.Range excludes its upper bound, so this picks an index from 0 to
            // Count-2.
            ClickTrack(UnityEngine.Random.Range(0, tracks.Count - 1));
        }
    }
}
