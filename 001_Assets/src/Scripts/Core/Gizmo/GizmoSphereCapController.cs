/*
 * Drives a sphere-shaped cap whose radius is half the cap span scaled by zoom, placed past the
 * slider end so the sphere's surface touches that end.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public class GizmoSphereCapController : GizmoCapController {
        private SphereShape3D _sphere;

        public GizmoSphereCapController(GizmoCap cap) : base(cap) {
            _sphere = new SphereShape3D();
            cap.Shape = _sphere;
        }

        public override void UpdateTransforms(float zoomFactor) {
            _sphere.Center = _cap.Position;
            _sphere.Rotation = _cap.Rotation;
            _sphere.Radius = _cap.CapRadius * zoomFactor;
        }

        public override void CapSlider3D(Vector3 sliderDirection, Vector3 sliderEndPt) {
            _cap.AlignTransformAxis(0, AxisSign.Positive, sliderDirection);
            // Uses the radius from the last UpdateTransforms; a span of 0.2 at zoom 1 gives radius
            // 0.1, so the centre sits 0.1 past sliderEndPt.
            _cap.Position = sliderEndPt + sliderDirection * _sphere.Radius;
        }

        public override float GetSliderAlignedRealLength(float zoomFactor) {
            return _cap.CapLength * zoomFactor;
        }
    }
}
