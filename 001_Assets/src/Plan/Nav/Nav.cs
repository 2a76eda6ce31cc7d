using System;
using UnityEngine;
using DrabeTo;
using DrabeTo.Repo;
using Newtonsoft.Json;


namespace Plan
{

public class NavController
{
	// RaycastHit positions are in world coords.
	// Convert points to local coords before performing any space math.
	readonly static float ZFightNudge = 0.2f;   // total hack

	const float ToZoomInScale  = 0.02f;
	const float ToZoomOutScale = 0.02f;

	NavTracker   _nav;
	NavViewState _startState;
	Vector3      _startTouchAnchor;

	public void BindToNavTracker(NavTracker nav)
	{
		this._nav = nav;
	}

	void onGesturePan(in TouchState touch)
	{
		if(_nav.RaycastFromViewport(touch.CenterUV, SurfaceLayers.Nav, out RaycastHit rayHit)) {
		    // Moving the anchor by this offset keeps the ground point first touched under the
		    // fingers.
		    Vector3 offset = _startTouchAnchor - rayHit.point;
		    offset.y = 0;		// delegate Y offset to camera, not to WAN
		    _nav.OffsetAnchorPos(offset, immediateUpdate:false);
		}
	}

	void onGesturePinch(in TouchState touch)
	{
		float pinchDelta = 0;
		Vector2 pinchStart = touch.Finger[0].PosStart - touch.Finger[1].PosStart;
		Vector2 pinchEnd   = touch.Finger[0].Pos      - touch.Finger[1].Pos;

		pinchDelta = (pinchStart.magnitude - pinchEnd.magnitude) * touch.mmPerPixel;
		float zoomDelta = (pinchDelta < 0) ? pinchDelta*ToZoomInScale : pinchDelta*ToZoomOutScale;
		// Always scaled from the distance at gesture start, not accumulated per frame. Fingers 20
		// mm closer give zoomDelta 0.4, so the distance grows by e^0.4 ≈ 1.49.
		float zoomDist = _startState.camDist * Mathf.Exp(zoomDelta);

		// Vector2.Angle() only measures positive angles, but we want signed angle
		float dot = pinchStart.x * pinchEnd.x + pinchStart.y * pinchEnd.y;
		// atan2(cross, dot) gives the signed turn from the start to the end finger vector, in
		// (-180°, 180°].
		float rotDelta = Mathf.Atan2((pinchStart.x * pinchEnd.y) - (pinchStart.y * pinchEnd.x), dot) * Mathf.Rad2Deg;

		Vector3 viewAngles = new Vector3(_startState.viewAngles.x, _startState.viewAngles.y + rotDelta, 0);
		_nav.RepositionCamera(viewAngles, zoomDist);

		// pinch gesture requires a pan gesture to match horizontal displacement of two fingers
		onGesturePan(in touch);
	}

	void onGestureOrbit(in TouchState touch)
	{
		Vector2 fingerDelta = touch.mmPerPixel * touch.CenterDisplacement;

	    const float xScale = 1f;
	    const float yScale = 1.5f;

	    // Vertical finger travel changes pitch at 1°/mm. Horizontal travel changes yaw at 1.5°/mm.
	    float pitch = (fingerDelta.y * xScale);
	    float yaw   = (fingerDelta.x * yScale);

		Vector3 viewAngles = new Vector3(
			_startState.viewAngles.x + pitch,
			_startState.viewAngles.y - yaw,
			0);
		_nav.RepositionCamera(viewAngles, _startState.camDist);
	}

    // return true also means "don't swallow the event; pass it on to other controllers"
	public bool OnTouchUpdate(TouchState touch)
	{
        bool shouldDispatch = true;

		switch(touch.Status) {
			case TouchStatus.Tap:
				if(touch.FingerCount == 1) {
					// Note: assumes touch is still at CenterStartUV
					_nav.CASpace.NodeSpace.NodeRaycast(touch.CenterStartUV, touch.mmPerPixel, null, out SpaceNode spNode);
					if(spNode == null && _nav.RaycastFromViewport(touch.CenterStartUV, SurfaceLayers.All, out RaycastHit rayHit)) {
					    // User touched somewhere with no extant location node, so place a new one
					    Vector3 newPos = rayHit.point + ZFightNudge * rayHit.normal;
					    spNode = _nav.CASpace.NodeSpace.PlaceNewLocation(newPos, Vector3.one, rayHit.normal);
					}
					if(spNode != null) {
						Runtime.EnqueueAction(delegate() {
						    spNode.InvokeActor();
						}, timeDelay:0.05f);
					}
				}
				break;
			case TouchStatus.Starting: {
				// Initial touchpoint for multi-finger gesture.
				// We need to make note of initial camera state before changes.
				_nav.GetViewState(out _startState);
				// Pan, pinch and orbit all rely on the anchor and view state captured here.
				if(_nav.RaycastFromViewport(touch.CenterStartUV, SurfaceLayers.Nav, out RaycastHit rayHit)) {
					_startTouchAnchor = rayHit.point;
				}
				else {
					// With no nav surface (or nav-plane fallback) under the fingers, no anchor is
					// set, and the event is not passed on.
					shouldDispatch = false;
				}
				}
				break;
			case TouchStatus.Dragging:
				switch(touch.Gesture) {
					case TouchGesture.Pan:   	onGesturePan  (in touch); 	break;
					case TouchGesture.Pinch: 	onGesturePinch(in touch); 	break;
					case TouchGesture.Dolly: 	onGestureOrbit(in touch); 	break;
					default: 					break;
				}
				break;
			default:
				break;
		}
        return shouldDispatch;
	}
}


public class NavTracker : MonoBehaviour, ICamControlDelegate
{
	[NonSerialized] public CASpace CASpace;

	[NonSerialized]
	public float MoveSpeed = 10;

	[SerializeField] Transform _viewAnchor;		// this is what orbits around
	[SerializeField] Camera    _viewCamera;		// ultimately sits along a ray originating at _viewAnchor

	NavController _navController = new NavController();
	INavCurves _navCurves = new NavCurves_Behind();

	static readonly LayerMask[] _layers = new LayerMask[(byte)SurfaceLayers.Count];

	bool _ignoreStick = false;
	SmoothVector3 _stick;
	SmoothVector2 _yoke;

	SmoothVector3 _viewAnchorRot;
	SmoothVector3 _viewAnchorPos;
	SmoothFloat _viewCameraDist;

	bool _cameraUpdating = false;
	Plane _navPlane; 								// if no surface in collision mask, we can use this

	NavCameraParams _cam;

	CameraMode _camMode;
	CamControl _camControl;
	Container _container;

	const float CAM_NATURAL_EYE_HEIGHT = 1.5f;

  	// singularity override when we pass through zero
	float _overrideDir;
	float _overrideAlt;
	float _overrideXTrail;
	// For XTrail bulge that's not dependent on
	// passing through zero:
	float _overrideAltLow;
	float _overrideAltHigh;

	// We need to make sure the outer bubble boundary doesn't get clipped by farClipPlane,
	// so the far clip plane is capped to this limit.
	const float _FarClipLimit = 15000.0f;

	void Awake()
	{
		_container = GetComponentInParent<Container>();

		_viewCameraDist.TimeSmooth = 0.18f;
		_viewAnchorPos .TimeSmooth = 0.18f;
		_viewAnchorRot .TimeSmooth = 0.04f;

		_stick.TimeSmooth = 0.6f;
		_yoke .TimeSmooth = 0.6f;

		_navController.BindToNavTracker(this);

		// The table is static. It is filled by an Awake that still finds entry 0 empty, and All is
		// the union of Nav and Aux.
		if(_layers[0] == 0) {
			_layers[(byte)SurfaceLayers.Nav ] = LayerMask.GetMask("NavSurfaces");
			_layers[(byte)SurfaceLayers.Aux ] = LayerMask.GetMask("AuxSurfaces");
			_layers[(byte)SurfaceLayers.All ] = _layers[(byte)SurfaceLayers.Nav] | _layers[(byte)SurfaceLayers.Aux];
		}
	}

	// Ground altitude under the view anchor, relative to this transform
	public float GroundAltitudeAtPos()
	{
		float groundAltitude = 0;
		if(RaycastXZ(_viewAnchor.position, SurfaceLayers.Nav, out Vector3 navPlanePos)) {
			groundAltitude = navPlanePos.y - transform.position.y;
		}
		// Zero when nothing is hit. Otherwise the result is relative to this transform's Y.
		return groundAltitude;
	}

	public float NavPlaneGlobalY {
		set { _navPlane = new Plane(new Vector3(0,1,0), new Vector3(0,value,0)); }
	}

	// Set a world-coordinates navplane...
	public void OnContainerRealloc(CordSpaceInfo spaceInfo)
	{
		_cam.altitudeMin = CAM_NATURAL_EYE_HEIGHT;
		_cam.altitudeMax = spaceInfo.MaxY;
		// The reset altitude of 400 is clamped into [1.5, MaxY] by SetAltitude.
		_camControl?.SetMinMax(_cam.altitudeMin, _cam.altitudeMax, 400);

		NavPlaneGlobalY = transform.position.y;		// nav plane is the same Y as container root

		// Snaps the anchor onto the ground beneath it, without smoothing.
		OffsetAnchorPos(Vector3.zero, immediateUpdate:true);
	}

	public Container container { get { return _container; } }

	public Camera viewCamera { get { return _viewCamera; } }

	public Transform viewAnchor { get { return _viewAnchor; } }

	public void BindNavUI(CASpace CA)
	{
		_camControl = CA.CamControl;
		_camControl.Delegate = this;
		this.CASpace = CA;
	}

	public CameraMode CameraMode
	{
		get { return _camMode; }
		set {
		  switch(value) {
		  case CameraMode.BirdsEye: 	_navCurves = new NavCurves_BirdsEye();     break;
		  case CameraMode.Ortho: 	    _navCurves = new NavCurves_Horizontal();   break;
		  case CameraMode.FirstPerson:  _navCurves = new NavCurves_Horizontal();   break;
		  default: 				        _navCurves = new NavCurves_Behind();       break;
		  }
		  _cam.magicInterp = true;   // default to true when changing camera mode
		  _camMode = value;
		  // A negative value disables the trail blend in OnAltChanged until RepositionCamera sets
		  // it again.
		  _overrideAlt = -1; // reset
		  _viewCameraDist.Touch();   // ensure update()
		}
	}

	public string ExportCameraState()
	{
		// Targets are exported, so a camera in motion is saved at its destination. The position is
		// relative to this transform, and import adds it back.
		Vector3 localPos = _viewAnchorPos.Target - transform.position;
		Vector3 localRot = _viewAnchorRot.Target;
		return JsonConvert.SerializeObject(new CamState {
			alt  = _cam.altitude, d = _viewCameraDist.Target,
			px   = localPos.x, py = localPos.y, pz = localPos.z,
			rx   = localRot.x, ry = localRot.y, rz = localRot.z,
			fov  = (int)_viewCamera.fieldOfView, ortho = _viewCamera.orthographic,
			mode = _camMode.ToString(), vers = 1
		});
	}

	public bool ImportCameraState(string camStateBuf, bool animate)
	{
		if(camStateBuf.Length == 0) return false;

		CamState camState;
		Vector3 localPos;
		try {
		camState = JsonConvert.DeserializeObject<CamState>(camStateBuf);
		}
		catch(Exception e) {
			Debug.LogWarning("ImportCameraState failed: "+ e);
			return false;
		}

		// These disregard max/min constraints, but we're pretty much trusting the JSON blob
		// to be in a self-consistent state anyway.
		localPos = new Vector3(camState.px, camState.py, camState.pz);
		if(animate) {
			_viewCameraDist.Target = camState.d;
			_viewAnchorPos.Target  = localPos + transform.position;
			_viewAnchorRot.Target  = new Vector3(camState.rx, camState.ry, camState.rz);
		}
		else {
			_viewCameraDist.Reset(camState.d);
			_viewAnchorPos.Reset (localPos    + transform.position);
			_viewAnchorRot.Reset (new Vector3(camState.rx, camState.ry, camState.rz));
		}
		_viewCamera.fieldOfView = camState.fov;
		_viewCamera.orthographic = camState.ortho;
		CameraMode mode;
		try {
			// An unknown mode name falls back to FromBehind.
			mode = (CameraMode)Enum.Parse(typeof(CameraMode), camState.mode);
		}
		catch(Exception) {
			mode = CameraMode.FromBehind; // fallback
		}
		// OnAltChanged below sets new targets for the distance and anchor pitch from alt and the
		// curves, replacing d and rx.
		CameraMode = mode;	// this will reset a few things
		// set altitude after setting mode; can only set altitude once we've determined valid bounds
		OnAltChanged(camState.alt);
		return true;
	}

	// This recalculates the trail, view camera distance and view anchor rotation
	// based on the current altitude and settings.
	public void OnAltChanged(float newAltitude)
	{
		newAltitude = Mathf.Clamp(newAltitude, _cam.altitudeMin, _cam.altitudeMax);
		float oldAltitude = _cam.altitude;
		float oldXTrail = _cam.xTrail;
		_cam.altitude = newAltitude;
		_navCurves.UpdateCameraParamsForAltitude(ref _cam);
		  
		float newAlt = _cam.altitude;

		// if _overrideAlt > 0, we just passed 0 and the trail needs to be fudged.
		if(_overrideAlt > 0) {
			float diffAlt = newAlt - oldAltitude;		// Note: newAlt is already adjusted (by the time we return from UpdateCameraParamsForAltitude)
			float d = Mathf.Sign(diffAlt);
			if(Mathf.Abs(diffAlt) > 0.0001f && d != _overrideDir) {
				// Captures the gap between the gesture's trail and the curve's trail at the
				// altitude where the direction of change was set. That gap is then faded out over
				// [altitudeMin, max(10×alt, xTrail)].
				_overrideXTrail = oldXTrail - _cam.xTrail;
				_overrideAlt = oldAltitude;
				_overrideAltLow = _cam.altitudeMin;
				_overrideAltHigh = Mathf.Max(oldAltitude*10, _cam.xTrail);
				// Sign() only yields ±1, so after RepositionCamera sets -100 the first real change
				// always captures a new blend window.
				_overrideDir = d;
			}
			// Outside the window the trail follows the curves alone, and the override stays off
			// until the next RepositionCamera.
			if(_cam.altitude <= _overrideAltLow || _cam.altitude >= _overrideAltHigh) {
				_overrideAlt = -1;
			}
			else {
				float x = newAlt - _overrideAlt;
				// x is the normalized distance from _overrideAlt to the window edge, in [-1, 1].
				// Example: override 100, low 1.5, high 1000, alt 550 gives x = 0.5, y = 0.5, so
				// 25% of the gap is added.
				x = x<0 ? x/(_overrideAlt-_overrideAltLow) : x/(_overrideAltHigh-_overrideAlt);
				float y = 1.0f - Mathf.Abs(x);	// full -> 0 -> full
				_cam.xTrail += _overrideXTrail * (y*y);
			}
		}

		// The camera distance defines a hypotenuse that we want to keep regardless of trail length.
		// We compute the corresponding pitch of the viewAnchor that satisfies both trail and altitude (hypotenuse)
		var anchorRotate = _viewAnchorRot.Target;
		// Below 0.01 the trail gives a near-zero divisor, so the anchor looks straight down.
		if(_cam.xTrail < 0.01f)
			anchorRotate.x = 90;
		else
			anchorRotate.x = Mathf.Atan(newAlt / _cam.xTrail) * Mathf.Rad2Deg;
		_viewAnchorRot.Target  = anchorRotate;

		// Hypotenuse of altitude and trail. Example: altitude 30, trail 40 gives distance 50 at a
		// pitch of 36.87°.
		_viewCameraDist.Target = Mathf.Sqrt(newAlt*newAlt + _cam.xTrail*_cam.xTrail);
	}

    // Recalc viewCameraDist and altitude as necessary
	public void RepositionCamera(Vector3 anchorRotate, float camDist)
	{
		// The lower limit keeps sin ≥ sin 5° ≈ 0.087, so the divisions by sinAngle below stay
		// finite.
		anchorRotate.x = Mathf.Clamp(anchorRotate.x, 5, 90);	// limit pitch angle
		_viewAnchorRot.Target = anchorRotate;

		float pitchRad = anchorRotate.x * Mathf.Deg2Rad;
		float sinAngle = Mathf.Sin(pitchRad);
		float cosAngle = Mathf.Cos(pitchRad);

		// Example: distance 100 at a 30° pitch gives altitude 50 and trail 86.6.
		float newAltitude = camDist * sinAngle;
		float newTrail    = camDist * cosAngle;

		// We set the altitude based on pitch angle and distance.
		// But the user may have pinched to an impossible altitude setting, so we
		// constrain it to upper & lower bounds, while shifting to accommodate by adjusting camDist.
		if(newAltitude < _cam.altitudeMin) {
			newAltitude = _cam.altitudeMin;
			camDist = newAltitude / sinAngle;
		}
		else if(newAltitude > _cam.altitudeMax) {
			newAltitude = _cam.altitudeMax;
			camDist = newAltitude / sinAngle;
		}
		_cam.altitude = newAltitude;

        // Now recalculate and update object state based on latest settings
		_navCurves.UpdateCameraParamsForAltitude(ref _cam);

		// Because navCurves are based on altitude, instead of pitch angle,
		// the hypotenuse may be wrong and we need to correct for it (ie, _cam.xTrail may need fudging)
		if(_cam.magicInterp) {
			_overrideAlt = _cam.altitude;
		}
		// The trail comes from the gesture, not the curves. The difference is kept so OnAltChanged
		// can fade it out on later altitude changes.
		_overrideXTrail = newTrail - _cam.xTrail;
		_cam.xTrail     = newTrail;
		_overrideDir = -100;
		_overrideAltLow  = _cam.altitudeMin;
		_overrideAltHigh = Mathf.Max(newAltitude*10, _cam.xTrail);

		_viewCameraDist.Target = camDist;
	}

	public void GetViewState(out NavViewState state)
	{
		state.camDist    = _viewCameraDist.Current;
		state.viewAnchor = _viewAnchorPos.Current;
		state.viewAngles = _viewAnchorRot.Current;
		// Gestures build their targets from this wrapped yaw, so the smoother is reset to it.
		// Otherwise it would sweep a full turn from the unwrapped current value.
		state.viewAngles.y = Mathf.Repeat(state.viewAngles.y + 3600, 360);

		if(!Mathf.Approximately(state.viewAngles.y, _viewAnchorRot.Current.y)) {
			_viewAnchorRot.Reset(state.viewAngles);	// this is working against a smoother, so we need to be timely
		}
    }

	public void OffsetAnchorPos(Vector3 offset, bool immediateUpdate=false)
	{
		Vector3 xzAnchorPos = _viewAnchor.position + offset;

		// When nothing is hit, the anchor target is left unchanged.
		if(RaycastXZ(xzAnchorPos, SurfaceLayers.Nav, out Vector3 hitPos)) {
			hitPos.y += offset.y;
	        _viewAnchorPos.Target = hitPos;
			if(immediateUpdate) {
				_viewAnchorPos.Current = hitPos;
			}
	    }
	}

	public bool Raycast(SurfaceLayers layers, Ray ray, out RaycastHit rayHit)
	{
		// After the nav-plane fallback, only point and normal are set. The collider and other hit
		// fields stay default.
		bool hitSomething = Physics.Raycast(ray, out rayHit, _cam.altitudeMax+500, _layers[(byte)layers]);
        // hit plane is a fallback in case we missed all other surfaces...
        if(!hitSomething && (layers == SurfaceLayers.All || layers == SurfaceLayers.Nav)) {
            if(_navPlane.Raycast(ray, out float hitDist)) {
                hitSomething = true;
                rayHit.point = ray.GetPoint(hitDist);
                rayHit.normal = _navPlane.normal;
            }
        }
        return hitSomething;
	}

	public bool RaycastXZ(Vector3 xzPos, SurfaceLayers layers, out Vector3 hitPos)
	{
		if(Raycast(
			layers,
			new Ray(
				new Vector3(xzPos.x, transform.position.y+_cam.altitudeMax, xzPos.z),
				Vector3.down
			),
			out RaycastHit rayHit
		)) {
			hitPos = new Vector3(xzPos.x, rayHit.point.y, xzPos.z);
			return true;
		}
		hitPos = default(Vector3);
		return false;
	}

	public bool RaycastFromViewport(Vector2 viewportUV, SurfaceLayers layers, out RaycastHit rayHit)
	{
		Ray ray = _viewCamera.ViewportPointToRay(viewportUV);
		return Raycast(layers, ray, out rayHit);
	}

	public bool OnTouchUpdate(TouchState touchState)
	{
		return _navController.OnTouchUpdate(touchState);
	}

	public void OnStickUpdate(StickState stick)
	{
		bool ignore = stick.IsKeyboardBusy || stick.IsTouchCaptured;
		if(_ignoreStick != ignore) {
			_ignoreStick = ignore;
			// Input held while ignored would otherwise resume as leftover motion.
			if(!ignore) {	// just got un-ignored => keep things sane
			    _stick.Reset(Vector3.zero);
				_yoke.Reset(Vector2.zero);
			}
		}

		if(_ignoreStick) return;

		Vector3 updateStickTarget = stick.Thrust;
		Vector3 curStick = _stick.Current;
		bool    didChangeStick = false;
		// An axis whose input reverses sign is zeroed in both current and target. Example: current
		// 0.5, thrust -1 gives 0, so motion stops before reversing next update.
		for(int i = 0; i < 3; i++) {
			if(updateStickTarget[i] * curStick[i] < 0) {
				curStick[i] = 0;
				updateStickTarget[i] = 0;
				didChangeStick = true;
			}
		}
		if(didChangeStick) _stick.Current = curStick;
		_stick.Target = updateStickTarget;

		Vector2 updateYokeTarget = stick.Yoke;
		Vector2 curYoke = _yoke.Current;
		bool 	didChangeYoke = false;
		for(int i = 0; i < 2; i++) {
			if(updateYokeTarget[i] * curYoke[i] < 0) {
				curYoke[i] = 0;
				updateYokeTarget[i] = 0;
				didChangeYoke = true;
			}
		}
		if(didChangeYoke) _yoke.Current = curYoke;
		_yoke.Target = updateYokeTarget;
	}

	void stickTimeStep(float dt)
	{
		if(_ignoreStick) return;
		_stick.TimeStep(dt);
		Vector3 stick = _stick.Current;
		if(stick.sqrMagnitude > 0.0000001f) {
		  // movement speed grows with altitude
		  float moveSpeed = MoveSpeed * (0.2f + CAM_NATURAL_EYE_HEIGHT*Mathf.Log(_camControl.AltValue));
		  Vector3 v = new Vector3(
			moveSpeed * stick.x * 0.4f, // stick x is scrape/sideslip
			moveSpeed * stick.z,
			0);
		  v = _viewAnchor.localRotation * v;	// reproject relative to viewanchor orientation; also vertical relative to tilt
		  // Horizontal only, so anchor tilt does not move the anchor up or down. Height comes from
		  // stick.y alone.
		  v.y = 0;
		  if(stick.y != 0) {
		    v.y = moveSpeed*stick.y + (_viewAnchorPos.Current.y - transform.position.y);
		  }
		  OffsetAnchorPos(v);
		}

		_yoke.TimeStep(dt);
		Vector2 yoke = _yoke.Current;
		if(yoke.sqrMagnitude > 0.0000001f) {
			Vector3 v = _viewAnchorRot.Target;
			v.y += 0.4f * yoke.y;
			_viewAnchorRot.Target = v;
		}
	}

	void LateUpdate()
	{
		updateCamera();
	}

	void updateCamera()
	{
		// keep things sane if the NavTracker is outside its Container
		if(_container == null) return;

		bool isUpdating = false;
		float dt = Time.deltaTime;
		stickTimeStep(dt);
		if(_viewCameraDist.TimeStep(dt)) {
			_viewCamera.transform.localPosition = new Vector3(0,0,-_viewCameraDist.Current);
			isUpdating = true;
		}
		if(_viewAnchorPos.TimeStep(dt)) {
			_viewAnchor.position = _viewAnchorPos.Current;
			isUpdating = true;
		}
		if(_viewAnchorRot.TimeStep(dt)) {
			Vector3 v = _viewAnchorRot.Current;
			_viewAnchor.localRotation = Quaternion.Euler(v);
			isUpdating = true;
		}

		// Early out if we're stable
		if(_cameraUpdating) {
			if(!isUpdating) {
				_cameraUpdating = false;
				// note: Don't early out; we always want to compute & send latest
			}
		}
		else if(!isUpdating) {
			return;					// WARNING: early return
		}
		else {
			_cameraUpdating = true;
		}

		// Transform position is updated by rotation, so ya gotta do this first.
		Vector3 lookVector = _viewAnchor.forward;
		// Horizontal look direction. When the anchor looks straight down, this normalizes to zero
		// and the camera looks at the anchor itself.
		lookVector.y = 0;
		lookVector.Normalize();
		Vector3 upVector = new Vector3(0,1,0);
		_viewCamera.transform.LookAt(_viewAnchor.position + _cam.xLookAt*lookVector, upVector);

		float camPitch = _viewCamera.transform.eulerAngles.x * Mathf.Deg2Rad;
		float sinAngle = Mathf.Sin(camPitch);
		float altitude = _viewCameraDist.Current * sinAngle;	// for "real" camera distance to terrain
		_camControl.SetAltitude(altitude, false);
		altitude += _viewAnchor.localPosition.y;

		// Example: altitude 50 gives a near plane of 10.1.
		_viewCamera.nearClipPlane = 0.1f + 0.2f * altitude;
		// WARNING: Never let far plane get too close to near plane or camera/object projection matrix will return NaNs!

		float farClip = _FarClipLimit;
		// The angle of the top frustum edge below the horizon. Example: pitch 60° and FOV 60° give
		// beta 30°. At altitude 100 the far plane is 200 + 25 = 225, otherwise it is capped at
		// 15000.
		float beta = camPitch - 0.5f*_viewCamera.fieldOfView*Mathf.Deg2Rad;
		if(beta > 0.1f) {
			// beta tangent touches farthest ground
			float sinBeta = Mathf.Sin(beta);
			const float limit = 25.0f;	// going beyond 25 was causing rendering artifacts
			float adj = altitude / sinBeta;		// yields CamDist
			farClip = limit + adj;
		}
		_viewCamera.farClipPlane = farClip > _FarClipLimit ? _FarClipLimit : farClip;

		_container.NotifyCameraUpdated();
	}
}

}
