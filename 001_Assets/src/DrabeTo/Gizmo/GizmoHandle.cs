/*
 * Defines the ray-hit record and the base class for a gizmo's pickable parts. A handle maps its ID
 * to an axis, registers with its gizmo and parents its transform to the gizmo's transform.
 * RegenIfNeeded refreshes ZoomFactor from the camera before subclasses rebuild their shapes in
 * regen. GetHoverData raycasts the shape and lets HoverIsValid reject a hit. Hover state and drag
 * starts pass from a child handle to its ParentHandle, so that a slider and its cap act as one.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    /// <summary>
    /// One ray hit: the world point, the distance along the ray used for sorting, and the handle
    /// that was hit.
    /// </summary>
    public class GizmoHandleHitData
    {
        public GizmoHandle Handle;
        public Vector3 HitPoint;
        public float HitDist;

        public GizmoHandleHitData(Vector3 hitPt, float hitDist, GizmoHandle gizmoHandle)
        {
            Handle = gizmoHandle;
            HitPoint = hitPt;
            HitDist = hitDist;
        }
    }

    public abstract class GizmoHandle
    {
        public Shape3D Shape;
        /// <summary>
        /// Stays -1 for any ID outside the nine axis sliders, and the theme then uses its fallback
        /// colour.
        /// </summary>
        public readonly int Axis = -1;
        
        public const int None = 0;
        
        public const int MvXSlider = 20;
        public const int MvYSlider = 21;
        public const int MvZSlider = 22;
        
        public const int ScXSlider = 23;
        public const int ScYSlider = 24;
        public const int ScZSlider = 25;
        
        public const int RtXSlider = 32;
        public const int RtYSlider = 33;
        public const int RtZSlider = 34;
        
        public const int CamXYRotation = 10;
        public const int MidScaleCap = 40;
        
        public readonly int Id;
        public readonly Gizmo Gizmo;
        public GizmoDragSession DragSession;

        /// <summary>
        /// Within one gizmo a higher value wins over a nearer hit; the constructor sets -55 for
        /// every handle.
        /// </summary>
        public int HoverPriority;
        public float Rmin;
        public float Rmax;

        bool _isVisible;
        public GizmoHandle ParentHandle; //forwards isHover to parent
        protected GizmoTransform _transform = new GizmoTransform();
        public float ZoomFactor;
        
        public bool IsVisible => _isVisible;

        public Vector3 Position
        {
            get => _transform.Position3D;
            set => _transform.Position3D = value;
        }

        public Quaternion Rotation
        {
            get => _transform.Rotation3D;
            set => _transform.Rotation3D = value;
        }

        public Quaternion LocalRotation
        {
            get => _transform.LocalRotation3D;
            set => _transform.LocalRotation3D = value;
        }

        public Vector3 Look => _transform.GetAxis3D((int) CoordAxis.Z, AxisSign.Positive);
        public Vector3 Normal => Look;

        public Camera RenderCamera => Gizmo.Ctx.RenderCamera;
        
        protected bool _isHovered;
        public virtual bool IsHovered
        {
            get => _isHovered;
            set
            {
                // The handle's own flag is set before forwarding, so when the parent sets this
                // handle back to the same value, the inequality check ends the loop.
                _isHovered = value;
                if (ParentHandle != null)
                {
                    if (ParentHandle.IsHovered != value)
                        ParentHandle.IsHovered = value;
                }
                else 
                    Gizmo.HoveredHandle = value ? this : null;
            }
        }
        
        public GizmoHandle(Gizmo gizmo, int id)
        {
            Id = id;
            Gizmo = gizmo;
            HoverPriority = -55;
            
            switch (id)
            {
                case MvXSlider:
                case ScXSlider:
                case RtXSlider:
                    Axis = (int) CoordAxis.X;
                    break;
                case MvYSlider:
                case ScYSlider:
                case RtYSlider:
                    Axis = (int) CoordAxis.Y;
                    break;
                case MvZSlider:
                case ScZSlider:
                case RtZSlider:
                    Axis = (int) CoordAxis.Z;
                    break;

            }

            ZoomFactor = 1f;
            
            // This runs before the subclass constructor body, so subclass-assigned fields are
            // still unset at registration.
            Gizmo.RegisterHandle(this);
            _transform.SetParent(Gizmo.Transform);
        }

        public virtual void SetVisible(bool isVisible)
        {
            if (_isVisible == isVisible)
                return;
            _isVisible = isVisible;
        }

        public void RegenIfNeeded(GizmoCtx ctx)
        {
            if (!_isVisible)
                return;

            // Recomputed on every call while the handle is visible; hidden handles keep their old
            // ZoomFactor and shapes.
            ZoomFactor = CameraEx.EstimateZoomFactor(ctx.RenderCamera, _transform.Position3D);
            regen();
        }

        public virtual void Render(GizmoTheme theme)
        {
            if (!IsVisible)
                return;
            
            // The camera rotation handle draws no shape here; instead it draws a sphere outline of
            // radius Rmax times ZoomFactor, in the hover colour while hovered.
            if (Id != CamXYRotation && Shape != null)
            {
                if(theme.BindSolidMaterial(IsHovered, Axis))
                    Shape.RenderSolid();
            }

            else if (Id == CamXYRotation)
            {
                theme.BindColorMaterial(IsHovered? theme.HoverColor : theme.CamXYRotateBorder);
                GLRenderer.DrawSphereBorder(
                    RenderCamera, Position, Rmax * ZoomFactor, theme.NumSphereBorderPoints
                );
            }
        }

        public virtual Vector3 GetSortPosition() => _transform.Position3D;

        public virtual void regen()
        { /* do nothing by default */ }
        
        public GizmoHandleHitData GetHoverData(Ray hoverRay)
        {
            GizmoHandleHitData hoverData = null;

            // A hit that HoverIsValid rejects is dropped as if the ray had missed.
            if (IsVisible && Shape != null && Shape.Raycast(hoverRay, out float hitDist))
            {
                hoverData = new GizmoHandleHitData(hoverRay.GetPoint(hitDist), hitDist, this);
                if (HoverIsValid(hoverData))
                    return hoverData;
            }

            return null;
        }

        public virtual bool HoverIsValid(GizmoHandleHitData hoverData)
        {
            return true;
        }

        public virtual GizmoDragSession BeginDrag()
        {
            // A cap forwards to its slider, so both start the same session with the slider as
            // Handle; StartDragSession returns null while that session is active.
            if (ParentHandle != null)
                return ParentHandle?.BeginDrag(); //forward to parent
            
            return DragSession.StartDragSession(this);
        }
    }
}
