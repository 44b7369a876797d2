/*
 * Shows a newly unlocked bike and lets the player equip it. Awake loads and centres the shared
 * pits pose, which Initialize needs. Initialize builds a skin for the new bike that copies the
 * current colours and plate text, then creates and poses the menu bike under the panel. Equipping,
 * by button or by releasing Accelerate, sets the profile's bike class, saves and goes back.
 * Leaving the menu updates the analytics session properties.
 */
using UnityEngine;
using System.IO;

public class UnlockedBike : Menu
{
    [SerializeField]
    private GameObject      panel;
    [SerializeField]
    private UILabel         bikeClassLabel;

    private BikePose        bikePose;
    private int             bikeNumber;
    private bool            selected;

    private void Awake()
    {
        string pitsBikePosePath = Path.Combine(Paths.AppContentDataPath, "Menus/PitsBikePose.data");
        bikePose = new BikePose();
        bikePose.ReadFromFile(pitsBikePosePath);

        // The pose is centred at the origin before any bike uses it.
        bikePose.CenterBikeAt(0, 0);
    }

    public void Initialize(int bikeNumber)
    {
        PublicProfile profile = PublicProfile.GetMe();
        BikeSkin skin = profile.bikeSkin;
        BikeSkin newSkin = new BikeSkin(bikeNumber, 0);
        // Only the bike number differs from the current skin; colours and plate text carry over.
        newSkin.CopyColorsFromSkin(skin);
        newSkin.numberPlateText = skin.numberPlateText;

        Debug.Log(newSkin.numberPlateText);

        this.bikeNumber = bikeNumber;

        MenuBike bike = MenuBike.Create(newSkin, false, false, 60);
        bike.SetPose(bikePose);

        bike.transform.localPosition = new Vector3(25, 150, 0);
        Transform bikeTransform = bike.transform;
        GameObjectTools.AddChild(panel.transform, bikeTransform);

        // The label is one-based: bikeNumber 0 shows level 1.
        bikeClassLabel.text = TranlationStr.m_Level + (bikeNumber + 1);
    }

    protected override void Update()
    {
        // Input is ignored while a scene loads or a menu transition runs, so a release cannot
        // equip twice or act mid-transition.
        if( !SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate") )
        {
            OnClickEquipBike(); 
        }

        base.Update();
    }

    public override void OnExit()
    {
        GameAnalytics.UpdateSessionUserProperties();
    }

    private void OnClickEquipBike()
    {
        Debug.Log("Equip unlocked bike #" + (bikeNumber + 1));
            
        PublicProfile profile = PublicProfile.GetMe();
        // The profile gets a new BikeSkin built from its current one; bikeClass alone selects the
        // bike.
        profile.bikeSkin = new BikeSkin(profile.bikeSkin);
        profile.bikeClass = bikeNumber;

        // Autosave
        profile.UpdateModificationDateAndSave();

        OnClickBack();
    }
}
