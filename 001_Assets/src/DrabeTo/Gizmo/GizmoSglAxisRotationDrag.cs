/*
 * Rotates the gizmo about a ring handle's Normal as the pointer drags along the ring's tangent at
 * the first grab point, and draws the swept arc while active.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public class GizmoSglAxisRotationDrag : GizmoDragSession
    {
        public Vector3 Axis;
        
        Vector3 _circleTangent;
        float _relativeRotation;
        float _totalRotation; //in degrees

        GizmoRotationSlider _slider;
        public ArcShape3D RotationArc = new ArcShape3D();
        
        public override GizmoDragChannel DragChannel => GizmoDragChannel.Rotate;
        public float RelativeRotation => _relativeRotation;
        public float TotalRotation => _totalRotation;

        protected override bool setupSession()
        {
            GizmoCtx ctx = Handle.Gizmo.Ctx;
            GizmoRotationSlider slider = Handle as GizmoRotationSlider;
            _slider = slider;

            Vector3 center = slider.Position;
            Axis = slider.Normal;
            Sensitivity = ctx.RotateDragSensitivity;
            
            Ray ray = Handle.Gizmo.Ctx.Pointer.Ray;
            Plane plane = new Plane(Axis, _slider.Position);
            // The pointer must hit the ring's own plane to give a start point for the arc; if it
            // misses, the drag does not start.
            if (!plane.Raycast(ray, out float hitDist))
                return false;

            Vector3 hitPoint = ray.GetPoint(hitDist);
            RotationArc.SetArcData(plane, _slider.Position, hitPoint, _slider.GetRealCircleRadius());

            Vector3 outRadial = hitPoint - _slider.Position;
            // The tangent is computed once here, so all later movement is measured against the
            // direction at the grab point.
            Vector3 tangentAtG = Vector3.Cross(Axis, outRadial);
            _circleTangent = tangentAtG.normalized;
            // Movement is read on a camera-facing plane through the centre, not on the ring plane.
            DragPlane = new Plane(ctx.RenderCamera.transform.forward, _slider.Position);

            _totalRotation = 0f;
            return true;
        }


        protected override bool CalculateDragValues()
        {
            // At sensitivity 12.5 and zoom 2, moving 1 unit along the tangent turns 6.25 degrees;
            // a turn under 1e-6 degrees is ignored.
            float adjustedSensitivity = Sensitivity / Handle.ZoomFactor;
            _relativeRotation = Vector3.Dot(_circleTangent, DragFrameDelta) * adjustedSensitivity;
            if (Mathf.Abs(_relativeRotation) < 1e-6f)
            {
                _relativeDragRotation = Quaternion.identity;
                return false;
            }
                
            _totalRotation += _relativeRotation;
            // The C# remainder keeps the sign, so the total stays between -360 and 360: 350 + 20
            // gives 10, and -350 - 20 gives -10.
            _totalRotation %= 360f; //for rendering, totalRotation must be less than 360
            _relativeDragRotation = Quaternion.AngleAxis(_relativeRotation, Axis);
            RotationArc.DegreeAngleFromStart = _totalRotation;
            
            return true;
        }
        
        public override void Render(GizmoTheme theme)
        {
            if (IsActive)
            {
                theme.BindColorMaterial(theme.HoverColor);
                RotationArc.RenderWire();
                //plane render
                theme.BindColorMaterial(theme.HoverColor, 0.3f);
                RotationArc.RenderSolid();
            }
        }
    }
}
