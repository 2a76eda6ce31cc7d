using UnityEngine;

namespace DrabeTo {

    public class Glyph : MonoBehaviour {

        /// <summary>
        /// Degrees per second about the glyph's own axes; zero keeps it still.
        /// </summary>
        public Vector3 RotationVel = Vector3.zero;

        void Update() {
            // Spin the glyph in customizable direction.
            transform.localRotation *= Quaternion.Euler(RotationVel * Time.deltaTime);
        }
    }

}
