using UnityEngine;

namespace DrabeTo.Gizmo {
    /// Moves, rotates and scales its target: a move slider (cone cap) along each positive axis, a scale slider
    /// (box cap) along each negative axis, a rotation ring about each axis, and a camera-facing sphere that
    /// turns the target about the camera's right and up axes.
    public class TRSGizmo : Gizmo {
        private readonly GizmoLinearSlider[] _mvSliders = new GizmoLinearSlider[3];
        private readonly GizmoLinearSlider[] _scSliders = new GizmoLinearSlider[3];
        private readonly GizmoRotationSlider[] _rtSliders = new GizmoRotationSlider[3];
        private readonly GizmoCap _camXYCap;

        private readonly BoxShape3D _wireBox = new BoxShape3D();
        private Bounds _wireBounds;
        private bool _hasWireBox;

        public TRSGizmo(GizmoCtx ctx) : base(ctx) {
            for (int i = 0; i < 3; i++) {
                _mvSliders[i] = new GizmoLinearSlider(this, GizmoHandle.MvXSlider + i, GizmoCapType.Cone);
                _scSliders[i] = new GizmoLinearSlider(this, GizmoHandle.ScXSlider + i, GizmoCapType.Box);
                _rtSliders[i] = new GizmoRotationSlider(this, GizmoHandle.RtXSlider + i);
            }

            // scale sliders point down the negative axes
            _scSliders[0].LocalRotation = Quaternion.Euler(0f, 180f, 0f);
            _scSliders[1].LocalRotation = Quaternion.Euler(180f, 0f, 0f);
            _scSliders[2].LocalRotation = Quaternion.Euler(0f, 180f, 0f);

            // a ring turns about its handle's Z axis (its Normal)
            _rtSliders[0].LocalRotation = Quaternion.Euler(0f, 90f, 0f);
            _rtSliders[1].LocalRotation = Quaternion.Euler(-90f, 0f, 0f);

            _camXYCap = new GizmoCap(this, GizmoHandle.CamXYRotation, GizmoCapType.Sphere);
            _camXYCap.DragSession = new GizmoDblAxisRotationDrag();
            _camXYCap.HoverPriority = -100;     // the sphere encloses the other handles: they go first
        }

        protected override void resetHandleVisibility() {
            int dragId = DragHandleId;
            bool canMove = (Flags & GizmoFlags.CanMove) != 0;
            bool canRotate = (Flags & GizmoFlags.CanRotate) != 0;
            bool canScale = (Flags & GizmoFlags.CanScale) != 0;

            for (int i = 0; i < 3; i++) {
                _mvSliders[i].SetVisible(canMove && (dragId == 0 || dragId == _mvSliders[i].Id));
                _scSliders[i].SetVisible(canScale && (dragId == 0 || dragId == _scSliders[i].Id));
                _rtSliders[i].SetVisible(canRotate && (dragId == 0 || dragId == _rtSliders[i].Id));
            }
            _camXYCap.SetVisible(canRotate && (dragId == 0 || dragId == _camXYCap.Id));
            MarkForRegen();
        }

        public override void RenderGizmo() {
            RegenIfNeeded();

            GizmoTheme theme = Ctx.Theme;
            for (int i = 0; i < 3; i++) {
                _rtSliders[i].Render(theme);
                _mvSliders[i].Render(theme);
                _mvSliders[i]._cap.Render(theme);
                _scSliders[i].Render(theme);
                _scSliders[i]._cap.Render(theme);
            }
            _camXYCap.Render(theme);

            if (_hasWireBox && _targetTransform != null) {
                _wireBox.Center = _targetTransform.TransformPoint(_wireBounds.center);
                _wireBox.Rotation = _targetTransform.rotation;
                _wireBox.Size = Vector3.Scale(_wireBounds.size, _targetTransform.lossyScale);
                theme.BindColorMaterial(theme.BoundsColor);
                _wireBox.RenderWire();
            }
        }

        /// Outlines the target's bounds (in the target's local space) around it.
        public void SetWireBox(Bounds bounds) {
            _wireBounds = bounds;
            _hasWireBox = true;
        }
    }
}
