/*
 * A ring handle drawn as a torus, with its own single-axis rotation drag about the handle's
 * Normal. While a drag is running, the session draws its arc before the ring.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public class GizmoRotationSlider : GizmoHandle
    {
        GizmoDragSession _selectedDragSession;
        TorusShape3D _borderTorus = new TorusShape3D();
        GizmoSglAxisRotationDrag _rotationDrag = new GizmoSglAxisRotationDrag();

        public float RelativeDragRotation => _rotationDrag.RelativeRotation;

        public GizmoRotationSlider(Gizmo gizmo, int handleId) : base(gizmo, handleId)
        {
            Shape = _borderTorus;
            _borderTorus.WireRenderDesc.NumTubeSlices = 0;
            
            DragSession = _rotationDrag;
            Rmax = Gizmo.Ctx.RtAxisRadius;
            // With _szScale 4, Rmax is 4 and AxisLineRadius is 0.102, so Rmin is 4 - 0.1734 =
            // 3.8266.
            Rmin = Rmax - Gizmo.Ctx.AxisLineRadius * 1.7f;
        }

        public float GetRealCircleRadius() => Rmax * ZoomFactor;
        
        public override void Render(GizmoTheme theme)
        {
            if (!IsVisible)
                return;
            
            
            DragSession.Render(theme);

            
            Material material = theme.GetTorusMaterial(IsHovered, Axis);
            if (material != null)
            {
                // The torus material receives its geometry as shader values, then SetPass is
                // called again so that they take effect.
                material.SetVector("_TorusCenter", _borderTorus.Center);
                material.SetFloat("_CullAlphaScale", theme.BorderCircleCullAlphaScale);
                material.SetFloat("_TorusCoreRadius", _borderTorus.CoreRadius);
                material.SetFloat("_TorusTubeRadius", _borderTorus.TubeRadius);
                material.SetPass(0);
                Shape.RenderSolid();
            }
        }

        public override void regen()
        {
            float zoomFactor = ZoomFactor;
            _borderTorus.TubeRadiusEps = zoomFactor * 0.4f;
            // The tube radius is half the Rmin to Rmax band, and the core radius is reduced by it
            // so that the outer edge of the tube sits at Rmax times zoom.
            float tubeRadius = (Rmax - Rmin) * 0.5f * zoomFactor;

            _borderTorus.Rotation = Rotation * Quaternion.Euler(-90, 0, 0);
            _borderTorus.Center = Position;
            _borderTorus.CoreRadius = GetRealCircleRadius() - tubeRadius;
            _borderTorus.TubeRadius = tubeRadius;
        }

        public override bool HoverIsValid(GizmoHandleHitData hoverData)
        {
            // A hit is kept only when CameraEx.IsPointFacingCamera accepts the point together with
            // its outward direction from the centre.
            Vector3 outNormal = (hoverData.HitPoint - Position).normalized;
            return CameraEx.IsPointFacingCamera(RenderCamera, hoverData.HitPoint, outNormal);
        }
    }

}
