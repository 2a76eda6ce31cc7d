/*
 * A snapshot of a Transform's local position, scale and rotation: Store copies the three values
 * out, and ApplyToTransform writes them back, so a caller can restore a saved pose.
 */
using UnityEngine;

namespace DrabeTo.Gizmo {
    public struct TransformState {
		public Vector3 localPos;
		public Vector3 localScale;
		public Quaternion localRotation;

        public void Store(Transform transform) {
			localPos = transform.localPosition;
			localScale = transform.localScale;
			localRotation = transform.localRotation;
		}

		public void ApplyToTransform(Transform transform) {
			transform.localPosition = localPos;
			transform.localScale = localScale;
			transform.localRotation = localRotation;
		}
    }
}
