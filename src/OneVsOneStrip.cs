/*
 * Plays the one-on-one intro banner with two widget sets. The first set is revealed step by step
 * (player, versus, opponent) before the first race. In the repeat set, everything slides in at
 * once and slides back out once RaceStarted clears isAnimating. Init starts one download per
 * profile picture, and Update polls them. Each downloader is dropped on success or failure, so a
 * failed download is retried on the next Init but a finished one is not. isAnimating, shared by
 * Init, RaceStarted and Animate, stops steps early and decides deactivation, and isPaused holds
 * the first-time sequence between steps.
 */
using UnityEngine;
using System.Collections;

public class OneVsOneStrip : MonoBehaviour
{
	#region Members
	[System.Serializable]
	public class StripData
	{
        public Animation stripAnimation = null;
        public Animation myPicAnimation = null;
        public GameObject myPicObject = null;

        public Animation opponentPicAnimation = null;
        public GameObject opponentPicObject = null;

		public UILabel vsLabel = null;
        public UILabel vsShadowLabel = null;        
        public UILabel meLabel = null;
        public UILabel meShadowLabel = null;
        public UILabel opponentLabel = null;
        public UILabel opponentShadowLabel = null;	

        /// <summary>
        /// Hides every part of the set. Awake runs this on both sets, and Animate runs it on first
        /// after each run.
        /// </summary>
        public void Clear()
        {
            stripAnimation.gameObject.SetActive( false );
            meLabel.gameObject.SetActive( false );
            meShadowLabel.gameObject.SetActive( false );
            vsLabel.gameObject.SetActive( false );
            vsShadowLabel.gameObject.SetActive( false );
            opponentLabel.gameObject.SetActive( false );
            opponentShadowLabel.gameObject.SetActive( false );
            myPicObject.gameObject.SetActive( false );
            opponentPicObject.gameObject.SetActive( false );
        }
	}

    [SerializeField] StripData first = null;
    [SerializeField] StripData repeat = null;

	bool isAnimating = false;
    OpponentDetails opponent = null;
    Profile me = null;
    ProfilePictureDownloader pictureGetterOpponent = null;
    ProfilePictureDownloader pictureGetterMe = null;

    bool finishedGetMyPicture = false;
    bool finishedGetOpponentPicture = false;
    bool hasMyPicture = false;
    bool hasOpponentPicture = false;

    bool isFirstTime = true;

    /// <summary>
    /// Set from outside. While it is true, the first-time sequence waits before its next step.
    /// </summary>
    public bool isPaused { get; set; }

	#endregion
	#region Methods

    void Awake()
    {
        first.Clear();
        repeat.Clear();
    }

	public void Init( Profile me, OpponentDetails opponent )
	{
        // The arguments are stored before the null check, so a null argument still replaces the
        // profile or opponent kept from an earlier call.
        this.me = me;
        this.opponent = opponent;

        if ( me == null || opponent == null )
        {
            return;
        }

        // A download starts only when none is pending and none has finished. The failure callback
        // nulls the downloader, so a later Init starts a new one.
        if ( !finishedGetMyPicture && pictureGetterMe == null )
        {
            pictureGetterMe = new ProfilePictureDownloader();
            pictureGetterMe.Download( me, OnSuccessGetMyPicture, ( msg ) => { pictureGetterMe = null; } );
        }

        if ( !finishedGetOpponentPicture && pictureGetterOpponent == null )
        {
            pictureGetterOpponent = new ProfilePictureDownloader();
            pictureGetterOpponent.Download( opponent.profile, OnSuccessGetOpponentPicture, ( msg ) => { pictureGetterOpponent = null; } );
        }
		
		// While a run is in progress, the call only refreshes the stored profile and opponent,
		// which AnimShowOpponent reads when its step runs.
		if (!isAnimating)
		{
			RadicalRoutine.Create( Animate() );
            // The object is activated before StartCoroutine, because Unity cannot start a
            // coroutine on an inactive object.
            gameObject.SetActive(true);
			isAnimating = true;

            if ( isFirstTime )
            {
                // First-time runs play the strip's default clip. Later runs reset
                // RepeatStripFadeIn to time 0 at speed 1, so it plays forward even after an
                // earlier run reversed it.
                first.stripAnimation.gameObject.SetActive( true );
                first.stripAnimation.Play();
            }
            else
            {
                repeat.stripAnimation.gameObject.SetActive( true );
	
				var clip = repeat.stripAnimation["RepeatStripFadeIn"];
				clip.speed = 1.0f;
				clip.time = 0.0f;
				
				repeat.stripAnimation.Play( "RepeatStripFadeIn" );
            }
            
			this.StartCoroutine( RadicalRoutine.Create(Animate()).enumerator );
        }
    }
	
	/// <summary>
	/// A finished download with a null texture still counts as finished, so it is not retried.
	/// hasMyPicture then stays false and keeps the first set's picture hidden. A real texture goes
	/// to both sets.
	/// </summary>
	void OnSuccessGetMyPicture(Texture2D texture)
	{
		pictureGetterMe = null;
		finishedGetMyPicture = true;
        if( texture != null )
		{
			hasMyPicture = true;
            SetPicture(first.myPicObject, texture);
            SetPicture(repeat.myPicObject, texture);
		}
	}
	
	/// <summary>
	/// Handles the opponent's picture the same way as OnSuccessGetMyPicture.
	/// </summary>
	void OnSuccessGetOpponentPicture(Texture2D texture)
	{
		pictureGetterOpponent = null;
		finishedGetOpponentPicture = true;
        if( texture != null )
		{
			hasOpponentPicture = true;
            SetPicture(first.opponentPicObject, texture);
            SetPicture(repeat.opponentPicObject, texture);	
		}
	}

    /// <summary>
    /// Clearing isAnimating ends the current first-time step waits and the repeat hold. Later Init
    /// calls use the repeat set.
    /// </summary>
    public void RaceStarted()
    {
        isAnimating = false;
        isFirstTime = false;           
    }
    
	System.Collections.IEnumerator Animate()
	{
		isAnimating = true;
		
        if ( isFirstTime )
        {
            // Each step waits up to its limit while isAnimating stays true, then waits while
            // isPaused is true. Once RaceStarted clears isAnimating, the remaining steps are
            // skipped, but the exit clip still plays.
            yield return new WaitWhile( () => isAnimating, 0.5f );
            yield return new WaitWhile( () => isPaused, float.MaxValue ); 
    
            if ( isAnimating )
            {
                 AnimShowPlayer();
                yield return new WaitWhile( () => isAnimating, 1.0f );
                yield return new WaitWhile( () => isPaused, float.MaxValue );
            }

            if ( isAnimating )
            {
                AnimShowVersus();
                yield return new WaitWhile( () => isAnimating, 1.0f );
                yield return new WaitWhile( () => isPaused, float.MaxValue );
            }

            if ( isAnimating )
            {
                AnimShowOpponent();
                yield return new WaitWhile( () => isAnimating, 1.0f );
                yield return new WaitWhile( () => isPaused, float.MaxValue );
            }
            
            first.stripAnimation.Play( "Menu Accelerate From Screen to Left" );
        }
        else
        {
            // The repeat set shows names, pictures and versus labels together at double speed from
            // each clip's start. The pictures appear here whether or not a download succeeded.
            repeat.meLabel.text = repeat.meShadowLabel.text = TranlationStr.m_YouSelf;
            repeat.opponentLabel.text = repeat.opponentShadowLabel.text = opponent.name;            
        
            repeat.meLabel.gameObject.SetActive( true );
            var meLabelClip = repeat.meLabel.animation[ "RepeatSlideInLeftName" ];
            meLabelClip.speed = 2.0f;
            meLabelClip.time = 0.0f;
            repeat.meLabel.animation.Play( "RepeatSlideInLeftName" );

            repeat.meShadowLabel.gameObject.SetActive( true );
            var meLabelShadowClip = repeat.meShadowLabel.animation[ "RepeatSlideInLeftNameShadow" ];
            meLabelShadowClip.speed = 2.0f;
            meLabelShadowClip.time = 0.0f;
            repeat.meShadowLabel.animation.Play( "RepeatSlideInLeftNameShadow" );

            repeat.myPicAnimation.gameObject.SetActive( true );
            var mePicClip = repeat.myPicAnimation[ "RepeatSlideInLeftPic" ];
            mePicClip.speed = 2.0f;
            mePicClip.time = 0.0f;
            repeat.myPicAnimation.Play( "RepeatSlideInLeftPic" );

            repeat.opponentLabel.gameObject.SetActive(true);
            var oppLabelClip = repeat.opponentLabel.animation[ "RepeatSlideInRightName" ];
            oppLabelClip.speed = 2.0f;
            oppLabelClip.time = 0.0f;
            repeat.opponentLabel.animation.Play( "RepeatSlideInRightName" );

            repeat.opponentShadowLabel.gameObject.SetActive(true);
            var oppLabelShadowClip = repeat.opponentShadowLabel.animation[ "RepeatSlideInRightNameShadow" ];
            oppLabelShadowClip.speed = 2.0f;
            oppLabelShadowClip.time = 0.0f;
            repeat.opponentShadowLabel.animation.Play( "RepeatSlideInRightNameShadow" );

            repeat.opponentPicAnimation.gameObject.SetActive( true );
            var oppPicClip = repeat.opponentPicAnimation[ "RepeatSlideInRightPic" ];
            oppPicClip.speed = 2.0f;
            oppPicClip.time = 0.0f;
            repeat.opponentPicAnimation.Play( "RepeatSlideInRightPic" );

            repeat.vsLabel.gameObject.SetActive(true);
            var vsLabelClip = repeat.vsLabel.animation[ "RepeatVS" ];
            vsLabelClip.speed = 2.0f;
            vsLabelClip.time = 0.0f;
            repeat.vsLabel.animation.Play( "RepeatVS" );

            repeat.vsShadowLabel.gameObject.SetActive(true);
            var vsShadowLabelClip = repeat.vsShadowLabel.animation[ "RepeatVS" ];
            vsShadowLabelClip.speed = 2.0f;
            vsShadowLabelClip.time = 0.0f;
            repeat.vsShadowLabel.animation.Play( "RepeatVS" );

            // Holds until RaceStarted clears isAnimating; float.MaxValue leaves no practical time
            // limit.
            yield return new WaitWhile( () => isAnimating, float.MaxValue );
            
            // Each slide-in clip replays backwards from its end at speed -1 (the versus labels at
            // -2) to slide the parts out. The strip fade-in is reversed the same way.
            meLabelClip.speed = -1.0f;
            meLabelClip.time = meLabelClip.length;
            repeat.meLabel.animation.Play( "RepeatSlideInLeftName" );

            meLabelShadowClip.speed = -1.0f;
            meLabelShadowClip.time = meLabelShadowClip.length;
            repeat.meShadowLabel.animation.Play( "RepeatSlideInLeftNameShadow" );

            mePicClip.speed = -1.0f;
            mePicClip.time = mePicClip.length;
            repeat.myPicAnimation.Play( "RepeatSlideInLeftPic" );

            oppLabelClip.speed = -1.0f;
            oppLabelClip.time = oppLabelClip.length;
            repeat.opponentLabel.animation.Play( "RepeatSlideInRightName" );

            oppLabelShadowClip.speed = -1.0f;
            oppLabelShadowClip.time = oppLabelShadowClip.length;
            repeat.opponentShadowLabel.animation.Play( "RepeatSlideInRightNameShadow" );

            oppPicClip.speed = -1.0f;
            oppPicClip.time = oppPicClip.length;
            repeat.opponentPicAnimation.Play( "RepeatSlideInRightPic" );

            vsLabelClip.speed = -2.0f;
            vsLabelClip.time = vsLabelClip.length;
            repeat.vsLabel.animation.Play( "RepeatVS" );

            vsShadowLabelClip.speed = -2.0f;
            vsShadowLabelClip.time = vsShadowLabelClip.length;
            repeat.vsShadowLabel.animation.Play( "RepeatVS" );

			var clip = repeat.stripAnimation[ "RepeatStripFadeIn" ];
			clip.speed = -1.0f;
			clip.time = clip.length;

			repeat.stripAnimation.Play( "RepeatStripFadeIn" );
		}
		
		// isAnimating is cleared, and after 1.0 the object is deactivated only if no Init started
		// a new run in the meantime. first is cleared in either case.
		isAnimating = false;

        yield return new Wait(1.0f);
		
		if( !isAnimating )
		{
			gameObject.SetActive( false );
		}
        
        first.Clear();
	}
    
    /// <summary>
    /// Shows the local player's labels, and the picture only if it arrived, each with its default
    /// clip.
    /// </summary>
    private void AnimShowPlayer()
    {
        first.meLabel.gameObject.SetActive(true);
        first.meShadowLabel.gameObject.SetActive(true);
        first.meLabel.text = first.meShadowLabel.text = TranlationStr.m_SelfName;
        first.meLabel.animation.Play();
        first.meShadowLabel.animation.Play();
		if (hasMyPicture)
		{
		    first.myPicObject.SetActive(true);
			first.myPicAnimation.Play();
		}
    }
    
    private void AnimShowVersus()
    {
        first.vsLabel.gameObject.SetActive(true);
        first.vsShadowLabel.gameObject.SetActive(true);
        first.vsLabel.animation.Play();
        first.vsShadowLabel.animation.Play();
    }
    
    /// <summary>
    /// Follows the same pattern for the opponent, reading the name when this step runs.
    /// </summary>
    private void AnimShowOpponent()
    {
        first.opponentLabel.gameObject.SetActive(true);
        first.opponentShadowLabel.gameObject.SetActive(true);
        first.opponentLabel.text = first.opponentShadowLabel.text = opponent.name;
        first.opponentLabel.animation.Play();
        first.opponentShadowLabel.animation.Play();
		if (hasOpponentPicture)
		{
			first.opponentPicObject.SetActive(true);
			first.opponentPicAnimation.Play();
        }
    }
    
    /// <summary>
    /// Replaces a UISprite placeholder with a UITexture that keeps the sprite's width, height,
    /// depth and a copy of its material. Without a sprite it uses 180x180 and depth 0. An existing
    /// UITexture only gets the new texture.
    /// </summary>
    public void SetPicture(GameObject target, Texture2D texture)
	{
		int width = 180;
		int height = 180;
		int depth = 0;
		Material oldMaterial = null;
		
		UISprite picSprite = target.GetComponent<UISprite>();
		UITexture uiTexture = target.GetComponent<UITexture>();
		
		if (picSprite != null)
		{
			width = picSprite.width;
			height = picSprite.height;
			oldMaterial = picSprite.material;
			depth = picSprite.depth;
			Object.DestroyImmediate(picSprite);
		}
		
		if (uiTexture == null)
		{
			uiTexture = target.AddComponent<UITexture>();
			uiTexture.width = width;
			uiTexture.height = height;
			uiTexture.material = new Material(oldMaterial);
			uiTexture.depth = depth;
		}
		
		uiTexture.material.mainTexture = texture;
    }

    /// <summary>
    /// Polls whichever downloads are pending; each field becomes null once its download succeeds or
    /// fails.
    /// </summary>
    void Update()
    {
        if ( pictureGetterOpponent != null )
        {
            pictureGetterOpponent.Poll();
        }

        if ( pictureGetterMe != null )
        {
            pictureGetterMe.Poll();
        }
    }
	
	#endregion
}
