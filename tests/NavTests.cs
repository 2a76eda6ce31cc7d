/*
 * Drives the home space channel through the Main view as a user would, then checks how touches are
 * classified, how drags, keys and pinches move the camera, the camera modes and altitude limits,
 * the space's render target, and camera state saved as JSON. The constructor loads the player
 * connected to the repo server's port, clicks the System actor and then the Home button, and waits
 * for a Space panel. It then caches that space's container anchor, camera, viewport centre and
 * mm-per-pixel scale. xUnit builds a new instance for each test, so each one starts from this
 * state, and Dispose undoes it in reverse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrabeTo;
using DrabeTo.Gizmo;
using GizmoTestScene;
using Plan;
using RepoStub;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// Part 8: touch input, camera navigation and the space viewport, in the home space channel (stand-in repo server's
	/// home store) opened into the Main view from the system panel's Home button, as the host drives it.
	public sealed class NavTests : IDisposable
	{
		const string kVisor = "Main/Canvas/Visor/", kPanel = kVisor + "Dock/Region/Content/DockPanel(Clone)/Content/";
		/// <summary>
		/// Field initialisers run before the constructor body, so the server is already loaded and
		/// started, and its Port can be read, when LoadConnectedTo runs.
		/// </summary>
		readonly RepoServer _server = new RepoServer(0).Load(Path.Combine(Player.ProjectDir, "stubs/RepoServer/home-store.json")).Start();
		readonly TestPlayer _player = new TestPlayer();
		readonly CASpace _space;
		readonly Transform _anchor, _cam;
		/// <summary>
		/// Centre of the viewport on screen; most pointer and touch positions below are offsets
		/// from it.
		/// </summary>
		readonly Vector2 kMid;
		readonly float _mm;		// mm a pixel (the Main canvas's scale)

		public NavTests()
		{
			_player.LoadConnectedTo(_server.Port);
			PointerInput.Click(Player.FindPath(kVisor + "Tray/System"));
			_player.Frames(30);
			PointerInput.Click(Player.FindPath(kPanel + "SysPanel(Clone)/Home"));
			// The 120 frames after the panel appears come before the Container, Camera and
			// Viewport fields are read from it.
			_player.RunUntil(() => Player.FindPath(kPanel + "Space(Clone)") != null);
			_player.Frames(120);
			_space = Player.FindPath(kPanel + "Space(Clone)").GetComponent<CASpace>();
			_anchor = _space.Container.NavTracker.viewAnchor;
			_cam = _space.Container.Camera.transform;
			kMid = _space.Viewport.ScreenRect.center;
			_mm = InputPad.Instance.mmPerPixel;
		}

		public void Dispose()
		{
			// Called with no arguments, this clears any simulated touches, so a test that ends
			// mid-gesture does not carry them into the next test's player.
			Input.SetTouches();
			_player.Dispose();
			_server.Stop();
		}

		void frames(int n) => _player.Frames(n);
		/// <summary>
		/// One frame runs per drag step, then 90 more, so the camera has finished moving when the
		/// test reads positions.
		/// </summary>
		void drag(float dx, float dy) { PointerInput.Drag(_space.Viewport.gameObject, dx, dy, frame: () => frames(1)); frames(90); }
		/// <summary>
		/// A test passes true to press, null to move while pressed, and false to release; n frames
		/// then run so the input takes effect.
		/// </summary>
		void mouse(Vector2 at, bool? pressed, int n) { PointerInput.Mouse(at, pressed); frames(n); }
		Toggle toggle(string name) => _space.CamControl.transform.Find(name).GetComponent<Toggle>();
		void click(string toggleName) => _player.Press(toggle(toggleName).gameObject, 120);
		/// <summary>
		/// Orbiting keeps this distance; pinching changes it.
		/// </summary>
		float camDist => Vector3.Distance(_cam.position, _anchor.position);

		/// Writes down the touch states a capture gets.
		sealed class Probe : IInputTarget
		{
			public readonly List<string> Seen = new List<string>();
			public bool InputIsCaptured { get; set; }
			public bool OnPointerDown(InputRect rect, Vector2 screenPos) => true;
			public bool OnCaptureUpdate(TouchState s)
			{
				// Records e.g. "Tap" or "Dragging/Pan": the status, with "/gesture" appended only
				// once the gesture is known.
				Seen.Add(s.Status + (s.Gesture != TouchGesture.Indeterminate ? "/" + s.Gesture : ""));
				return true;
			}
		}

		/// <summary>
		/// The mouse goes down before the capture begins, so the probe sees the whole touch from
		/// its press. The caller must release it with SetMouse(..., false).
		/// </summary>
		Probe capture(Vector2 at)
		{
			var probe = new Probe();
			Input.SetMouse(at, true);
			InputPad.Instance.BeginCapture(probe);
			return probe;
		}

		static Touch touch(int id, Vector2 pos, TouchPhase phase) => new Touch { fingerId = id, position = pos, phase = phase, pressure = 1 };

		[Fact]
		public void J29_APressOnTheViewportCapturesInputForItsContainer_ScrollsReachTheAltitudeSlider()
		{
			// Press, move 30 px, release: the container holds the capture while the button is down
			// and lets it go at the release.
			mouse(kMid, true, 2);
			Assert.True(_space.Container.InputIsCaptured);
			mouse(kMid + new Vector2(30, 0), null, 2);
			mouse(kMid + new Vector2(30, 0), false, 2);
			Assert.False(_space.Container.InputIsCaptured);

			float slider = _space.CamControl._slider.value;
			PointerInput.Scroll(_space.Viewport.gameObject, 3);
			frames(120);
			// Three scroll steps lower the slider by 0.09, i.e. 0.03 a step. The info text shows
			// the altitude rounded to whole metres.
			Assert.Equal(slider - 0.09f, _space.CamControl._slider.value, 2);
			Assert.InRange(_cam.position.y, 100, 250);
			Assert.Equal(Mathf.Round(_cam.position.y) + "m", _space.CamControl._infoText.text);
		}

		[Fact]
		public void J30_DragPansTheCamera_ShiftDragOrbitsIt_KeysFlyIt()
		{
			Vector3 cam0 = _cam.position;
			drag(200, 0);
			// A 200 px drag to the right moves the anchor about 200 units the other way on x. The
			// camera keeps its height and stays directly over the anchor's x.
			Assert.InRange(_anchor.position.x, -250, -150);
			Assert.Equal(cam0.y, _cam.position.y, 1);
			Assert.Equal(_anchor.position.x, _cam.position.x, 2);

			float pitch = _anchor.localEulerAngles.x, dist = camDist;
			Input.SetKey(KeyCode.LeftShift, true);
			drag(-40, -20);
			Input.SetKey(KeyCode.LeftShift, false);
			// localEulerAngles lies in 0..360, so the small leftward yaw shows up as 360 minus 60
			// mm-worth of degrees.
			Assert.Equal(pitch + 20 * _mm, _anchor.localEulerAngles.x, 1);
			Assert.Equal(360 - 60 * _mm, _anchor.localEulerAngles.y, 1);
			Assert.Equal(dist, camDist, 0);

			Vector3 at = _anchor.position;
			// W is held for 30 frames, then 120 frames let the motion finish. The move must exceed
			// 20 units and lie along the anchor's forward flattened onto the ground.
			Input.SetKey(KeyCode.W, true);
			frames(30);
			Input.SetKey(KeyCode.W, false);
			frames(120);
			Vector3 moved = _anchor.position - at;
			Assert.True(moved.magnitude > 20);
			Assert.Equal(0, Vector3.Angle(moved, Vector3.ProjectOnPlane(_anchor.forward, Vector3.up)), 1);
		}

		[Fact]
		public void J30_ModesAndTheAltitudeSliderMoveTheCamera()
		{
			Assert.True(toggle("Behind").isOn);
			// Behind is the starting mode, at 400 m.
			Assert.Equal(400, _cam.position.y, 0);

			click("BirdsEye");
			Assert.False(toggle("Behind").isOn);
			Assert.Equal(90, _cam.eulerAngles.x, 0);
			Assert.Equal(400, _cam.position.y, 0);

			// The slider clamps at its top end, so the altitude goes to the 5000 maximum.
			PointerInput.Drag(_space.CamControl._slider.gameObject, 0, 400, frame: () => frames(1));	// up past its top end
			frames(120);
			Assert.Equal(5000, _cam.position.y, 0);

			click("FirstPerson");
			// First person drops the camera to 3 m with a level gaze.
			Assert.Equal(3, _cam.position.y, 1);
			Assert.Equal(0, _cam.forward.y, 2);
		}

		[Fact]
		public void J31_TheSpaceGetsItsContainerCameraGridAndRenderTarget()
		{
			Container c = _space.Container;
			Assert.Same(ContainerMgr.Instance.transform, c.transform.parent);
			Assert.Equal(ContainerStatus.RenderToTex, c.Status);
			var grid = c.GetComponentInChildren<Plan.DotMatrix.DotPlane>();
			Assert.Equal("Base2Quads", grid.GridType);
			Assert.Same(c.Camera, grid._camera);

			// The camera renders into the viewport's texture, sized 1280x642 from the viewport.
			var tex = (RenderTexture)_space.Viewport.RenderTarget.texture;
			Assert.Same(tex, c.Camera.targetTexture);
			Assert.Equal((1280, 642), (tex.width, tex.height));	// the dock less its tabs
			_space.Viewport.QueueRectUpdate();	// a resize to the same size keeps the render target
			frames(1);
			Assert.Same(tex, _space.Viewport.RenderTarget.texture);

			ContainerMgr.Instance.MakeFullscreen(c);
			Assert.Null(c.Camera.targetTexture);
			_space.Viewport.RectTransform.sizeDelta = new Vector2(-100, 0);	// a resize renders to a new texture, the old one released
			frames(1);
			// Unity's overloaded == reports a destroyed object as null, so this checks the old
			// texture was released.
			Assert.True(tex == null);
			Assert.Equal(Mathf.RoundToInt(_space.Viewport.ScreenRect.width), c.Camera.targetTexture.width);
			ContainerMgr.Instance.MakeFullscreen(c);	// live again
			Assert.Equal(ContainerStatus.RenderLive, c.Status);
			Assert.Null(c.Camera.targetTexture);
		}

		[Fact]
		public void PointerInputGoesToTheGizmoFirst_ElseToNavigation()
		{
			var target = new GameObject("Target").AddComponent<MyTRSTarget>();
			target.transform.SetParent(_space.Container.transform, false);
			TRSGizmo gizmo = _space.Container.GetGizmoCtx().CreateTRSGizmo(target);
			gizmo.Flags = GizmoFlags.CanMove;
			gizmo.IsEnabled = true;
			frames(2);

			Camera cam = _space.Container.Camera;
			// A point on +x, scaled by the camera's zoom estimate. Dragging from it to 10 units
			// further along x must move the target, not the view.
			Vector3 grab = Vector3.right * 2.5f * CameraEx.EstimateZoomFactor(cam, Vector3.zero);
			Vector2 at = cam.WorldToScreenPoint(grab);
			Vector2 to = cam.WorldToScreenPoint(grab + Vector3.right * 10);
			mouse(at, true, 1);
			mouse((at + to) / 2, null, 1);
			mouse(to, null, 1);
			mouse(to, false, 60);
			Assert.Equal(10, target.transform.position.x, 0);
			// The gizmo took the drag, so navigation left the anchor at the origin.
			Assert.Equal(Vector3.zero, _anchor.position);

			// A drag away from the gizmo pans the camera and leaves the target where it is.
			mouse(kMid + new Vector2(0, 200), true, 1);
			mouse(kMid + new Vector2(100, 200), null, 1);
			mouse(kMid + new Vector2(100, 200), false, 90);
			Assert.Equal(10, target.transform.position.x, 0);
			Assert.True(_anchor.position.x < -50);
		}

		[Fact]
		public void ATapIsShortAndStill_ALongPressLongAndStill_ADragMoves_ASwipeMovesAtTheRelease()
		{
			var tap = capture(kMid);
			Input.SetMouse(kMid + new Vector2(1, 0));		// 1 px: still within 1.5 mm
			frames(3);
			Input.SetMouse(kMid + new Vector2(1, 0), false);
			frames(2);
			Assert.Contains("Tap", tap.Seen);
			Assert.DoesNotContain(tap.Seen, s => s.StartsWith("Dragging"));

			var late = capture(kMid);
			frames(18);									// 0.3 s: past the tap threshold (0.22 s), short of a long press
			Input.SetMouse(kMid, false);
			frames(2);
			Assert.DoesNotContain("Tap", late.Seen);
			Assert.DoesNotContain("LongPress", late.Seen);

			var longPress = capture(kMid);
			frames(50);									// 0.83 s
			Input.SetMouse(kMid, false);
			frames(2);
			Assert.Contains("LongPress", longPress.Seen);
			Assert.Equal("Ending", longPress.Seen[longPress.Seen.Count - 1]);

			var drag = capture(kMid);
			// 3 px is past the stillness limit of the tap above, so the touch becomes a pan.
			Input.SetMouse(kMid + new Vector2(3, 0));
			frames(2);
			Input.SetMouse(kMid + new Vector2(3, 0), false);
			frames(2);
			Assert.Contains("Dragging/Pan", drag.Seen);
			Assert.Contains("Ending/Pan", drag.Seen);

			var swipe = capture(kMid);
			// The 40 px move and the release arrive in the same update, so the motion is only seen
			// at the release, which makes it a swipe.
			Input.SetMouse(kMid + new Vector2(40, 0), false);
			frames(2);
			Assert.Contains("Swipe", swipe.Seen);

			var six = new Probe();					// more fingers than a touch state holds
			// Six fingers 20 px apart along x, all in the given phase.
			Touch[] fingers(TouchPhase phase) => Enumerable.Range(0, 6).Select(i => touch(i, kMid + new Vector2(20 * i, 0), phase)).ToArray();
			Input.SetTouches(fingers(TouchPhase.Began));
			InputPad.Instance.BeginCapture(six);
			frames(2);
			Input.SetTouches(fingers(TouchPhase.Ended));
			frames(1);
			Input.SetTouches();
			frames(2);
			Assert.Contains("Tap", six.Seen);
		}

		[Fact]
		public void FingersMovingApartPinchTheCameraCloser_FingersMovingTogetherOrbitIt()
		{
			float dist = camDist, pitch = _anchor.localEulerAngles.x;
			Vector2 d = new Vector2(50, 0);
			// The mouse press at the centre starts the container's capture; the two touches 100 px
			// apart carry the gesture.
			Input.SetTouches(touch(0, kMid - d, TouchPhase.Began), touch(1, kMid + d, TouchPhase.Began));
			mouse(kMid, true, 1);
			for (int i = 1; i <= 4; i++) {
				// Each finger moves 5 px further out a frame. After 4 frames the gap is 140 px, 40
				// px wider than at the start.
				Input.SetTouches(touch(0, kMid - d * (1 + i * 0.1f), TouchPhase.Moved), touch(1, kMid + d * (1 + i * 0.1f), TouchPhase.Moved));
				frames(1);
			}
			Input.SetTouches(touch(0, kMid - d * 1.4f, TouchPhase.Ended), touch(1, kMid + d * 1.4f, TouchPhase.Ended));
			mouse(kMid, false, 1);
			Input.SetTouches();
			frames(120);
			// Worked: a 40 px wider gap times _mm gives mm, and the distance shrinks by exp(-0.02
			// per mm). Pitch must not change.
			Assert.Equal(dist * Mathf.Exp(-40 * _mm * 0.02f), camDist, 0);
			Assert.Equal(pitch, _anchor.localEulerAngles.x, 1);

			// Both fingers move up together, 5 px a frame: 20 px over 4 frames, with no change in
			// the gap.
			Vector2 up = new Vector2(0, 5);
			Input.SetTouches(touch(0, kMid - d, TouchPhase.Began), touch(1, kMid + d, TouchPhase.Began));
			mouse(kMid, true, 1);
			for (int i = 1; i <= 4; i++) {
				Input.SetTouches(touch(0, kMid - d + up * i, TouchPhase.Moved), touch(1, kMid + d + up * i, TouchPhase.Moved));
				frames(1);
			}
			Input.SetTouches();
			mouse(kMid, false, 120);
			// The 20 px upward move lowers the pitch by 20 mm-worth of degrees.
			Assert.Equal(pitch - 20 * _mm, _anchor.localEulerAngles.x, 1);
		}

		[Fact]
		public void AltitudeStaysWithinTheSpace_TheTrailRisesToItsPeakAndFallsAway()
		{
			NavTracker nav = _space.Container.NavTracker;
			// Altitude is clamped: 1e6 goes to the 5000 top, and -10 to the 1.5 floor.
			nav.OnAltChanged(1e6f);
			frames(120);
			Assert.Equal(5000, _cam.position.y, 0);
			nav.OnAltChanged(-10);
			frames(180);
			Assert.Equal(1.5f, _cam.position.y, 1);
			nav.OnAltChanged(400);
			frames(180);
			_space.CamControl.SetMinMax(1.5f, 1000);	// a new range keeps the altitude
			frames(120);
			Assert.Equal(400, _cam.position.y, 0);

			// The behind trail is 0 at the lowest altitude and peaks at 700 at 1700 m. From there
			// it falls, down to 700·e^-4 at the 5000 top.
			var p = new NavCameraParams { altitudeMin = 1.5f, altitudeMax = 5000 };
			var behind = new NavCurves_Behind();
			float trail(float alt) { p.altitude = alt; behind.UpdateCameraParamsForAltitude(ref p); return p.xTrail; }
			Assert.Equal(0, trail(1.5f), 3);
			Assert.Equal(700, trail(1700), 3);
			Assert.True(trail(400) < 700 && trail(3000) < 700 && trail(3000) > trail(5000));
			Assert.Equal(700 * Mathf.Exp(-4), trail(5000), 2);
		}

		[Fact]
		public void CameraStateExportsAndImportsAsJson_ABadStateFallsBackToBehind()
		{
			CamControl cc = _space.CamControl;
			click("BirdsEye");
			drag(100, 0);
			// The export is JSON that names the current mode.
			string state = cc.Delegate.ExportCameraState();
			Assert.Contains("\"mode\":\"BirdsEye\"", state);

			click("Behind");
			drag(-300, 100);
			Assert.NotEqual(state, cc.Delegate.ExportCameraState());
			// Importing the earlier state after a different mode and drag must restore the same
			// JSON and the BirdsEye toggle.
			cc.ImportCameraState(state, false);
			frames(120);
			Assert.Equal(state, cc.Delegate.ExportCameraState());
			Assert.True(toggle("BirdsEye").isOn);
			Assert.False(toggle("Behind").isOn);

			// Truncated JSON is rejected. The camera falls back to the behind mode at 300 m, not
			// the 400 m it started at.
			cc.ImportCameraState("{\"alt\":", false);
			frames(120);
			Assert.Equal(CameraMode.FromBehind, cc.Delegate.CameraMode);
			Assert.True(toggle("Behind").isOn);
			Assert.Equal(300, _cam.position.y, 0);
		}
	}
}
