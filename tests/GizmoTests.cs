/*
 * Drives the transform gizmo in the GizmoTest scene with simulated mouse input against two
 * targets, one at x = -3 and one at x = 3. Points on handles are chosen in world space, scaled by
 * the camera's zoom factor, and projected to screen. Each test gets a freshly loaded player from
 * the constructor, and xUnit's call to Dispose ends it. Press and release each run two frames and
 * a move runs one, so drags unfold over several frames.
 */
using System;
using DrabeTo;
using DrabeTo.Gizmo;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// The transform gizmo (J9): the GizmoTest view, driven by the mouse as the host drives it.
	public class GizmoTests : IDisposable
	{
		readonly TestPlayer _player = new TestPlayer();
		readonly GizmoCtx _ctx;
		readonly Transform _t1, _t2;

		public GizmoTests()
		{
			_player.Load("GizmoTest");
			_player.Frames(2);
			_ctx = Player.FindPath("GizmoTest/Camera").GetComponent<GizmoCtx>();
			_t1 = Player.FindPath("GizmoTest/Target1").transform;
			_t2 = Player.FindPath("GizmoTest/Target2").transform;
		}

		public void Dispose() => _player.Dispose();

		// A world point `units` gizmo size units from the target along dir (handles keep their size on screen).
		Vector3 handlePt(Transform t, Vector3 dir, float units) =>
			t.position + dir.normalized * units * CameraEx.EstimateZoomFactor(_ctx.RenderCamera, t.position);

		/// <summary>
		/// The gizmo's own render camera maps world points to the pixel coordinates the mouse input
		/// uses.
		/// </summary>
		Vector2 screen(Vector3 world) => _ctx.RenderCamera.WorldToScreenPoint(world);

		void press(Vector2 at) { Input.SetMouse(at, true); _player.Frames(2); }
		void moveTo(Vector2 at) { Input.SetMouse(at); _player.Frames(1); }
		void release() { Input.SetMouse(Input.mousePosition, false); _player.Frames(2); }

		void drag(Vector3 fromWorld, Vector3 toWorld)
		{
			press(screen(fromWorld));
			// The midpoint step spreads the drag over two move frames instead of one jump.
			moveTo(screen((fromWorld + toWorld) / 2));
			moveTo(screen(toWorld));
			release();
		}

		[Fact]
		public void DraggingAMoveHandleMovesTheTargetAlongThatAxisOnly()
		{
			// Dragging 1.2 along +x from the x handle must move the first target from -3 to -1.8
			// and leave the second target alone.
			Vector3 grab = handlePt(_t1, Vector3.right, 7.5f);
			drag(grab, grab + Vector3.right * 1.2f);

			Assert.Equal(-3f + 1.2f, _t1.position.x, 2);
			Assert.Equal(0f, _t1.position.y, 4);
			Assert.Equal(0f, _t1.position.z, 4);
			Assert.Equal(Quaternion.identity, _t1.rotation);
			Assert.Equal(Vector3.one, _t1.localScale);
			Assert.Equal(new Vector3(3, 0, 0), _t2.position);
		}

		[Fact]
		public void DraggingAScaleHandleScalesTheTargetOnThatAxis()
		{
			Vector3 grab = handlePt(_t1, Vector3.down, 11.5f);
			// Moving to 1.5 times the handle's offset from the target must scale y to 1.5, leaving
			// position and other axes unchanged.
			drag(grab, _t1.position + (grab - _t1.position) * 1.5f);

			Assert.Equal(1.5f, _t1.localScale.y, 2);
			Assert.Equal(1f, _t1.localScale.x);
			Assert.Equal(1f, _t1.localScale.z);
			Assert.Equal(new Vector3(-3, 0, 0), _t1.position);
		}

		[Fact]
		public void DraggingARotationRingRotatesTheTargetAboutItsAxis()
		{
			// The grab point lies on the diagonal (1, 0, -1), and the drag runs along (1, 0, 1),
			// tangent to a ring in the XZ plane. The per-frame RelativeDragRotation values must
			// add up to the final turn.
			Vector3 grab = handlePt(_t1, new Vector3(1, 0, -1), 10f);
			press(screen(grab));
			var ring = (GizmoRotationSlider) _ctx.HoveredGizmo.HoveredHandle;
			float reported = 0f;
			for (int i = 1; i <= 4; i++) {
				moveTo(screen(grab + new Vector3(1, 0, 1) * 0.2f * i));
				reported += ring.RelativeDragRotation;
			}
			release();

			Assert.Equal(GizmoHandle.RtYSlider, ring.Id);
			float angle = Vector3.Angle(Vector3.forward, _t1.rotation * Vector3.forward);
			Assert.True(angle > 10f, "turned " + angle);
			// An unchanged up vector shows the turn is purely about Y.
			Assert.True((_t1.rotation * Vector3.up - Vector3.up).magnitude < 1e-4f);
			Assert.Equal(angle, Mathf.Abs(reported), 1);
			Assert.Equal(new Vector3(-3, 0, 0), _t1.position);
		}

		[Fact]
		public void APointerThatMissesTheDragPlaneForAFrameMakesNoJump()
		{
			Vector3 grab = handlePt(_t1, Vector3.forward, 7.5f);
			press(screen(grab));
			Assert.Equal(GizmoHandle.MvZSlider, _ctx.HoveredGizmo.HoveredHandle.Id);
			moveTo(screen(grab + Vector3.forward * 0.5f));
			moveTo(new Vector2(Screen.width, Screen.height));	// this ray misses the drag plane
			moveTo(screen(grab + Vector3.forward));
			release();

			// A one-unit drag along z, with a missed frame in between, must land exactly at z = 1
			// with no jump.
			Assert.True((_t1.position - new Vector3(-3, 0, 1)).magnitude < 1e-3f, "at " + _t1.position);
		}

		[Fact]
		public void ATorusWireClosesEachTubeCircle()
		{
			new TorusShape3D { CoreRadius = 1f, TubeRadius = 0.2f }.RenderWire();
			Assert.Equal(2 * 2 * 8 * 64, GL.VertexCount);	// 8 rings along the tube, 64 circles of 8 segments across it
		}

		[Fact]
		public void APressThatMissesEveryHandleChangesNothing()
		{
			// A press at (60, 60) hovers no gizmo, and dragging from there must leave both targets
			// as they were.
			press(new Vector2(60, 60));
			Assert.Null(_ctx.HoveredGizmo);
			moveTo(new Vector2(160, 120));
			release();

			foreach (var t in new[] { _t1, _t2 }) {
				Assert.Equal(Quaternion.identity, t.rotation);
				Assert.Equal(Vector3.one, t.localScale);
			}
			Assert.Equal(new Vector3(-3, 0, 0), _t1.position);
			Assert.Equal(new Vector3(3, 0, 0), _t2.position);
		}
	}
}
