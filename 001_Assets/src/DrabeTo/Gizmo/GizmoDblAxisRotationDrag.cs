/*
 * Rotates the gizmo about the camera's right and up axes at once; both axes are captured at drag
 * start, and the drag plane faces the camera through the cap.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
	public class GizmoDblAxisRotationDrag : GizmoDragSession
	{
		Vector3 _axis0;
		Vector3 _axis1;

		float _relativeRotation0;
		float _relativeRotation1;
		float _totalRotation0;
		float _totalRotation1;

		public override GizmoDragChannel DragChannel => GizmoDragChannel.Rotate;

		protected override bool setupSession()
		{
			GizmoCtx ctx = Handle.Gizmo.Ctx;
			
			_axis0 = ctx.RenderCamera.transform.right;
			_axis1 = ctx.RenderCamera.transform.up;
			Sensitivity = ctx.RotateDragSensitivity;

			DragPlane = new Plane(ctx.RenderCamera.transform.forward, (Handle as GizmoCap).Position);
			
			return true;
		}

		protected override bool CalculateDragValues()
		{
			Vector3 dragFrameDelta = DragFrameDelta;

			// At sensitivity 12.5 and ZoomFactor 2 this gives 6.25 degrees per unit. Movement
			// along up turns about right, and movement along right turns about up with its sign
			// flipped.
			float adjustedSensitivity = Sensitivity / Handle.ZoomFactor;
			_relativeRotation0 = Vector3Ex.Dot(dragFrameDelta, _axis1) * adjustedSensitivity;
			_relativeRotation1 = -Vector3Ex.Dot(dragFrameDelta, _axis0) * adjustedSensitivity;
			if (_relativeRotation0 == 0f && _relativeRotation1 == 0f)
			{
				_relativeDragRotation = Quaternion.identity;
				return false;
			}
			
			_totalRotation0 += _relativeRotation0;
			_totalRotation1 += _relativeRotation1;
			
			_relativeDragRotation = Quaternion.AngleAxis(_relativeRotation1, _axis1) * Quaternion.AngleAxis(_relativeRotation0, _axis0);
			return true;
		}
	}

}
