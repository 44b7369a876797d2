/*
 * Moves a chase camera after a bike's rider along a track. Setup fixes the aspect-dependent
 * offsets, places the camera above the start line and begins a start animation. UpdateCamera then
 * runs each physics step: it pulls the rider position toward the ground, clamps it, applies a
 * slack window on each axis and eases cameraPosition toward it. While a reset is active,
 * finalPosition blends from where the camera was to cameraPosition; otherwise it follows
 * cameraPosition directly, and the zoom state picks the offset and rotation applied to the
 * transform. Setup must run before UpdateCamera, and FollowBike must have set a bike.
 */
using UnityEngine;
using CameraExtensionMethods;

public class BikeCamera : MonoBehaviour 
{
	const float ABS_FLOAT_MIN=0.001f;
	
	Bike bike;
	Track track;
	
	public float cameraStartTime;
	[SerializeField] Vector3 cameraStartPositionStandard;
	[SerializeField] Vector3 cameraStartPositionWidescreen;
	
	public Vector3 cameraSpeed;
	public Vector3 cameraSlackMax;
	public Vector3 cameraSlackMin;
	public Vector3 translationBias;
	public Vector3 translationBiasStandard;
	public Vector3 translationBiasWidescreen;
	public Vector3 preferredPosWhileInsideSlack;
	public Vector3 speedForPreferredPos;
	
	public Vector3 providerMaximum;
	public Vector3 providerMinimum;
	
	Vector3 cameraPosition;
	Vector3 finalPosition;
	Quaternion cameraRotation;
	
	float resetTime;
	float elapsedResetTime;
    Vector3 resetStartPos;
    bool wasBikeReset;
	bool isStartAnimation;
	float smoothStickToGroundForce;

    public Vector3 cameraStartPosition { get; private set; }
    public Vector3 positionWithoutZoom { get; private set; }
	
	[SerializeField] Vector3 zoomOffsetStandard = Vector3.zero;
	[SerializeField] Vector3 zoomOffsetWidescreen = Vector3.zero;
	public Vector3 zoomRotationEuler = Vector3.zero;

	[SerializeField] Vector3 extraStadiumZoomOffsetStandard;
	[SerializeField] Vector3 extraStadiumZoomOffsetWidescreen;

	[HideInInspector]
	public Quaternion zoomRotation;

	float zoomTime = 0;
	float zoomTimeDuration = 1;
	public bool isZooming { get; private set; }
	public float zoomFrom { get; private set; }
	public float zoomTo { get; private set; }
	public Vector3 zoomOffset { get; private set; }

	public Vector3 cameraOffsetStandard;
	public Vector3 cameraOffsetWidescreen;
	Vector3 cameraOffsetWithZoom;
	public Vector3 cameraOffset { get; private set; }

	public Transform cameraTransform { get; private set; }
	public Vector3 position { get { return cameraTransform.position; } }

    public Bike bikeToFollow
    {
        get
        {
            return bike;
        }
    }

	bool isStadium;
	public void Setup(Track track, MutableDictionary environmentInfo)
	{
		isZooming = false;
		zoomFrom = 0f;
		zoomTo = 0f;
		
		camera.transparencySortMode = TransparencySortMode.Orthographic;
			
		cameraTransform = transform;
		this.track = track;
        isStadium = (string)environmentInfo["environment"] == "stadium";
		// Must run before GetStartPosition, which reads the cameraStartPosition computed here.
		UpdateSettingsFromScreenSize();

		cameraPosition = GetStartPosition();
		finalPosition = cameraPosition;

		// Turns the opening move into a blend of cameraStartTime seconds from the start position;
		// isStartAnimation is set afterwards because BikeReset leaves it untouched.
		BikeReset(cameraStartTime);
		isStartAnimation = true;

		cameraRotation = cameraTransform.localRotation;
				
		zoomRotation = Quaternion.Euler(zoomRotationEuler);
		cameraOffsetWithZoom = cameraOffset;
		UpdateTransformPosition();
		
		if (DebugSettings.instance.landscapeScreenshot)
		{
			cameraOffsetStandard = cameraOffsetWidescreen = zoomOffsetWidescreen = zoomOffsetStandard = new Vector3(-5f, 78.2f, -282.9f);
		}

		float bikeSlackRadius = 15f;
		float scaledBaseLine = bikeSlackRadius + 5f;

		providerMaximum = new Vector3(float.MaxValue, 68.0f, float.MaxValue);
        providerMinimum = new Vector3(11f, -1e4f, -1e4f);
		
		// With a radius of 15, the window runs from -1.05 to 1.05 in x and from -4.5 to 3 in y,
		// and the preferred height is 30.
		cameraSlackMax = new Vector3(0.07f * bikeSlackRadius, -12f +  1f * bikeSlackRadius, 0f);
		cameraSlackMin = new Vector3(-0.07f * bikeSlackRadius, -4.5f, 0f);
		speedForPreferredPos = new Vector3(0.0f, 1.1999999f, 0f);
		preferredPosWhileInsideSlack = new Vector3(0f, scaledBaseLine + 10f, 0f);
        cameraSpeed = new Vector3(14.4f, 2.3999999f, 0f);
		
		// A duration of 0 makes UpdateCamera use t = 1 at once, so the camera starts fully at
		// zoomOffset and zoomRotation.
		ZoomInOver(0f);
	}

	void UpdateSettingsFromScreenSize()
	{
		const float fourByThree = 4f / 3f;
		const float threeByTwo = 3f / 2f;
		
		float aspectRatio = Screen.width / (float)Screen.height;
		// Maps 4:3 to 0 and 3:2 or wider to 1; an aspect of 1.4 gives t = 0.4, and 16:9 clamps to
		// 1.
		float t = Mathf.Clamp01((aspectRatio - fourByThree) / (threeByTwo - fourByThree));
		
		cameraStartPosition = Vector3.Lerp(cameraStartPositionStandard, cameraStartPositionWidescreen, t);
		translationBias = Vector3.Lerp(translationBiasStandard, translationBiasWidescreen, t);
		zoomOffset = Vector3.Lerp(zoomOffsetStandard, zoomOffsetWidescreen, t);
		cameraOffset = Vector3.Lerp(cameraOffsetStandard, cameraOffsetWidescreen, t);
		// Setup assigns isStadium before its call, so the stadium zoom extra follows the current track.
		if (isStadium)
		{
			zoomOffset += Vector3.Lerp(extraStadiumZoomOffsetStandard, extraStadiumZoomOffsetWidescreen, t);
		}
	}
	
	public void FollowBike(Bike bike)
	{
        Bike oldBike = this.bike;
        this.bike = bike;

        // The new and the previous bike are told only when the target changes, and the new bike
        // must not be null then.
        if (oldBike != bike)
        {
            bike.CameraFocusHasChanged();
            if (oldBike != null)
            {
                oldBike.CameraFocusHasChanged();
            }
        }
	}
	
	Vector3 GetStartPosition()
	{
		Vector3 heightOffset = new Vector3(0.0f, track.GetHeightAtStartLine(), 0f);
		return cameraStartPosition + heightOffset;
	}
	
	public void RestartFromBeginning()
	{
		isStartAnimation = false;
		// Caps the point the camera blends back from at x = 150.
		if (finalPosition.x > 150f) {
			finalPosition.x = 150f;
		}
		BikeReset(0.75f);
		// Set after BikeReset has captured finalPosition as the blend's start, so the camera eases
		// from where it was to the start line.
		cameraPosition = GetStartPosition();
	}
	
	public void BikeReset(float time)
	{
        wasBikeReset = true;
        resetTime = time;
		elapsedResetTime = 0.0f;
        resetStartPos = finalPosition;
		smoothStickToGroundForce = 0f;
	}
	
	public void UpdateCamera()
	{
		Vector3 providerPosition = (Vector3)bike.riderPos;
		
		float trackHeight = track.GetInterpolatedHeightAt (providerPosition.x);
		
        float distToGroundThreshold = 2.5f;
		float distFromGround = providerPosition.y - (trackHeight + distToGroundThreshold);
		
		// A rider 10 units above the 2.5 threshold gives a force of 1.75 pulling the tracked point
		// down. The smoothed force rises slowly (rate 1.75) and falls quickly (rate 7.5).
		float stickToGroundForce = 0.175f * distFromGround;
		
		if ( stickToGroundForce > smoothStickToGroundForce )
		{
			smoothStickToGroundForce = Mathf.Lerp(smoothStickToGroundForce, stickToGroundForce, 1.75f * Time.fixedDeltaTime);
		}
		else
		{
			smoothStickToGroundForce = Mathf.Lerp(smoothStickToGroundForce, stickToGroundForce, 7.5f * Time.fixedDeltaTime);
		}
		
		if ( smoothStickToGroundForce > 0.0f )
		{
			providerPosition.y -= smoothStickToGroundForce;
		}
		else
		{
			// A negative force never lifts the point; it resets to zero so the next rise starts
			// from rest.
			smoothStickToGroundForce = 0.0f;
		}
		
		providerPosition.y = Mathf.Max(providerPosition.y, trackHeight + distToGroundThreshold);
		
		// cap providerPosition to the most limiting camera offset we can offer
		providerPosition = Vector3.Min(providerPosition, providerMaximum);
		// With Setup's bounds, this keeps the tracked y at or below 68 and the tracked x at or
		// above 11.
		providerPosition = Vector3.Max(providerPosition, providerMinimum);
		
		Vector3 camToProvider = providerPosition - cameraPosition;
		
		Vector3 preferredPosOffset = (Vector3)Vector2.zero;
		
		camToProvider += translationBias;
		
		// Outside the slack window, only the excess beyond its edge moves the camera. Inside it,
		// the camera does not chase the rider and at most drifts toward
		// preferredPosWhileInsideSlack, and any drift that leaves the window is added back.
		if ( cameraSpeed.x > ABS_FLOAT_MIN )
		{
			if ( camToProvider.x >= cameraSlackMax.x )
			{
				camToProvider.x -= cameraSlackMax.x;
			}
			else if ( camToProvider.x <= cameraSlackMin.x )
			{
				camToProvider.x -= cameraSlackMin.x;
			}
			else
			{
				if ( speedForPreferredPos.x > ABS_FLOAT_MIN )
				{
					preferredPosOffset.x = preferredPosWhileInsideSlack.x - cameraPosition.x;
					preferredPosOffset.x *= speedForPreferredPos.x * Time.fixedDeltaTime;
					camToProvider.x -= preferredPosOffset.x;
					
					if ( camToProvider.x >= cameraSlackMax.x )
					{
						preferredPosOffset.x += camToProvider.x - cameraSlackMax.x;
					}
					else if ( camToProvider.x <= cameraSlackMin.x )
					{
						preferredPosOffset.x += camToProvider.x - cameraSlackMin.x;
					}
				}
				
				// Zeroed so that inside the window only preferredPosOffset moves the camera.
				camToProvider.x = 0.0f;
			}
		}
		
		if ( cameraSpeed.y > ABS_FLOAT_MIN )
		{	
			
			if ( camToProvider.y >= cameraSlackMax.y )
			{
				camToProvider.y -= cameraSlackMax.y;
			}
			else if ( camToProvider.y <= cameraSlackMin.y )
			{
				camToProvider.y -= cameraSlackMin.y;
				if (!wasBikeReset || isStartAnimation)
				{
					// Below the window the camera drops 5.5 times faster, except during a reset
					// blend that is not the start animation.
					camToProvider.y *= 5.5f;
				}
			}
			else
			{
				if ( speedForPreferredPos.y > ABS_FLOAT_MIN )
				{
					// preferredPosWhileInsideSlack is a world height, not an offset: with a height
					// of 30, the camera at 25 and a speed of 1.2, the drift is 6 × fixedDeltaTime
					// per step.
					preferredPosOffset.y = preferredPosWhileInsideSlack.y - cameraPosition.y;
					preferredPosOffset.y *= speedForPreferredPos.y * Time.fixedDeltaTime;
					camToProvider.y -= preferredPosOffset.y;
					
					if ( camToProvider.y >= cameraSlackMax.y )
					{
						preferredPosOffset.y += camToProvider.y - cameraSlackMax.y;
					}
					else if ( camToProvider.y <= cameraSlackMin.y )
					{
						preferredPosOffset.y += camToProvider.y - cameraSlackMin.y;
					}
				}
				
				camToProvider.y = 0.0f;
			}
		}
		
		if ( wasBikeReset )
		{
			if ( isStartAnimation )
			{
				// Setup's cameraSpeed has z = 0, so with those values the camera never moves in
				// depth.
				camToProvider.Scale(cameraSpeed);
				camToProvider *= Time.fixedDeltaTime;
				
				cameraPosition += camToProvider;
				cameraPosition += preferredPosOffset;
			}
			else
			{
                // Outside the start animation the full offset applies at once, and
                // UpdateAfterBikeReset smooths it by blending finalPosition.
                cameraPosition += camToProvider;
                cameraPosition += preferredPosOffset;
			}
			
			UpdateAfterBikeReset();
		}
		else
		{
			camToProvider.Scale(cameraSpeed);
			camToProvider *= Time.fixedDeltaTime;
			
			cameraPosition += camToProvider;
			cameraPosition += preferredPosOffset;
			
			finalPosition = cameraPosition;
		}
		
		if (isZooming)
		{
			// A zero duration jumps straight to the end value.
			float t = zoomTimeDuration == 0 ? 1 : Easing.SmoothStep(zoomTime / zoomTimeDuration);
			t = Mathf.Lerp(zoomFrom, zoomTo, t);

			zoomTime += Time.deltaTime;
			// Clears only when the interpolated value is at or below 0, so a zoom toward 1 stays
			// active and holds the zoomed pose until a later zoom brings t to 0.
			isZooming = t > 0f;

			cameraOffsetWithZoom = Vector3.Lerp(cameraOffset, zoomOffset, t);
			cameraTransform.localRotation = Quaternion.Slerp(cameraRotation, zoomRotation, t);
		}
		else
		{
			cameraOffsetWithZoom = cameraOffset;
			cameraTransform.localRotation = cameraRotation;
		}
		
		UpdateTransformPosition();
	}

	public void Zoom(float from, float to, float duration)
	{
		isZooming = true;
		zoomFrom = from;
		zoomTo = to;
		zoomTime = 0f;
		zoomTimeDuration = duration;
	}
	
	public void ZoomOutOver(float duration)
	{
		Zoom(1f, 0f, duration);
	}
	
	public void ZoomInOver(float duration)
	{
		Zoom(0f, 1f, duration);
	}
	
	void UpdateAfterBikeReset()
	{
		elapsedResetTime += Time.fixedDeltaTime;
		
		float t;
		
		// Once resetTime has passed, the blend ends at t = 1 and direct following resumes on the
		// next step.
		if ( elapsedResetTime >= resetTime )
		{
			elapsedResetTime = resetTime;
			wasBikeReset = false;
			isStartAnimation = false;
			t = 1.0f;
		}
		else
		{
			// With resetTime 0.75, 0.375 s gives t = 0.5 before easing.
			t = elapsedResetTime / resetTime;
			t = Easing.QuadOut(t);	// adjust for dampening
		}
		
        finalPosition = Vector3.Lerp(resetStartPos, cameraPosition, t);
		
		// fake most of the original x-axis speed
		if ( isStartAnimation )
		{
			// Keeps the camera's x from falling behind cameraPosition.x while the start animation
			// blends.
			finalPosition.x = Mathf.Max(finalPosition.x, cameraPosition.x);
		}
	}

    void UpdateTransformPosition()
    {
        // positionWithoutZoom leaves out the zoom, giving callers the unzoomed camera position.
        positionWithoutZoom = finalPosition + cameraOffset;
        cameraTransform.position = finalPosition + cameraOffsetWithZoom;
    }
}

namespace CameraExtensionMethods
{
	public static class CameraExtensions
	{
		public static Vector2 GetViewSizeAtDistance(this Camera camera, float distance)
		{
			// The height of the view frustum at that distance: a field of view of 60 and a
			// distance of 10 give about 11.55, and an aspect of 1.5 makes the width about 17.32.
			float viewHeight = 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float viewWidth = viewHeight * camera.aspect;
			return new Vector2(viewWidth, viewHeight);
		}
	}
}
