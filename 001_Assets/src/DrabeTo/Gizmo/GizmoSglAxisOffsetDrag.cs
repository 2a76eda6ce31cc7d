/*
 * Moves the gizmo along one slider axis captured at drag start, reading movement on a
 * camera-facing plane through that axis.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
	public class GizmoSglAxisOffsetDrag : GizmoDragSession
	{
		public Vector3 DragOrigin;
		public Vector3 Axis;

		public override GizmoDragChannel DragChannel => GizmoDragChannel.Offset;

		protected override bool setupSession()
		{
			GizmoCtx ctx = Handle.Gizmo.Ctx;
			GizmoLinearSlider slider = Handle as GizmoLinearSlider;

			Axis = slider.Direction;
			DragOrigin = slider.StartPosition;
			DragPlane = PlaneEx.GetCameraFacingAxisSlicePlane(DragOrigin, Axis, ctx.RenderCamera);
			return true;
		}
		
		protected override bool CalculateDragValues()
		{
			// Only the along-axis part of each frame's movement is kept: a delta of (1, 2, 0) on
			// axis (1, 0, 0) moves by (1, 0, 0).
			float dragProjectionOnAxis = Vector3Ex.Dot(DragFrameDelta, Axis);
			_relativeDragOffset = Axis * dragProjectionOnAxis;
			
			return true;
		}
	}

}
