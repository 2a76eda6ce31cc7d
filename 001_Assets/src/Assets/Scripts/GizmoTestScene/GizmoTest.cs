/*
 * Test scene driver. At start it attaches an enabled move, rotate, scale and distort gizmo to each
 * target. Each frame it turns the left mouse button into a touch state and sends the pointer, in
 * viewport coordinates, to the gizmo context, but only when the mouse moves or the state changes.
 */
using UnityEngine;
using DrabeTo;
using DrabeTo.Gizmo;

namespace GizmoTestScene
{
    public class GizmoTest : MonoBehaviour
    {
        public GizmoCtx _GizmoCtx;
        public MyTRSTarget[] _Targets;

        PointerRay _pointer;
        Vector3 _mousePos;
        TouchStatus _touchStatus;

        void Start()
        {
            _GizmoCtx.ResetSizeScale(0.2f);
            foreach (MyTRSTarget target in _Targets) {
                TRSGizmo trs = _GizmoCtx.CreateTRSGizmo(target);
                trs.Flags = GizmoFlags.CanMove | GizmoFlags.CanRotate | GizmoFlags.CanScale | GizmoFlags.CanDistort;
                trs.IsEnabled = true;
            }
        }

        void Update()
        {
            bool updatePointer = false;
            Vector3 nextMousePos = Input.mousePosition;
            // A squared distance above 0.1 means any movement beyond about 0.32 pixels counts.
            if ((_mousePos - nextMousePos).sqrMagnitude > 0.1f) {
                _mousePos = nextMousePos;
                updatePointer = true;
            }

            Vector3 nextMouseVP = _GizmoCtx.RenderCamera.ScreenToViewportPoint(nextMousePos);

            // Holding the button goes Idle, Starting, then Dragging over successive frames.
            // Releasing passes through Ending for one frame and then returns to Idle.
            TouchStatus nextTouchStatus = _touchStatus;
            if (Input.GetMouseButton(0)) {
                switch (nextTouchStatus)
                {
                    case TouchStatus.Idle:
                        nextTouchStatus = TouchStatus.Starting;
                        break;
                    case TouchStatus.Starting:
                        nextTouchStatus = TouchStatus.Dragging;
                        break;
                }
            } else {
                if (nextTouchStatus == TouchStatus.Ending) {
                    nextTouchStatus = TouchStatus.Idle;
                } else if (nextTouchStatus != TouchStatus.Idle) {
                    nextTouchStatus = TouchStatus.Ending;
                }
            }

            if (nextTouchStatus != _touchStatus) {
                _touchStatus = nextTouchStatus;
                updatePointer = true;
            }

            // A still, held mouse sends nothing, so the context sees Dragging only while it moves.
            if (updatePointer) {
                _GizmoCtx.OnPointerUpdate(nextMouseVP, nextTouchStatus);
            }
        }
    }
}
