/*
 * Menu screen for choosing which annotation sign type the track preview uses. It offers three
 * buttons: green, blue and red. The chosen button is highlighted by giving it the yellow sprite,
 * and Back saves the preview before returning to the menu scene.
 */
using UnityEngine;

public class PreviewTrackMenu : Menu {
    [SerializeField]    
    private UIImageButton greenButton;

    [SerializeField]
    private UIImageButton blueButton;

    [SerializeField]
    private UIImageButton redButton;

    private TrackPreview preview = null;
    private UIPanel panel;

    protected override void Start() {
        // The preview must be found before ChangeSignType runs, because that method calls the
        // preview right away.
        preview = FindObjectOfType<TrackPreview>();

        panel = GetComponent<UIPanel>();
 
        // Green is selected on entry, before base.Start runs.
        ChangeSignType(Annotations.AnnotationType.Green);
        base.Start();
    }

    private void ChangeSignType(Annotations.AnnotationType type)  {
        preview.SetSignType(type);
        
        string normalSprite = "btn_square_01";
        string selectedSprite = "btn_squareYellow_01";
        // The selected button gets the yellow sprite for both its normal and hover states. The
        // other two buttons get the plain sprite.
        this.greenButton.normalSprite = this.greenButton.hoverSprite = (type == Annotations.AnnotationType.Green) ? selectedSprite : normalSprite;
        this.blueButton.normalSprite = this.blueButton.hoverSprite = (type == Annotations.AnnotationType.Blue) ? selectedSprite : normalSprite;
        this.redButton.normalSprite = this.redButton.hoverSprite = (type == Annotations.AnnotationType.Red) ? selectedSprite : normalSprite;

        // Ugly as hell
        ForceUpdateButtonImage(greenButton);
        ForceUpdateButtonImage(blueButton);
        ForceUpdateButtonImage(redButton);
    }

    private void ForceUpdateButtonImage(UIImageButton button) {
        // Sets isEnabled to the opposite value and then back, so it ends where it started after
        // the setter has run twice.
        bool oldIsEnabled = button.isEnabled;
        button.isEnabled = !oldIsEnabled;
        button.isEnabled = oldIsEnabled;
    }

    /// <summary>
    /// The handler names do not follow the colours: Select gives Green, Add gives Blue and Remove
    /// gives Red.
    /// </summary>
    private void OnClickSelect() {
        ChangeSignType(Annotations.AnnotationType.Green);
    }

    private void OnClickAdd() {
        ChangeSignType(Annotations.AnnotationType.Blue);
    }

    private void OnClickRemove() {
        ChangeSignType(Annotations.AnnotationType.Red);
    }

    protected override void OnClickBack() {
        DoBack();
    }

    /// <summary>
    /// The save happens before the scene load starts, while the preview object still exists.
    /// </summary>
    protected override void DoBack() {
        // Save the preview asset to disk
        preview.Save();

        SceneLoader.Load(Scenes.menuScene,
                             () =>
                             {
                                 // Runs only after the menu scene has loaded.
                                 MonoSingleton<MenuSystem>.instance.StashPop();
                             });

    }

}
