/*
 * Drives a cube-shaped gizmo cap. It installs a BoxShape3D as the cap's shape, keeps the cube
 * centred on the cap with its edge length scaled by zoom, and places it past a slider's end so the
 * cube's near face touches that end.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public class GizmoBoxCapController : GizmoCapController {
        private BoxShape3D _box;

        public GizmoBoxCapController(GizmoCap cap) : base(cap) {
            _box = new BoxShape3D();
            cap.Shape = _box;
        }

        public override void UpdateTransforms(float zoomFactor) {
            _box.Center = _cap.Position;
            _box.Rotation = _cap.Rotation;
            float capRealLength = GetSliderAlignedRealLength(zoomFactor);
            _box.Size = new Vector3(capRealLength, capRealLength, capRealLength);
        }

        public override void CapSlider3D(Vector3 sliderDirection, Vector3 sliderEndPt) {
            _cap.AlignTransformAxis(0, AxisSign.Positive, sliderDirection);
            // The offset is half the edge length from the last UpdateTransforms; with an edge of
            // 0.2, the centre sits 0.1 past sliderEndPt.
            _cap.Position = sliderEndPt + sliderDirection * _box.Size[0] * 0.5f;
        }

        public override float GetSliderAlignedRealLength(float zoomFactor) {
            return  _cap.CapLength * zoomFactor;
        }
    }
}
