/*
 * A gizmo handle whose shape and placement are delegated to a controller chosen by cap type. The
 * constructor picks a cone, box or sphere controller, and that controller installs the matching
 * Shape. regen passes ZoomFactor to the controller's UpdateTransforms, and the slider calls are
 * forwarded the same way. A capType other than these three leaves _controller null.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public class GizmoCap : GizmoHandle {
        /// <summary>
        /// Width, radius and length all come from the Rmin to Rmax span; Rmin 0.1 and Rmax 0.3 give
        /// a width and length of 0.2 and a radius of 0.1.
        /// </summary>
        public float CapWidth { get { return this.Rmax - this.Rmin; } }
        public float CapRadius { get { return (this.Rmax - this.Rmin) * 0.5f; } }
        public float CapLength { get { return this.Rmax - this.Rmin; } }

        private GizmoCapController _controller;

        public GizmoCap(Gizmo gizmo, int handleId, GizmoCapType capType) : base(gizmo, handleId) {
            switch (capType) {
                case GizmoCapType.Cone: _controller = new GizmoConeCapController(this); break;
                case GizmoCapType.Box: _controller = new GizmoBoxCapController(this); break;
                case GizmoCapType.Sphere: _controller = new GizmoSphereCapController(this); break;
            }

            // For the CamXYRotation handle the span is set symmetric around zero, so the width is
            // twice RtAxisRadius.
            if (handleId == CamXYRotation) {
				this.Rmin = -this.Gizmo.Ctx.RtAxisRadius;
				this.Rmax = this.Gizmo.Ctx.RtAxisRadius;
			}
        }

        public void AlignTransformAxis(int axisIndex, AxisSign axisSign, Vector3 axis) {
            _transform.AlignAxis3D(axisIndex, axisSign, axis);
        }

        public void CapSlider3D(Vector3 sliderDirection, Vector3 sliderEndPt) {
            this._controller.CapSlider3D(sliderDirection, sliderEndPt);
        }

        public float GetSliderAlignedRealLength(float zoomFactor) {
            return this._controller.GetSliderAlignedRealLength(zoomFactor);
        }

        public override void regen() {
            _controller.UpdateTransforms(ZoomFactor);
        }
    }
}
