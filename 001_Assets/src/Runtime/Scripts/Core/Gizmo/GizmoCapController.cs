/*
 * Base for cap-shape strategies: each subclass keeps the owning cap, builds its shape, and sizes
 * and places it from the cap and a zoom factor.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public abstract class GizmoCapController {
        protected GizmoCap _cap;
        public abstract void UpdateTransforms(float zoomFactor);
        public abstract void CapSlider3D(Vector3 sliderDirection, Vector3 sliderEndPt);
        public abstract float GetSliderAlignedRealLength(float zoomFactor);

        public GizmoCapController(GizmoCap cap) { this._cap = cap; }
    }
}
