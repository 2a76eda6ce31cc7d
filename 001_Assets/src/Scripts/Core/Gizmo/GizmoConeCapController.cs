/*
 * Drives a cone-shaped cap whose base sits at the slider end and whose local axis 1 follows the
 * slider. The base radius is half the cap span and the height is one and a half times the span,
 * both scaled by zoom.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public class GizmoConeCapController : GizmoCapController {
        private ConeShape3D _cone;

        public GizmoConeCapController(GizmoCap cap) : base(cap) {
            _cone = new ConeShape3D();
            cap.Shape = _cone;
        }

        public override void UpdateTransforms(float zoomFactor) {
            _cone.BaseCenter = _cap.Position;
            _cone.Rotation = _cap.Rotation;
            _cone.BaseRadius = _cap.CapRadius * zoomFactor;
            _cone.Height = GetSliderAlignedRealLength(zoomFactor);
        }

        public override void CapSlider3D(Vector3 sliderDirection, Vector3 sliderEndPt) {
            _cap.AlignTransformAxis(1, AxisSign.Positive, sliderDirection);
            _cap.Position = sliderEndPt;
        }

        public override float GetSliderAlignedRealLength(float zoomFactor) {
            // Example: a width of 0.2 at zoom 2 gives a height of 0.2 × 1.5 × 2 = 0.6.
            return _cap.CapWidth * 1.5f * zoomFactor;
        }
    }
}
