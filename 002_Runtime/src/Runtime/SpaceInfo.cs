/*
 * Stores coordinate settings as Unity component fields, with no behaviour of its own: a system
 * kind, transforms, coordinate values and a bounding box.
 */
using UnityEngine;

namespace DrabeTo {

    public enum CordSystem {
        LatLongAlt,
        Abstract
    }

    public class SpaceInfo : MonoBehaviour {
        public CordSystem cordSystem;
        public Transform[] cordBindings;
        public double[] cords;
        /// <summary>
        /// By default the bounds form a cube 2000 units wide, centred on the origin.
        /// </summary>
        public Vector3 minBounds = new Vector3(-1000, -1000, -1000);
        public Vector3 maxBounds = new Vector3(1000, 1000, 1000);
    }

}
