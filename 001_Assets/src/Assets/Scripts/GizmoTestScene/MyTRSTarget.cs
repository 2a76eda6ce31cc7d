/*
 * Gizmo target that exposes its own transform and remembers the instance ID of the gizmo attached
 * to it, clearing it to 0 when that gizmo is removed.
 */
using UnityEngine;
using DrabeTo.Gizmo;

namespace GizmoTestScene
{
    public class MyTRSTarget : MonoBehaviour, IGizmoTarget
    {
        int _instID;

        public void OnGizmoEvent(Gizmo gizmo, GizmoEvent gizmoEvent)
        {
            switch (gizmoEvent) {
                case GizmoEvent.GizmoRemoved:
                    _instID = 0;
                    break;
                case GizmoEvent.GizmoAttached:
                    _instID = gizmo.InstanceID;
                    break;
            }
        }

        public Transform GizmoTargetTransform { get { return transform; }  }
        /// <summary>
        /// The seed stays 1, because this class never changes _trsRev.
        /// </summary>
        public int GizmoTargetTransformSeed { get { return _trsRev; } }
        private int _trsRev = 1;
    }
}
