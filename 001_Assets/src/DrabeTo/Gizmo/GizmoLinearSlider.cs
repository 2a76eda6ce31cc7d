/*
 * A straight move or scale handle: a cylinder along one local axis plus a cap beyond its end. The
 * cap shares this slider's ID, drag session and hover state. Lengths are stored unscaled and
 * multiplied by ZoomFactor when regen rebuilds the shapes. While the gizmo is dragged, they are
 * also multiplied by the gizmo's drag scale on this axis.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public class GizmoLinearSlider : GizmoHandle
    {
        public GizmoCap _cap;
        CylinderShape3D _axisShape;
        float _axisLineRadius;

        public Vector3 Direction => _transform.GetAxis3D(Axis, AxisSign.Positive);
        public Vector3 StartPosition => _transform.Position3D;

        public GizmoLinearSlider(Gizmo gizmo, int handleId, GizmoCapType capType, bool capOnly=false) : base(gizmo, handleId)
        {
            _cap = new GizmoCap(Gizmo, handleId, capType);
            _cap.ParentHandle = this;

            GizmoCtx ctx = Gizmo.Ctx;
            switch (handleId)
            {
                case MvXSlider:
                case MvYSlider:
                case MvZSlider:
                   Rmin = ctx.MvAxisStart;
                   Rmax = ctx.MvAxisLength;

                   DragSession = new GizmoSglAxisOffsetDrag();
                   _cap.DragSession = DragSession;
                   break;
                
                case ScXSlider:
                case ScYSlider:
                case ScZSlider:
                    Rmin = ctx.ScAxisStart;
                    Rmax = ctx.ScAxisLength;

                    DragSession = new GizmoSglAxisScaleDrag();
                    _cap.DragSession = DragSession;
                    break;
                
            }
            
            // The cap runs from Rmax to Rmax plus AxisCapSize, starting where the cylinder ends.
            _cap.Rmin = Rmax;
            _cap.Rmax = Rmax + ctx.AxisCapSize;
            _axisLineRadius = ctx.AxisLineRadius;


            // With capOnly, Shape stays null, so only the cap is raycast and drawn.
            if (!capOnly)
            {
                _axisShape = new CylinderShape3D();
                Shape = _axisShape;
            }
        }

        public override bool IsHovered
        {
            set
            {
                _isHovered = value;
                if(_cap.IsHovered != value)
                    _cap.IsHovered = value;
                // The gizmo's hovered handle becomes the slider itself, even when it was the cap
                // that was hit.
                Gizmo.HoveredHandle = value ? this : null;
            }
        }

        public float GetAxisRadius(float zoomFactor) => _axisLineRadius * zoomFactor;

        public float GetRealLength(float r, float zoomFactor)
        {
            // Example: Rmax 5.2 at ZoomFactor 2 gives 10.4; with a drag scale of 1.5 on this axis
            // it becomes 15.6.
            float realLen = r * zoomFactor;
            if(Gizmo.IsDragged)
            {
                realLen *= Gizmo.TotalDragScale[Axis];
            }
            
            return realLen;
        }

        public Vector3 GetRealEndPosition(float zoomFactor)
        {
            return StartPosition + Direction * GetRealLength(Rmax, zoomFactor);
        }

        public override Vector3 GetSortPosition()
        {
            // The midpoint between Rmin and Rmax along the axis, scaled the same way as the drawn
            // cylinder.
            return StartPosition + Direction * GetRealLength((Rmin + Rmax) * 0.5f, ZoomFactor);
        }
        
        public override void regen()
        {
            float zoomFactor = ZoomFactor;
            _cap.CapSlider3D(Direction, GetRealEndPosition(zoomFactor));

            if (_axisShape != null)
            {
                _axisShape.AlignCentralAxis(Direction);
                _axisShape.Radius = GetAxisRadius(zoomFactor);
                // With _szScale 4, a move slider has Rmin 2 and Rmax 5.2, so at zoom 1 the
                // cylinder is 3.2 long and starts 2 units out from StartPosition.
                _axisShape.Height = GetRealLength(Rmax - Rmin, zoomFactor);
                _axisShape.BaseCenter = StartPosition + Direction * GetRealLength(Rmin, zoomFactor);
                _axisShape.RadiusEps = 0.5f * zoomFactor;
            }
        }
        
        public override void SetVisible(bool isVisible)
        {
            base.SetVisible(isVisible);
            _cap.SetVisible(isVisible);
        }

        public void SetHoverPriority(int priority)
        {
            HoverPriority = priority;
            _cap.HoverPriority = priority;
        }
    }
}
