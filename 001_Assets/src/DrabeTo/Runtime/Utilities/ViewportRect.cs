using System;
using UnityEngine;
using UnityEngine.UI;

namespace DrabeTo
{
    /// <summary>
    /// A rect of the UI that a view is presented in (a panel, a layer, a space's viewport). It tells its users when
    /// its rect changes size or it is disabled, and where it sits on the screen.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ViewportRect : MonoBehaviour
    {
        /// <summary>Shows what a camera renders into this rect, if anything does.</summary>
        public RawImage RenderTarget;

        public event Action<ViewportRect> OnRectResized;
        public event Action<ViewportRect> OnDisabled;

        bool _rectUpdateQueued;
        Rect _lastScreenRect;

        public RectTransform RectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The camera of the canvas this rect is on; null for a screen-space overlay canvas.</summary>
        public Camera CanvasCamera
        {
            get
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    return null;
                return canvas.worldCamera;
            }
        }

        /// <summary>This rect in screen pixels.</summary>
        public Rect ScreenRect
        {
            get { return RectTransform.LocalToViewportRect(CanvasCamera); }
        }

        /// <summary>World units per unit of this rect's local space.</summary>
        public float LocalToWorldScale
        {
            get { return RectTransform.lossyScale.x; }
        }

        /// <summary>Asks for OnRectResized to be sent at the end of this frame.</summary>
        public void QueueRectUpdate()
        {
            _rectUpdateQueued = true;
        }

        protected virtual void OnEnable()
        {
            QueueRectUpdate();
        }

        protected virtual void OnDisable()
        {
            OnDisabled?.Invoke(this);
        }

        void OnRectTransformDimensionsChange()
        {
            QueueRectUpdate();
        }

        void LateUpdate()
        {
            Rect screenRect = ScreenRect;
            if (_rectUpdateQueued || screenRect != _lastScreenRect) {
                _rectUpdateQueued = false;
                _lastScreenRect = screenRect;
                OnRectResized?.Invoke(this);
            }
        }
    }
}
