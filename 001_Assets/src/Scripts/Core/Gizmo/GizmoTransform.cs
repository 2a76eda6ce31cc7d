using UnityEngine;

namespace DrabeTo.Gizmo {
    public enum CoordAxis {
        X = 0,
        Y = 1,
        Z = 2,
    }

    /// A position and rotation (no scale) that follows its parent, as a gizmo's handles follow the gizmo.
    public class GizmoTransform {
        private GizmoTransform _parent;
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;

        public Vector3 Position3D {
            get { return _parent == null ? _localPosition : _parent.Position3D + _parent.Rotation3D * _localPosition; }
            set { _localPosition = _parent == null ? value : Quaternion.Inverse(_parent.Rotation3D) * (value - _parent.Position3D); }
        }

        public Quaternion Rotation3D {
            get { return _parent == null ? _localRotation : _parent.Rotation3D * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.Rotation3D) * value; }
        }

        public Quaternion LocalRotation3D {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        /// Attaches this transform to a parent, keeping its local position and rotation.
        public void SetParent(GizmoTransform parent) {
            _parent = parent;
        }

        /// The world direction of one of this transform's axes.
        public Vector3 GetAxis3D(int axisIndex, AxisSign axisSign) {
            Vector3 axis = Vector3.zero;
            axis[axisIndex] = axisSign == AxisSign.Positive ? 1f : -1f;
            return Rotation3D * axis;
        }

        /// Rotates this transform so that one of its axes points along the given world direction.
        public void AlignAxis3D(int axisIndex, AxisSign axisSign, Vector3 axis) {
            Rotation3D = Quaternion.FromToRotation(GetAxis3D(axisIndex, axisSign), axis) * Rotation3D;
        }
    }
}
