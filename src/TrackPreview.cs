/*
 * Shows a track in its own scene and lets the user place annotation signs on it. PreviewTrack
 * loads the scene, then calls LoadTrack, which builds the mesh, places the camera and background
 * and loads the saved signs; Update does nothing until that finishes. Gesture handlers registered
 * in OnEnable fill dragDiff, zoomSpeed and the touch flags, and each frame Update uses them to pan
 * and zoom the camera or move the selected object, then decays them. A tap that saw no drag, pinch
 * or menu hit adds a sign where it meets the z=0 plane.
 */
using Drasania.Net;
using UnityEngine;
using CameraExtensionMethods;

public class TrackPreview : MonoBehaviour {
	
	private bool trackLoaded = false;
	
	[SerializeField]
	private Annotations annotations = null;
	
	private bool startedOnSign = false;
	
	private float selectedObjectTime = 0;
	
	private Annotations.AnnotationType currentSignType = Annotations.AnnotationType.Green;
	
	private GameObject m_currentObject;
	/// <summary>
	/// Acts only on a real change. Replacing a non-null object records selectedObjectTime, which
	/// sets the pulse phase in Update. When the old value was null, the new object's scale is reset
	/// to one.
	/// </summary>
	private GameObject currentObject {
		get { return m_currentObject; }
		set {
			if ( m_currentObject!=value ) {
				if ( m_currentObject!=null ) {
					selectedObjectTime = Time.realtimeSinceStartup;
				}
				else {
					value.transform.localScale = Vector3.one;
				}
				m_currentObject = value;
			}
		}
	}
	
	public void Save() {
		annotations.SaveAnnotations(descriptor);
	}
	
	/// <summary>
	/// Uses the debug start track. An empty name or "random" picks a random division and track,
	/// whose filename is then looked up below. The break leaves only the inner loop, so a later
	/// division with the same filename overrides an earlier match. With no match, this logs an
	/// error and returns null.
	/// </summary>
	public TrackDescriptor LoadTrackDescriptor()
	{
		string trackName = DebugSettings.instance.startTrack;
		TrackDescriptor trackDesc = null;
		
		// The random pick and the search both index into divisions, so defaults are loaded if the
		// list is missing.
		if (Divisions.instance.divisions==null) {
			Divisions.instance.LoadDefaults(false);
		}
		
		if ( string.IsNullOrEmpty(trackName) || trackName == "random" ) {
			// The int Random.Range excludes its upper bound, so the index is within [0, Count).
			// This needs at least one division and one track.
			int randomIndex = Random.Range(0, Divisions.instance.divisions.Count);
			DivisionDescriptor division = Divisions.instance.divisions[randomIndex];
			int trackIndex = Random.Range(0, division.tracks.Count);
			trackDesc = division.tracks[trackIndex];
			trackName = trackDesc.filename;
		}
		
		foreach (DivisionDescriptor div in Divisions.instance.divisions)
		{
			foreach (TrackDescriptor track in div.tracks)
			{
				if (track.filename == trackName)
				{
					trackDesc = track;
					break;
				}
			}
		}
		if (trackDesc == null)
		{
			Debug.LogError("No track found");
		}
		return trackDesc;
	}
	
	/// <summary>
	/// A debug environment override is written into the descriptor itself, so later readers of it
	/// see the override. The settings are read from Environments/&lt;name&gt;.json. A missing file
	/// is rethrown as a general Exception that carries the name; other errors pass through.
	/// </summary>
	private MutableDictionary LoadEnvironmentInfo(TrackDescriptor trackDesc)
	{
		MutableDictionary environmentInfo;
		
		// DEBUG
		string environmentInDebug = DebugSettings.instance.environment;
		if (!string.IsNullOrEmpty(environmentInDebug) && environmentInDebug != "default")
		{
			trackDesc.environment = environmentInDebug;
		}

        try {
		    environmentInfo = new MutableDictionary(Paths.AppContentDataPath + "/Environments/" + trackDesc.environment + ".json");
        }	catch (System.IO.FileNotFoundException) {
            throw new System.Exception("Can't find environment \"" + trackDesc.environment + "\"");
        }
		return environmentInfo;
	}
	
	[SerializeField]
	private TrackLayer trackLayer;
	
	[SerializeField]
	private Camera camera;
	
	[SerializeField]
	private Camera menuCamera;
	
	private TrackMesh trackMesh;
	
	private TrackDescriptor descriptor;
	
	/// <summary>
	/// Added to the start position in LoadTrack; its y also shifts the vertical pan limits in
	/// Update.
	/// </summary>
	private Vector3 cameraOffset = new Vector3(0,50,-190);
	
	/// <summary>
	/// Order matters. The descriptor is stored for Save, the mesh must exist before the camera and
	/// background read it, and trackLoaded is set last so Update never touches trackMesh early.
	/// </summary>
	public void LoadTrack(TrackDescriptor descriptor, GameSystem.GameMode mode) {
		this.descriptor = descriptor;

		var environmentInfo = LoadEnvironmentInfo(descriptor);
		trackMesh = trackLayer.CreateTrack(environmentInfo, descriptor, mode, 0, null);
		trackLayer.SetCameraViewSize(camera);

		Vector3 cameraPos = new Vector3();
		// The camera sits above the track surface at the start-lap x, plus the offset: start 100
		// at height 20 gives (100, 70, -190).
		cameraPos.x = trackMesh.startLapPosition;
		cameraPos.y = trackMesh.GetInterpolatedHeightAt(cameraPos.x);
		cameraPos.z = 0;
		
		camera.transform.position = cameraPos + cameraOffset;
		
		CreateBackground();
		
		annotations.LoadAnnotations(descriptor, OnPressAnnotationSign);
		
		trackLoaded = true;
	}
	
	/// <summary>
	/// Stashes the current menu and loads the preview scene with the track name and lap count as
	/// loading text. Any exception in the callback, including a missing TrackPreview, is logged and
	/// not rethrown.
	/// </summary>
	public static void PreviewTrack(TrackDescriptor trackDesc, GameSystem.GameMode mode) {
		MenuSystem.instance.Stash();
		string loadingText = string.Format("{0}\n{1} {2}", trackDesc.name, trackDesc.laps, ((trackDesc.laps == 1) ? "圈" : "圈"));
        var args = new SceneLoader.Arguments();
        args.loadingText = loadingText;
		SceneLoader.Load(Scenes.trackPreview, delegate() {
			try	{
				TrackPreview preview = FindObjectOfType(typeof(TrackPreview)) as TrackPreview;
				preview.LoadTrack(trackDesc, mode);
			} catch (System.Exception e) {
				Debug.LogError(e);
			}
		}, delegate() {
		}, args);
	}
	
	private void Start() {
		MenuSystem.instance.StartWithFirstChildMenu();
	}
	
	/// <summary>
	/// The background covers the drive area plus a 300-unit margin on each axis, at z 5, behind the
	/// track plane. The texture repeats every 5 units, so a width of 1300 gives a scale of 260.
	/// </summary>
	private void CreateBackground() {
		Sprite sprite = Sprite.Create("Background", "Backgrounds/holodeck/holodeck", "Materials/Textured");
		sprite.size = trackMesh.driveAreaBounds.size + new Vector3(300,300,0);
		sprite.transform.position = new Vector3(0, 0, 5) + (Vector3)(Vector2)trackMesh.driveAreaBounds.center;
		sprite.ReMesh();
		sprite.initialized = true;
		
		sprite.SetTextureScale(new Vector2(sprite.size.x / 5, sprite.size.y / 5));
	
		sprite.renderer.material.renderQueue = 2002;
	}
	
	void Update() {
		if(!trackLoaded) return;
		
		float dragDrag = 0.1f;
		float zoomDrag = 0.15f;
		float zoomSpeedModifier = 0.05f;
		
		trackLayer.SetCameraViewSize(camera);
		
		// The wheel axis is scaled by 0.001 and must then exceed 0.01, so only raw values above 10
		// count. A scroll of 0.02 sets zoomSpeed to -0.4, which changes the FOV by -0.02 this
		// frame.
		float scroll = Input.GetAxis("Mouse ScrollWheel") * 0.001f;
		if(Mathf.Abs(scroll) > 0.01f) {
			zoomSpeed = -scroll / zoomSpeedModifier;
		}
		
		float fieldOfView = camera.fieldOfView + zoomSpeed * zoomSpeedModifier;
		// The field of view stays between 10 and 50 degrees, whether changed by the wheel or by a
		// pinch.
		camera.fieldOfView = Mathf.Clamp(fieldOfView, 10f, 50f);
		
		// Unless the drag began on a sign, the camera moves opposite to the world-space drag, so
		// the track follows the finger.
		if(!startedOnSign) {
			Vector3 cameraPos = camera.transform.position;
			cameraPos -= dragDiff;
			float z = cameraPos.z;
			
			Bounds trackBounds = trackMesh.driveAreaBounds;
			float minYOfTrack = trackBounds.center.y - (trackBounds.size.y / 2);
			float maxYOfTrack = trackBounds.center.y + (trackBounds.size.y / 2);
			float minXOfExcess = 20f;
			
			// The camera y stays within the drive area's vertical span, shifted up by the offset's
			// 50.
			cameraPos.y = Mathf.Clamp(cameraPos.y, minYOfTrack + cameraOffset.y, maxYOfTrack + cameraOffset.y);
			
			// The left limit is the start lap minus 20 plus half the view width at the camera's z;
			// the right limit is the finish line. With start 100 and a view width of 400, the left
			// limit is -120.
			cameraPos.x = Mathf.Clamp(
									  cameraPos.x, 
									  trackMesh.startLapPosition - (minXOfExcess + camera.GetViewSizeAtDistance(z).x / 2), 
									  trackMesh.finishLinePosition
									  );
			
			camera.transform.position = cameraPos;
		}else if(currentObject!=null) {
			Vector3 pos = currentObject.transform.position + (Vector3)dragDiff;
			
			float minHeight = trackMesh.GetInterpolatedHeightAt(pos.x) + 3;
			
			pos.y = Mathf.Max(pos.y, minHeight);
			
			currentObject.transform.position = pos;
		}
		
		// After a flick, the motion keeps 90% each frame for inertia; otherwise it is cleared, so
		// a drag moves only by the latest delta. Zoom keeps 85% each frame.
		dragDiff = isFlicking ? dragDiff * (1 - dragDrag) : Vector3.zero;
		zoomSpeed *= (1 - zoomDrag);
		
		// Pulses the selected object's scale by 1 ± 0.075, with a one-second sine period counted
		// from selectedObjectTime.
		if ( currentObject != null ) {
			float sineTime = 2*Mathf.PI;
			float sineStrength = 0.075f;
			currentObject.transform.localScale = Vector3.one + Vector3.one * Mathf.Sin((Time.realtimeSinceStartup-selectedObjectTime)*sineTime)*sineStrength;
		}
		
		// The cancel and zoom flags are cleared only after every finger is lifted.
		if ( touchCanceled && Input.touchCount==0 ) {
			touchCanceled = false;
			isZoom = false;
		}
	}
	
	void OnDragStart(DragInfo info) {
		isDraging = true;
		dragDiff = Vector3.zero;
		isFlicking = false;
	}
	
	/// <summary>
	/// Projects the previous and current screen points onto the z=0 plane and keeps their
	/// difference as world motion, leaving z unchanged. If either ray misses the plane, dragDiff is
	/// left as it was.
	/// </summary>
	void OnDrag(DragInfo info){
		Vector3? fromPosition = ScreenToWorld(info.pos - info.delta);
		Vector3? toPosition = ScreenToWorld(info.pos);
		
		if(fromPosition.HasValue && toPosition.HasValue) {
			var diff = toPosition - fromPosition;
			lastDiff = dragDiff = new Vector3(diff.Value.x, diff.Value.y, dragDiff.z);
		}		
	}
	
	private bool isZoom = false;

	private bool isDraging = false;
	
	private bool isFlicking = false;
	
	private Vector3 lastDiff = new Vector3();
	
	private bool touchedMenu = false;
	
	private bool touchCanceled = false;
	
	/// <summary>
	/// Counts as a flick if the gesture says so or the last move exceeded 4 world units (squared
	/// length 16). A drag that began on a sign keeps no inertia.
	/// </summary>
	void OnDragEnd(DragInfo info) {
		isDraging = false;
		isFlicking = (info.isFlick || lastDiff.sqrMagnitude > 16);
		if(isFlicking) dragDiff = lastDiff;
		if ( startedOnSign ) {
			dragDiff = lastDiff = Vector3.zero;
		}
		startedOnSign = false;
	}
	
	/// <summary>
	/// Intersects the camera ray with the z=0 plane; returns null when the ray is parallel to it or
	/// points away.
	/// </summary>
	Vector3? ScreenToWorld(Vector2 positionOnScreen) {
		
		Ray ray = camera.ScreenPointToRay(positionOnScreen);
		
		float enter;
		if(plane.Raycast(ray, out enter)) {
			return ray.GetPoint(enter);
		}
		
		return null;
	}
	
	Plane plane = new Plane(new Vector3(0,0,1), new Vector3());
	private Vector3 dragDiff;
	
	private float zoomSpeed = 0;
	
	/// <summary>
	/// Pinch magnitude sets zoomSpeed directly. isZoom makes touches during the pinch count as
	/// canceled.
	/// </summary>
	void OnPinch(PinchInfo info) {
		zoomSpeed = info.magnitude;
		isZoom = true;
	}
	
	/// <summary>
	/// These subscriptions are removed in OnDisable, so the handlers do not run while the component
	/// is disabled.
	/// </summary>
	void OnEnable() {
		Gesture.onDraggingE       += OnDrag;
		Gesture.onDraggingStartE  += OnDragStart;
		Gesture.onDraggingEndE    += OnDragEnd;
		Gesture.onPinchE          += OnPinch;
	    Gesture.onTouchDownE 	  += OnTouchStarted;
		Gesture.onTouchE 		  += OnTouchHandler;
	    Gesture.onTouchUpE 		  += OnTouchEndedHandler;
	}
	
	void OnDisable() {
		Gesture.onDraggingE       -= OnDrag;
		Gesture.onDraggingStartE  -= OnDragStart;
		Gesture.onDraggingEndE    -= OnDragEnd;
		Gesture.onPinchE          -= OnPinch;
		Gesture.onTouchDownE 	  -= OnTouchStarted;
		Gesture.onTouchE 		  -= OnTouchHandler;
	    Gesture.onTouchUpE 		  -= OnTouchEndedHandler;
	}
	
	/// <summary>
	/// Calls OnTouchCancel at most once until Update clears touchCanceled. Once a drag or zoom is
	/// seen, the cancel flag stays set for the rest of the touch.
	/// </summary>
	void OnTouchHandler(Vector2 pos) {
		if ( !isZoom && !isDraging && !touchedMenu ) {
			OnTouch(pos);
		}
		else {
			if ( !touchCanceled ) {
				OnTouchCancel(pos);
			}
		}
		
		touchCanceled = touchCanceled || isDraging || isZoom;
	}
	
	/// <summary>
	/// Casts from the menu camera on all layers across its clip range. Any hit marks the touch as a
	/// menu touch, so it will not add a sign.
	/// </summary>
	void OnTouchStarted(Vector2 pos) {
		Ray ray = menuCamera.ScreenPointToRay(pos);
		RaycastHit hit;
		int layerMask = -1; // everything
		float maxDistance = menuCamera.farClipPlane - menuCamera.nearClipPlane;
		
		touchedMenu = Physics.Raycast(ray, out hit, maxDistance, layerMask);
	}
	
	/// <summary>
	/// touchedMenu is reset at the end of every touch, whether or not the touch was handled.
	/// </summary>
	void OnTouchEndedHandler(Vector2 pos) {
		if ( !touchCanceled && !touchedMenu ) {
			OnTouchEnded(pos);
		}
		
		touchedMenu = false;
	}
	
	void OnTouch(Vector2 pos) {
	}
	
	/// <summary>
	/// Adds a sign only if the touch did not start on a sign and its ray meets the plane.
	/// </summary>
	void OnTouchEnded(Vector2 pos) {
		Vector3? touchWorldPoint = ScreenToWorld(pos);
		if ( !startedOnSign && touchWorldPoint.HasValue ) {
			AddAnnotation(touchWorldPoint.Value);
		}
		
		startedOnSign = false;
	}
	
	void OnTouchCancel(Vector2 pos) {
	}
	
	/// <summary>
	/// Only points at least 3 units above the track surface are accepted; others are ignored. The
	/// new sign becomes the selected object and starts pulsing.
	/// </summary>
	void AddAnnotation(Vector2 position) {
		float minHeight = trackMesh.GetInterpolatedHeightAt(position.x) + 3;
		if ( position.y >= minHeight ) {
			position.y = Mathf.Max(position.y, minHeight);
			currentObject = annotations.AddAnnotation(currentSignType, position, OnPressAnnotationSign);
		}
	}
	
	/// <summary>
	/// Pressing a sign removes it. startedOnSign stops the drag from panning and stops the touch
	/// end from adding a sign, and the selection ends as null. Returns true.
	/// </summary>
	bool OnPressAnnotationSign(AnnotationSign o) {
		currentObject = o.gameObject;
		startedOnSign = true;
		
		//Remove Sign
		Destroy(o.gameObject);
		startedOnSign = true;
		currentObject = null;
		return true;
	}
	
	/// <summary>
	/// The chosen type applies to signs added afterwards.
	/// </summary>
	public void SetSignType(Annotations.AnnotationType type) {
		currentSignType = type;
	}
}
