/*
 * Drives a loading overlay with two variants: a singleplayer screen that shows the first bike the
 * player has not yet unlocked, drawn in the player's colours, and an event screen filled from an
 * event's atlas sprites and texts. Start reads the bike pose that InitBike later applies, and
 * InitBike runs only when ShowNextBike first makes the singleplayer screen visible. SetAlpha fades
 * every widget under baseObject, switches the UI camera with visibility and shrinks the bike panel
 * faster than the fade. HideAll is called before either screen is shown, so at most one variant is
 * active at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

public class JamEventLoading : MonoBehaviour
{
    public UILabel loadingText;
    public UISprite banner;
    public UISprite logo;
    public UILabel eventText;
}

public class SingleplayerLoading : MonoBehaviour
{
    public UILabel loadingText;
}

public class LoadingScreen : MonoBehaviour
{
	[SerializeField]
	private UICamera camera;

	public GameObject baseObject;
	public SingleplayerLoading screenSingleplayer = null;
	public JamEventLoading screenJamEvent = null;
	
	public BikeRequirements bikeRequirements;
	private BikePose bikePose;

	void Awake()
	{
		screenSingleplayer.gameObject.SetActive(false);

		// Starting at zero alpha also deactivates the camera, so the overlay begins invisible.
		SetAlpha(0f);
	}

	void Start()
	{
		// Load a bike pose to display as part of loading screen
		string bikePath = Paths.Combine(Paths.AppContentDataPath, "Menus", "PitsBikePose.data");
		bikePose = new BikePose();
		bikePose.ReadFromFile(bikePath);
		bikePose.CenterBikeAt(0f, 0f);
	}

	private void SetupBikeText()
	{
	    int bikeNumber = GetNextBikeIndex();
	    
	    if (bikeNumber < 0)
	    {
	        bikeRequirements.gameObject.SetActive(false);
	    }
	    else
	    {
            bikeRequirements.bikeNumber = bikeNumber;
            Debug.Log("BikeNumber = " + bikeNumber);
            bikeRequirements.gameObject.SetActive(true);
            bikeRequirements.ShowAchievements(MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + bikeNumber));
        }
	}

    /// <summary>
    /// The short delay and end-of-frame wait let the screen activated by ShowNextBike settle before
    /// the bike is built.
    /// </summary>
    private IEnumerator InitBike()
    {
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();

        int bikeNumber = GetNextBikeIndex();
        if (bikeNumber < 0)
            bikeRequirements.gameObject.SetActive(false);
        else
        {
            PublicProfile myProfile = PublicProfile.GetMe();
            BikeSkin playerSkin = myProfile.bikeSkin;
            // The bike keeps its own model number and skin index 0 but copies the player's colours
            // and plate text.
            BikeSkin thisBikeSkin = new BikeSkin(bikeNumber, 0);
            thisBikeSkin.CopyColorsFromSkin(playerSkin);
            thisBikeSkin.numberPlateText = playerSkin.numberPlateText;
            MenuBike bikeSprite = MenuBike.Create(thisBikeSkin, false, false, 60f);
            bikeSprite.SetPose(bikePose);
            bikeSprite.transform.localPosition = new Vector3(-64f, 96f, 0f);
            bikeSprite.gameObject.layer = bikeRequirements.gameObject.layer;
            // Every child is moved to the panel's layer so the bike renders through the same
            // camera as the requirements panel.
            SetLayerInChildren(bikeSprite.gameObject, bikeRequirements.gameObject.layer);
            bikeRequirements.bike = bikeSprite;

            GameObjectTools.AddChild(bikeRequirements.bikePosition.transform, bikeSprite.transform);
        }
    }

    public static void SetLayerInChildren(GameObject go, int layerNumber)
    {
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// Checks bikes 1 to 6 and returns the first one that is still locked, or -1 when all are
    /// unlocked, which hides the requirements panel.
    /// </summary>
    private int GetNextBikeIndex()
    {
        for (int bike = 1;bike < 7;++bike)
        {
            if (IsBikeUnlocked(bike) == false)
                return bike;
        }
        return -1;
    }

    private bool IsBikeUnlocked(int bikeNumber)
    {
        // Bike 0 counts as unlocked from the start; any other bike needs a purchase or an unlocked
        // achievement named "bike" plus its number.
        bool unlocked = bikeNumber == 0;

        unlocked |= MonoSingleton<Purchases>.instance.IsBikePurchased(bikeNumber);
        Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + bikeNumber);
        
        unlocked |= achievement != null && achievement.unlocked;

        return unlocked;
    }

	public void SetAlpha(float a)
	{
		// Disable camera when it's not visible
		camera.gameObject.SetActive(a > (1f / 255f));
		
		// Update sprites and labels
		SetAlpha(baseObject.transform, a);

		// With bike images fade them out quicker
		float a_Quicker = a * a * a * a * a;
		if (bikeRequirements != null)
		{
            bikeRequirements.transform.localScale = new Vector3(a_Quicker, a_Quicker, 1f);
		}
	}

	/// <summary>
	/// Recurses through all descendants but never touches the parent passed in, so a widget on
	/// baseObject itself keeps its alpha.
	/// </summary>
	private void SetAlpha(Transform parent, float a)
	{
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);

			// Set the alpha for any pertinent widgets
			UIWidget w = child.GetComponent<UIWidget>();
			if (w != null)
				w.alpha = a;

			// Traverse the hierarchy
			SetAlpha(child, a);
		}
	}

	public void SetEnableTouches(bool enabled)
	{
		camera.enabled = !enabled;
	}

	public void ShowNextBike(string loadingText)
	{
		Debug.LogError(" ___________ TEXT=" + loadingText);
        bool wasActive = screenSingleplayer.gameObject.activeSelf;
        HideAll();
        screenSingleplayer.gameObject.SetActive(true);
        // A null text keeps whatever the label showed before.
        if (loadingText != null)
            screenSingleplayer.loadingText.text = loadingText;

        // Only the call that makes the screen visible builds the bike; later calls while it is
        // showing just update the text.
        if (wasActive == false)
        {
            SetupBikeText();
            StartCoroutine(InitBike());
        }
    }

    public void ShowJamEvent(string loadingText, Drasania.Net.Event evnt)
    {
        HideAll();

        EventManager manager = MonoSingleton<TurboNet>.instance.eventManager;
        UIAtlas atlas = manager.GetAtlas(evnt);

        // Both sprites start hidden and each is shown only if the atlas has a sprite of that name.
        screenJamEvent.logo.gameObject.SetActive(false);
        screenJamEvent.banner.gameObject.SetActive(false);

        if (atlas != null)
        {
            // The atlas is kept into the next scene only when the event has one.
            manager.KeepAtlasInNextScene(evnt);
            
            UISpriteData logoSprite = atlas.GetSprite("jam_loading_logo");
            UISpriteData bannerSprite = atlas.GetSprite("jam_loading_banner");
            if (logoSprite != null)
            {
                screenJamEvent.logo.atlas = atlas;
                screenJamEvent.logo.spriteName = logoSprite.name;
                screenJamEvent.logo.gameObject.SetActive(true);
                ResizeEventSprite(screenJamEvent.logo, logoSprite);

            }

            if (bannerSprite != null)
            {
                screenJamEvent.banner.atlas = atlas;
                screenJamEvent.banner.spriteName = bannerSprite.name;
                screenJamEvent.banner.gameObject.SetActive(true);
                ResizeEventSprite(screenJamEvent.banner, bannerSprite); 
            }
        }

        string eventText = null;

        if(evnt != null)
            evnt.texts.TryGetValue("jam_loading_text", out eventText);

        screenJamEvent.eventText.text = eventText;
        screenJamEvent.loadingText.text = loadingText;
        screenJamEvent.gameObject.SetActive(true);
    }

    private void ResizeEventSprite(UISprite sprite, UISpriteData eventSpriteData)
    {
        // Example: a 400x100 sprite on a widget 50 high gets a width of 200; the aspect mode is
        // freed first so the new width is taken as set.
        float ratio = eventSpriteData.width / (float)eventSpriteData.height;
        sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        sprite.width = Convert.ToInt32(sprite.height * ratio);
    }

    public void ShowJamEventReturnToMenu(Drasania.Net.Event evnt)
    {
        EventManager manager = MonoSingleton<TurboNet>.instance.eventManager;
        manager.KeepAtlasInNextScene(evnt);     

        HideAll();
    }

    public void HideAll()
    {
        // Unity's object test skips references that are unassigned or destroyed.
        if (screenSingleplayer)
            screenSingleplayer.gameObject.SetActive(false);

        if (screenJamEvent)
            screenJamEvent.gameObject.SetActive(false);
    }
}
