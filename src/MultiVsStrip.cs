/*
 * Stacked versus banner for a multiplayer race. The first Init builds one row per opponent by
 * cloning the template row, then uses the template itself as the last row, for the local player.
 * Later Init calls only replay the animation. Animate slides the strip and rows in, holds, slides
 * them out and deactivates the object. The flags isAnimating, fastForwardAnimation and
 * playAnimationAgain let Init and RaceStarted, when called mid-run, cut the hold short or queue
 * one replay. Pictures download through one downloader that Update polls.
 */
using System.Collections;
using UnityEngine;

public class MultiVsStrip : MonoBehaviour
{
    [SerializeField] MultiVsStripItem template = null;
    [SerializeField] int sizeOffset = 22;
    [SerializeField] Animation animStrip = null;

    [SerializeField] Color opponentColor = Color.white;
    [SerializeField] Color meColor = Color.white;

    bool isAnimating = false;
    bool fastForwardAnimation = false;
    bool playAnimationAgain = false;
    bool isFirstTime = true;
    ProfilePictureDownloader pictureGetter = null;

    System.Collections.Generic.List<MultiVsStripItem> items = new System.Collections.Generic.List<MultiVsStripItem>();

    void Awake()
    {
    }

    public void Init( Profile me, params OpponentDetails[] opponents )
    {
        if ( me == null || opponents.Length == 0 )
        {
            return;
        }

        // While a run is in progress, nothing is rebuilt. If RaceStarted has already requested a
        // fast-forward, that request is dropped and one replay is queued for when the current run
        // ends; otherwise the call is ignored.
        if ( isAnimating )
        {
            if ( fastForwardAnimation )
            {
                fastForwardAnimation = false;
                playAnimationAgain = true;
            }

            return;
        }

        gameObject.SetActive( true );

        // Rows are built only on the first successful call. Later calls keep the names and
        // pictures set then and only restart the animation.
        if ( items.Count == 0 )
        {
            pictureGetter = new ProfilePictureDownloader();

            for ( int i = 0; i < opponents.Length; ++i )
            {
                var opponent = opponents[i];

                // Clones are sized from the template's original frame, because the template row is
                // resized only after this loop. For example, width 200 with sizeOffset 22 gives
                // 200, 222 and 244 for indexes 0 to 2.
                var copyGo = Instantiate( template.gameObject ) as GameObject;
                var item = copyGo.GetComponent< MultiVsStripItem >();

                transform.AddChild( copyGo.transform );
                copyGo.SetActive( false );

                item.nameLabel.text = opponent.name;

                var dim = GetOffsetDimension( i, item.frameSprite.localSize );
                item.frameSprite.SetDimensions( (int)dim.x, (int)dim.y );
                item.frameSprite.color = opponentColor;

                if ( opponent.profile.hasPicture )
                {
                    // The lambda captures this iteration's item, so each texture lands on its own
                    // row. A null texture leaves the row unchanged, and failures are ignored.
                    pictureGetter.Download( opponent.profile,
                        (texture) =>
                        {
                            if( texture != null )
                            {
                                SetPicture(item.picObject, texture);
                            }
                        },
                        (msg) => {} );
                }

                items.Add( item );
            }

            {
                // The template becomes the local player's row with index opponents.Length, so it
                // is the widest row and is added last.
                var dim = GetOffsetDimension( opponents.Length, template.frameSprite.localSize );
                template.frameSprite.SetDimensions( (int)dim.x, (int)dim.y );
                template.frameSprite.color = meColor;
                template.nameLabel.text = me.name;
                template.nameLabel.color = Color.black;
                template.gameObject.SetActive( false );

                if ( me.hasPicture )
                {
                    pictureGetter.Download( me,
                        (texture) =>
                        {
                            if( texture != null )
                            {
                                SetPicture(template.picObject, texture);
                            }
                        },
                        (msg) => {} );
                }

                items.Add( template );
            }

            // Rows are spaced height + 10 apart, top row first, and an even count shifts them down
            // by half a row. For example, 3 rows of height 50 give halfCount 1, offset 0 and y =
            // 60, 0, -60.
            int halfCount = items.Count / 2;
            float offset = (( 1 - items.Count % 2 )) * 0.5f * template.height;

            for ( int i = 0; i < items.Count; ++i )
            {
                var item = items[ i ];
                item.offset.localPosition = new Vector2( 0.0f, ( halfCount - i ) * ( template.height + 10.0f ) - offset );
            }
        }

        StartAnimation();
    }

    /// <summary>
    /// Ends the current hold early, drops any queued replay and makes later runs start after a
    /// delay.
    /// </summary>
    public void RaceStarted()
    {
        fastForwardAnimation = true;
        isFirstTime = false;
        playAnimationAgain = false;
    }

    Vector2 GetOffsetDimension( int index, Vector2 size )
    {
        var dim = size;
        dim.x += index * sizeOffset;

        return dim;
    }

    void StartAnimation()
    {
        for ( int i = 0; i < items.Count; ++i )
        {
            var item = items[ i ];
            item.gameObject.SetActive( false );
        }

        isAnimating = true;
        fastForwardAnimation = false;
        playAnimationAgain = false;

        StartCoroutine( RadicalRoutine.Create( Animate() ).enumerator );
    }

    IEnumerator Animate()
    {
        // On runs after RaceStarted, Animate waits 2.5 first. If a fast-forward is requested by
        // then, the run ends without showing anything.
        if ( !isFirstTime )
        {
            yield return new Wait( 2.5f );
        }

        if ( fastForwardAnimation )
        {
            isAnimating = false;
            gameObject.SetActive( false );
            yield break;
        }

        var stateStrip = animStrip[ "MultiVsStripAnim" ];

        stateStrip.speed = 1.0f;
        stateStrip.time = 0.0f;
        animStrip.Play();

        for ( int i = 0; i < items.Count; ++i )
        {
            var item = items[ i ];
            item.gameObject.SetActive( true );

            // Rows whose in clip is flagged backwards play it from its end at speed -1. Rows
            // appear 0.1 apart.
            var state = item.animation[ item.inAnim ];

            if ( item.inAnimBackwards )
            {
                state.speed = -1.0f;
                state.time = state.length;
            }
            else
            {
                state.speed = 1.0f;
                state.time = 0.0f;
            }

            item.animation.Play( item.inAnim );

            yield return new Wait( 0.1f );
        }

        // The hold's predicate turns false once RaceStarted sets fastForwardAnimation.
        yield return new WaitWhile( () => !fastForwardAnimation, 3.0f );

        foreach ( var item in items )
        {
            var state = item.animation[ item.outAnim ];

            if ( item.outAnimBackwards )
            {
                state.speed = -1.0f;
                state.time = state.length;
            }
            else
            {
                state.speed = 1.0f;
                state.time = 0.0f;
            }

            item.animation.Play( item.outAnim );
            yield return new Wait( 0.05f );
        }

        // The strip clip plays in reverse from its end to close the banner. The 1.0 wait then lets
        // it finish before the queued replay or deactivation.
        stateStrip.speed = -1.0f;
        stateStrip.time = stateStrip.length;
        animStrip.Play();
        
        yield return new Wait( 1.0f );
        
        isAnimating = false;

        if ( playAnimationAgain )
        {
            StartAnimation();
        }
        else
        {
            gameObject.SetActive( false );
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

    void Update()
    {
        if ( pictureGetter != null )
        {
            pictureGetter.Poll();
        }
    }
}
