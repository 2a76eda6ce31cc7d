/*
 * Base class for dragging a gizmo handle: each update casts the pointer ray onto a plane chosen by
 * the subclass, and the movement on that plane becomes an offset, a rotation or a scale.
 * StartDragSession resets the state and calls setupSession, which must assign DragPlane, then
 * records the first plane point. Update computes the frame delta and asks CalculateDragValues for
 * new values. It then applies any offset or rotation to the gizmo transform. End clears the
 * session so that it can start again.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public abstract class GizmoDragSession
    {
        /// <summary>
        /// Per-axis scale factors that rest at one; scale drags write here, and the base class
        /// never applies them to the transform.
        /// </summary>
        protected Vector3 _totalDragScale;
        public GizmoHandle Handle;
        
        protected Vector3 _relativeDragOffset;
        protected Quaternion _relativeDragRotation;
        public float Sensitivity;
        protected Vector3 _dragPosStart;
        protected Vector3 _dragPosNow;
        Vector3 _dragFrameDelta;
        bool _isActive;

        public bool DragPlaneIsAssigned;
        Plane _dragPlane;
        

        public abstract GizmoDragChannel DragChannel { get; }
        protected abstract bool CalculateDragValues();

        public Vector3 TotalDragScale => _totalDragScale;
        public Vector3 RelativeDragOffset => _relativeDragOffset;
        public Quaternion RelativeDragRotation => _relativeDragRotation;
        
        public GizmoDragSession StartDragSession(GizmoHandle handle)
        {
            // One session object can be shared by several handles, so a drag that is already
            // running blocks a second start.
            if (IsActive)
                return null;
            
            Handle = handle;
            Sensitivity = handle.Gizmo.Ctx.DragSensitivity;
            _totalDragScale = Vector3.one;
            
            _relativeDragOffset = Vector3.zero;
            _relativeDragRotation = Quaternion.identity;

            _dragFrameDelta = Vector3.zero;
            DragPlaneIsAssigned = false;

            //a setup method to calculate starting stuff
            if (!setupSession())
            {
                Handle = null;
                return null;
            }
            
            // Fails when the plane was never assigned or the pointer ray misses it, and the
            // session then stays inactive.
            _isActive = raycastToPlane(out _dragPosNow);
            if (!_isActive)
            {
                Handle = null;
                return null;
            }

            _dragPosStart = _dragPosNow;
            return this;
        }
        
        protected virtual bool setupSession()
        {
            // Returning false makes StartDragSession fail, so subclasses must override this and
            // assign DragPlane.
            return false; //do nothing by default
        }

        public bool Update()
        {
            if (!IsActive)
                return false;

            Vector3 prevPlanePos = _dragPosNow;
            if (!raycastToPlane(out _dragPosNow))
            {
                // On a miss the last good point is kept and the frame delta is zeroed, so the next
                // hit measures from that point.
                _dragPosNow = prevPlanePos;
                _dragFrameDelta = Vector3.zero;
                return false;
            }
            
            _dragFrameDelta = _dragPosNow - prevPlanePos;

            if (CalculateDragValues())
            {
                ApplyDrag();
                return true;
            }

            return false;
        }

        public void End()
        {
            if (IsActive)
            {
                _isActive = false;
                Handle = null;
                _totalDragScale = Vector3.one;
            }
        }

        public virtual void Render(GizmoTheme theme) {}
        
        protected void ApplyDrag()
        {
            GizmoTransform transform = Handle.Gizmo.Transform;
            if (DragChannel == GizmoDragChannel.Offset)
            {
                transform.Position3D += _relativeDragOffset;
                return;
            }
            
            if (DragChannel == GizmoDragChannel.Rotate)
            {
                // Multiplying on the left turns the gizmo about an axis given in world space.
                transform.Rotation3D = _relativeDragRotation * transform.Rotation3D;
            }
        }

        /// <summary>
        /// Movement since the drag began; DragFrameDelta is movement since the last successful
        /// update.
        /// </summary>
        public Vector3 DragDelta => _dragPosNow - _dragPosStart;
        public Vector3 DragFrameDelta => _dragFrameDelta;
        public bool IsActive => _isActive;

        public Plane DragPlane
        {
            get => _dragPlane;
            set
            {
                _dragPlane = value;
                DragPlaneIsAssigned = true;
            }
        }
        
        bool raycastToPlane(out Vector3 hitPoint)
        {
            hitPoint = Vector3.zero;
            
            if (!DragPlaneIsAssigned)
                return false;
            
            Ray ray = Handle.Gizmo.Ctx.Pointer.Ray;
            float hitDist;
            bool didHit = _dragPlane.Raycast(ray, out hitDist);
            if (!didHit)
                return false;

            hitPoint = ray.GetPoint(hitDist);
            return true;
        }
    }

}
