using UnityEngine;
using Gizmo = DrabeTo.Gizmo;
using DrabeTo;
using System;

namespace Plan
{
/// <summary>
/// A container holds the camera and world objects, and presents the rendering in a ViewportRect of a CA.
/// </summary>
public class Container : MonoBehaviour, IInputTarget
{
	/// <summary>
	/// Viewport that mediates with Canvas & CA
	/// </summary>
	[System.NonSerialized]
	private ViewportRect            _viewport;

	/// <summary>
	/// Root coordinate space. Everything it contains is draw under GL's modelview (ie Unity's object hierarchy).
	/// </summary>
	public NodeSpace                RootNodeSpace;

	/// <summary>
	/// Render target if this container is being used as a live canvas render target.
	/// </summary>
	private RenderTexture           _renderTex;

	/// <summary>
	/// Size of the render target. Width and height stay 0 until the first viewport resize, and
	/// resetRenderTex does nothing while either is 0.
	/// </summary>
	private RenderTextureDescriptor	_renderTexDesc;

	/// <summary>
	/// If this container has grid visualization, the grid prefab instance.
	/// </summary>
	private DotMatrix.DotPlane		_grid;

	/// <summary>
	/// Which type of grid is being used.
	/// </summary>
	private string					_gridType;

	/// <summary>
	/// The camera of this nav node space. Don't activate/deactivate the rendering of cameras.
	/// </summary>
	private Camera                  _camera;

	private ContainerMgr            _mgr;

	/// <summary>
	/// Each container has a navigation tracker. The tracker is responsible for the dispatch of navigation events
	/// to this container's camera
	/// </summary>
	[System.NonSerialized]
	private NavTracker              _navTracker;

	private CordSpaceInfo           _spaceInfo;

    /// <summary>
    /// Notification when the camera (tracked from node ctx) has been updated, by NavAnchor's late update.
    /// </summary>
    public event Action             OnContainerCameraUpdated;

	// Cache the following members of container camera instead of using camera instance members directly in order to
	// avoid engine calls during runtime. These members are updated via OnContainerCameraUpdated.
	private Vector3                 _camWorldPos;
	private Vector3                 _camWorldFwd;
	private float                   _camDistFactor;

	private ContainerStatus			_status;
	private bool					_CaptureInProgress;
	private bool					_GizmoCaptured;
	/// <summary>
	/// Guards the InputPad subscription so onIdlePointerUpdate is never added twice.
	/// </summary>
	private bool					_GizmoCtxGettingPointerUpdates;

	private DrabeTo.Gizmo.GizmoCtx _GizmoCtx;

    /// <summary>
    /// Properties
    /// </summary>
    public NavTracker NavTracker
	{
		get { return _navTracker; }
	}

	public CordSpaceInfo SpaceInfo
	{
		get { return _spaceInfo; }
	}

	public ContainerMgr ContainerMgr
	{
		get
		{
			// Looked up lazily and cached. GetComponentInParent runs again on each access until a
			// manager is found.
			if (_mgr == null) {
				_mgr = GetComponentInParent<ContainerMgr>();
			}
			return _mgr;
		}
	}

	public Camera Camera
	{
		get { return _camera; }
	}

	/// <summary>
	/// If Container is bound to a CA space, then NavTracker needs to be instantiated to render the Canvas UI.
	/// </summary>
	public void BindToSpace(CASpace CA)
	{
		// Must run before Realloc, GetGizmoCtx or a Status change, since those use _navTracker or
		// the camera set here.
		_navTracker = GameObject.Instantiate<NavTracker>(ContainerMgr._NavTrackerPrefab, transform, false);
		_navTracker.BindNavUI(CA);
		_camera = _navTracker.viewCamera;
        _camera.forceIntoRenderTexture = true;

        _viewport = CA.Viewport;
        _viewport.OnRectResized += onViewportResized;
        _viewport.OnDisabled += onViewportDisabled;

		// Also register as the target for the containing viewport's input events
		CA.ViewportInput.InputTarget = this;

        // Root "root" node space instance
		RootNodeSpace.CASpace = CA;

		// Nodes are regenerated after every camera update, including a new render texture from
		// resetRenderTex.
		OnContainerCameraUpdated += RootNodeSpace.RegenAllNodes;
	}

	/// <summary>
	/// Called by the container manager to tell this container where it sits in the 3d coordinate space.
	/// </summary>
	public void Realloc(CordSpaceInfo spaceInfo)
	{
		_spaceInfo = spaceInfo;
		// The manager positions this transform before the nav tracker is told about the new space.
		ContainerMgr.OnContainerRealloc(this);
		_navTracker.OnContainerRealloc(spaceInfo);
	}

	public void ResetGrid(string gridType, float planeYRelPos = 0f)
	{
		if (_grid != null) {
			GameObject.Destroy(_grid.gameObject);
			_grid = null;
		}
		_gridType = gridType;
		if (!string.IsNullOrEmpty(_gridType)) {
			_grid = GameObject.Instantiate<DotMatrix.DotPlane>(ContainerMgr._DotPlanePrefab, transform, false);
			_grid.transform.SetAsFirstSibling();
			// Only Y follows the container. X and Z are pinned to the world origin.
			_grid.transform.position = new Vector3(0, transform.position.y + planeYRelPos, 0);
			_grid._camera = Camera;
			_grid.GridType = _gridType;
		}
	}

	public void ReleaseSpace()
	{
		ContainerMgr.ReleaseContainer(this);
		// Destroy in ReleaseContainer is deferred to the end of the frame, so the cleanup below
		// still runs on this object.
		OnContainerCameraUpdated = null;
		onViewportDisabled(_viewport);
		_viewport.OnRectResized -= onViewportResized;
		_viewport.OnDisabled -= onViewportDisabled;
	}

	/// <summary>
	/// Called by NavTracker (in late update), when the container's NavUI cameras is updated.
	/// </summary>
	public void NotifyCameraUpdated()
	{
		if (_camera != null && _camera.pixelHeight > 0)
		{
			_camWorldPos	= _camera.transform.position;
			_camWorldFwd	= _camera.transform.forward;
			// Example: fieldOfView 60 and pixelHeight 1000 give 60 / 4140 ≈ 0.0145. A zero-height
			// camera keeps the previous values.
			_camDistFactor	= _camera.fieldOfView / (4.14f * _camera.pixelHeight);
		}

		_GizmoCtx?.OnCameraUpdated();

		// Forward on this event
		OnContainerCameraUpdated?.Invoke();
	}

	public float CameraDistFactorAtPosition(Vector3 objWorldPos)
	{
		// This is depth along the view axis, not Euclidean distance, and it is negative behind the
		// camera. Until the first valid camera update, the cached fields are zero and the result
		// is 0.
		float camZLen = Vector3.Dot(_camWorldFwd, objWorldPos - _camWorldPos);
		float distFactor = camZLen * _camDistFactor;
		return distFactor;
	}

	public void OnNavSurfacesChanged()
	{
		_navTracker.OffsetAnchorPos(Vector3.zero, true);
	}

	private void resetRenderTex()
	{
		// No-op until the container is in RenderToTex and the viewport size is known.
		if (_status == ContainerStatus.RenderToTex && _renderTexDesc.width > 0 && _renderTexDesc.height > 0) {
			if (_renderTex != null) {
				GameObject.Destroy(_renderTex);
			}
			_renderTex = new RenderTexture(_renderTexDesc);
			_renderTex.autoGenerateMips = false;
			_renderTex.filterMode = FilterMode.Point;
			_camera.targetTexture = _renderTex;
			_camera.forceIntoRenderTexture = true;
			_viewport.RenderTarget.texture = _renderTex;
			// Listeners rebuild against the new texture.
			OnContainerCameraUpdated?.Invoke();
		}
	}

	public ContainerStatus Status
	{
		get { return _status; }
		set
		{
			// Setting the same status again is ignored, so it does not recreate the texture.
			// onViewportResized calls resetRenderTex directly for that case.
			if (value == _status) {
				return;
			}
			_status = value;

			Camera cam = Camera;
			bool isActive = false;		// if true, becomes a client to the Unity renderer

			switch (_status) {
				case ContainerStatus.RenderLive:
				case ContainerStatus.RenderToTex:
					isActive = true;
					break;
			}
			// Only the two render states keep the object active. Every other status deactivates
			// it.
			gameObject.SetActive(isActive);

			switch (_status) {
				case ContainerStatus.RenderToTex:
					resetRenderTex();
					break;
				case ContainerStatus.RenderLive:
					cam.targetTexture = null;
					// The LiveContainer setter demotes the previous live container to RenderToTex.
					ContainerMgr.LiveContainer = this;
					break;
			}
			// The camera's audio listener is disabled in every state.
			var audio = cam.GetComponent<AudioListener>();
			if (audio != null) {
				audio.enabled = false;
			}
			cam.enabled = isActive;
		}
	}

	public bool OnPointerDown(InputRect inputRect, Vector2 screenPt)
	{
		// Update container's gizmo context. This should occur before updateGizmoPointerState, so that
		// cached GizmoCtx fields e.g. sizeScale are current with the event.
		if (_GizmoCtx != null) {
			_GizmoCtx.ResetSizeScale(InputPad.Instance.mmPerPixel);
		}

		// Gizmo capture is decided once per press. Later capture updates go either to the gizmo or
		// to navigation, never both.
		_GizmoCaptured = updateGizmoPointerState(screenPt, TouchStatus.Starting);

		// Always claims the press, so every touch in the viewport is captured by this container.
		InputPad.Instance.BeginCapture(this);
		return true;
	}

	public bool OnCaptureUpdate(TouchState state)
	{
		bool tookEvent;
		if (_GizmoCaptured) {
			tookEvent = updateGizmoPointerState(state.Center, state.Status);
		}
		else {
			Rect screenRect = _viewport.ScreenRect;
			// The nav tracker receives coordinates normalized to the viewport's screen rect.
			state.NormalizeToRect(screenRect);
			tookEvent = _navTracker.OnTouchUpdate(state);
		}

		return tookEvent;
	}

	public bool InputIsCaptured
	{
		get { return _CaptureInProgress; }
		set {
			if (value) {
				_CaptureInProgress = true;
			}
			else {
				_CaptureInProgress = false;
				// Ending a capture also drops gizmo capture, so the next press is decided afresh.
				_GizmoCaptured     = false;
			}
		}
	}
	
	private void onIdlePointerUpdate(Vector2 screenPos)
	{
		updateGizmoPointerState(screenPos, TouchStatus.Idle);
	}

	/// <summary>
	/// Used for idle Pointer Updates, and within an OnDown sequence
	/// </summary>
	private bool updateGizmoPointerState(Vector2 screenPos, TouchStatus status)
	{
		bool isCaptured = false;
		// With no active gizmo this returns false, so the event falls through to navigation.
		if (_GizmoCtx != null && _GizmoCtx.HasActiveGizmo) {
			// Example: a screen rect at (100,0) sized 200x100 maps point (200,50) to (0.5,0.5).
			Vector2 nPt = Rect.PointToNormalized(_viewport.ScreenRect, screenPos);
			if (_GizmoCtx.OnPointerUpdate(nPt, status)) {
				isCaptured = true;
			}
		}
		return isCaptured;
	}

	private void onViewportDisabled(ViewportRect viewport)
	{
		// Why would this receive a disable from a different container?
		if (viewport != _viewport) {
			return;
		}
		// Idle pointer updates stop while the viewport is disabled. The next resize re-registers
		// them.
		if (_GizmoCtxGettingPointerUpdates) {
			_GizmoCtxGettingPointerUpdates = false;
			InputPad.Instance.OnPointerUpdate -= onIdlePointerUpdate;
		}
		gameObject.SetActive(false);
	}

	private void onViewportResized(ViewportRect viewport)
	{
		if (viewport != _viewport) {
			return;
		}
        gameObject.SetActive(true);

        // Resize container render target to match
        var sizeV2      = viewport.ScreenRect.size;
        int targetWidth = Mathf.RoundToInt(sizeV2.x);
        int targetHeight= Mathf.RoundToInt(sizeV2.y);
        // Rebuilds only when the rounded size changes. For example, 799.6 rounds to 800 and
        // matches an existing 800 width.
        if (targetWidth != _renderTexDesc.width || targetHeight != _renderTexDesc.height) {
			_renderTexDesc = new RenderTextureDescriptor(Mathf.RoundToInt(sizeV2.x), Mathf.RoundToInt(sizeV2.y), RenderTextureFormat.ARGB32);
			// Entering RenderToTex through the setter creates the texture. If already in that
			// state, the setter would return early, hence the direct call.
			if (Status != ContainerStatus.RenderToTex) {
				// This will trigger a new render target
				Status = ContainerStatus.RenderToTex;
			}
			else {
				resetRenderTex();
			}
		}

        registerForPointerUpdates();
    }

    public DrabeTo.Gizmo.GizmoCtx GetGizmoCtx()
	{
		if (_GizmoCtx == null) {
			// Created on first request on the camera's object, so BindToSpace must have run.
			_GizmoCtx = Camera.gameObject.AddComponent<DrabeTo.Gizmo.GizmoCtx>();
			_GizmoCtx.RenderCamera = Camera;
			_GizmoCtx.Theme = AppSession.Instance.GetComponent<DrabeTo.Gizmo.GizmoTheme>();
			_GizmoCtx.ResetSizeScale(InputPad.Instance.mmPerPixel);
			registerForPointerUpdates();
		}
		return _GizmoCtx;
	}

	public DrabeTo.Gizmo.GizmoCtx GizmoCtx
	{
		get { return _GizmoCtx; }
	}

	public void registerForPointerUpdates()
	{
		// Does nothing until a gizmo context exists. The flag keeps the subscription single.
		if (_GizmoCtx != null && ! _GizmoCtxGettingPointerUpdates) {
		    _GizmoCtxGettingPointerUpdates = true;
			InputPad.Instance.OnPointerUpdate += onIdlePointerUpdate;
		}
	}
}

} // end namespace
