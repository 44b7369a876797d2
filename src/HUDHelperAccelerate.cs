using UnityEngine;

/// <summary>
/// Shows the user how to complete the level.
/// </summary>
public class HUDHelperAccelerate : MonoBehaviour
{
    public UILabel helpText;
    public UISprite pointingFinger;
    public UISprite indicator;
    public UILabel helpTextFlip;
    public UISprite pointingFingerFlip;
    public UISprite indicatorFlip;

    #region Time
    /// <summary>
    /// How long to wait before fading in, if the player hasn't interacted yet
    /// </summary>
    private const float fadeInAfterTimeDefault = 5f;
    private const float fadeInAfterTimeFirstThreeLevels = 0.5f;
    private const float fadeInAfterTimeForced = 1f;
    #endregion

    #region Private vars
    private bool isSetup = false;

    private float fadeInAfterTime = 0f;
    /// <summary>
    /// Timer use to time fade ins
    /// </summary>
    private float timer = 0f;

    private Animator animator;


    private bool helperIsActive = false;
    #endregion

    void FixTransform()
    {
        bool flip = Config.instance.invertControls;

        pointingFinger.gameObject.SetActive(!flip);
        indicator.gameObject.SetActive(!flip);
        helpText.gameObject.SetActive(!flip);

        pointingFingerFlip.gameObject.SetActive(flip);
        indicatorFlip.gameObject.SetActive(flip);
        helpTextFlip.gameObject.SetActive(flip);
    }

    void Start()
	{
        FixTransform();
        animator = GetComponent<Animator>();
	}

    void Setup()
    {
        // Runs once per component, after a track descriptor exists; until then Update keeps
        // retrying.
        if (isSetup) return;

        GameSystem gameSystem = GameSystem.instance;

        if (gameSystem.currentTrackDescriptor == null) return;
        
        string filename = gameSystem.currentTrackDescriptor.filename;

        // The first three tracks show the hint after 0.5 seconds unless the player is a racing
        // ace.
        if (filename == "track1" || filename == "track2" || filename == "track3")
        {
            if (!gameSystem.isRacingAce)
            {
                this.fadeInAfterTime = fadeInAfterTimeFirstThreeLevels;
            }
            else
            {
                this.fadeInAfterTime = fadeInAfterTimeDefault;
            }
        }
        else
        {
            this.fadeInAfterTime = fadeInAfterTimeDefault;
        }

        this.timer = this.fadeInAfterTime;
        isSetup = true; 
    }

    /// <summary>
    /// Show/Hide the buttons
    /// </summary>
    void Update()
    {
        if (GameSystem.instance.isPaused)
        {
            // Re-applies the inverted-controls choice while paused, since it can change from the
            // pause menu.
            FixTransform();
        }

        GameSystem gameSystem = GameSystem.instance;

        if(!gameSystem.isLevelLoaded)
        {
            return;
        }

        //Is only called once, because after the setup, isSetup will stay be true and Update will not call this setup method
        Setup(); 
        
        Controls.InputController controls = gameSystem.controls.state;
        PlayerBike bike = gameSystem.playerBike;

        // if there's no input, and the tutorial can be activated...
        bool canActivate = !(controls.throttle || controls.brake || (bike && bike.hasCrashed) || LogicSystem.instance.levelFinished || (bike && bike.bikeNode.rocketEnabled));

        float helpFadeInTime = this.fadeInAfterTime;
        if (GameSystem.instance.isPaused)
        {
            helpFadeInTime = fadeInAfterTimeForced;
        }
        else
        {
            helpFadeInTime = this.fadeInAfterTime;
        }

        // Clamping lets the shorter forced delay take effect at once when the game is paused
        // mid-countdown, e.g. 5 seconds left becomes 1.
        this.timer = Mathf.Min(this.timer, helpFadeInTime);
        if (canActivate && this.timer <= 0f && !this.helperIsActive)
        {
            // Fade the helper in once we hit the timer
            this.helperIsActive = true;
            // Resetting here means a later hide starts the next countdown from the full delay
            // rather than from zero.
            this.timer = fadeInAfterTime;
        }
        else if (!this.helperIsActive)
        {
            if (canActivate)
            {
                this.timer -= Time.deltaTime;
            }
            else
            {
                // Any throttle, brake, crash, finish or rocket restarts the countdown, so the hint
                // only appears after an unbroken idle stretch.
                this.timer = helpFadeInTime;
            }
        }

        if (!canActivate)
        {
            // Hiding is immediate on input, while showing waits for the timer.
            this.helperIsActive = false;
        }

        // update opacity
        this.animator.SetBool("activate", this.helperIsActive);
    }
}
