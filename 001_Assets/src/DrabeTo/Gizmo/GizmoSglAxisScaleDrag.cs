/*
 * Scales along one slider axis by how far the drag reaches along the axis, relative to the grab
 * point's distance from the gizmo origin. The result goes into TotalDragScale, not into the
 * transform.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public class GizmoSglAxisScaleDrag : GizmoDragSession
    {
        public int AxisIndex;
        public Vector3 ScaleOrigin;
        public Vector3 Axis;

        float _unitScale;
        Vector3 localOrigin;

        public override GizmoDragChannel DragChannel => GizmoDragChannel.Scale;

        protected override bool setupSession()
        {
            GizmoCtx ctx = Handle.Gizmo.Ctx;
            GizmoLinearSlider slider = Handle as GizmoLinearSlider;
            
            Axis = slider.Direction;
            AxisIndex = slider.Axis;
            localOrigin = Handle.Gizmo.Transform.Position3D;
            _unitScale = -1f;
            DragPlane = PlaneEx.GetCameraFacingAxisSlicePlane(localOrigin, Axis, ctx.RenderCamera);
            return true;
        }

        protected override bool CalculateDragValues()
        {
            if (_unitScale < 0) //initial value not yet set
                _unitScale = (_dragPosStart - localOrigin).magnitude;
            
            float projectionOnScaleAxis = Vector3Ex.Dot(DragDelta, Axis);
            float newScale = (_unitScale + projectionOnScaleAxis) / _unitScale;
            // Example: a unit of 4 and a drag of 2 along the axis give 1.5; a drag of -5 gives
            // -0.25, which is raised to the 0.055 floor.
            newScale = Mathf.Max(newScale, 0.055f);
            
            _totalDragScale[AxisIndex] = newScale;
            return true;
        }
    }

}
