using System.Collections.Generic;
using UnityEngine;

namespace DrabeTo.Gizmo {
	/// <summary>
	/// Turns pointer status into drag sessions on its handles and applies them to the target
	/// transform.
	/// </summary>
	public class Gizmo {

        public Camera RenderCamera { get { return Ctx.RenderCamera; } }

        public GizmoTransform Transform { get { return _transform; } }

        /// Whether any drag deformations are being applied to the controlled transform.
        public bool IsDragged { get { return _activeDragSession != null; } }

        /// The id of the handle being dragged, if any
        public int DragHandleId { get { return _activeDragSession?.Handle?.Id ?? 0; } }

        /// Channel on which drag is happening, or None if drag isn't happening right now
        public GizmoDragChannel ActiveDragChannel { get { return (_activeDragSession != null) ? _activeDragSession.DragChannel : GizmoDragChannel.None; } }

        /// Total drag-scale applied to the initial state of the controlled transform
        public Vector3 TotalDragScale { get { return _activeDragSession?.TotalDragScale ?? Vector3.one; } }

        /// Offset of the controlled transform relative to its initial state
        public Vector3 RelativeDragOffset { get { return _activeDragSession.RelativeDragOffset; } }

        /// Rotation of the controlled transform relative to its initial state
        public Quaternion RelativeDragRotation { get { return _activeDragSession.RelativeDragRotation; } }


        public GizmoHandle HoveredHandle;

        #region Internals

        private GizmoDragSession _activeDragSession = null;

        public GizmoCtx Ctx;

		public readonly int InstanceID;
		private static int _nextGizmoID = 1;

		private bool _isEnabled;
        protected GizmoTransform _transform = new GizmoTransform();

        protected TransformState _targetState;

        public GizmoFlags Flags {
			get { return _flags; }
			set {
				if (_flags != value) {
					_flags = value;
					onEnabledChanged();
				}
			}
		}
		public bool IsEnabled {
			// Enabled requires both the flag and at least one GizmoFlags bit.
			get { return _isEnabled && _flags != 0; }
			set {
				if (_isEnabled != value) {
					_isEnabled = value;
					onEnabledChanged();
				}
			}
		}

		/// <summary>
		/// Disabling ends any drag and clears hover state.
		/// </summary>
		private void onEnabledChanged() {
			if (IsEnabled) {
				resetHandleVisibility();
			}
			else  {
				EndDragSession();
				if (HoveredHandle != null) {
					HoveredHandle.IsHovered = false;
					HoveredHandle = null;
				}
			}

		}

		protected virtual void resetHandleVisibility() {
		}

        protected IGizmoTarget _target;
        protected Transform _targetTransform;

        private bool _needsRegen = true;
  		private GizmoFlags _flags = GizmoFlags.CanMove | GizmoFlags.CanRotate | GizmoFlags.CanScale | GizmoFlags.CanDistort;

        private bool _dragStarted;
        private List<GizmoHandle> _handles = new List<GizmoHandle>(18);
        #endregion

        public Gizmo(GizmoCtx ctx) {
            this.InstanceID = _nextGizmoID++;
            this.Ctx = ctx;
        }

        /// Mark that any geometry surface must be regenerated, otherwise RegenIfNeeded() skips regen
		public void MarkForRegen() {
			_needsRegen = true;
		}

        /// Runs any logic having to do with gizmo state based on the current pointer status
        public void OnUpdate() {
            if (!IsEnabled)
				return;

			TouchStatus actionStatus = Ctx.Pointer.Status;
			if (actionStatus == TouchStatus.Starting) {
				// A drag starts only from a hovered handle with no session active. BeginDrag may
				// return null to refuse.
				if (_activeDragSession == null && HoveredHandle != null) {
					var dragSession = HoveredHandle.BeginDrag();
					if (dragSession != null) {
						// The initial state is stored before dragging, because Scale is recomputed
						// from it on every update.
						_targetState.Store(_targetTransform);
						_activeDragSession = dragSession;
						_activeDragSession.Handle = HoveredHandle;
						resetHandleVisibility();
					}
				}
			}
			else if (actionStatus == TouchStatus.Dragging) {
				if (_activeDragSession != null) {
					if (_activeDragSession.Update()) {
						MarkForRegen();

						// DragStart fires on the first update that changes something, so a press
						// and release without movement sends neither DragStart nor DragEnd.
						if (!_dragStarted) {
							_dragStarted = true;
							_target.OnGizmoEvent(this, GizmoEvent.DragStart);
						}

						if (ActiveDragChannel == GizmoDragChannel.Offset) {
							// Offset and rotation accumulate onto the current transform on each
							// update. Scale is instead the stored scale times the total. Example:
							// (1,2,1) scaled by (2,2,2) gives (2,4,2).
							_targetTransform.position += RelativeDragOffset;
						}

						if (ActiveDragChannel == GizmoDragChannel.Rotate) {
							_targetTransform.rotation = RelativeDragRotation * _targetTransform.rotation;
						}

						if (ActiveDragChannel == GizmoDragChannel.Scale) {
							var newScale = _targetState.localScale;
							newScale.Scale(_activeDragSession.TotalDragScale);
							_targetTransform.localScale = newScale;
						}
					}
				}
			}
			else if (actionStatus == TouchStatus.Ending) {
				EndDragSession();
			}
        }

        public void OnTargetTransformChanged() {
            MarkForRegen();
            RefreshPositionAndRotation();
        }

        /// Regenerate the handles of this gizmo if they were marked for regeneration
		public void RegenIfNeeded() {
			if (_needsRegen) {
				// The flag is cleared before the handles regenerate.
				_needsRegen = false;
				int nHandles = _handles.Count;
				for (int i = 0; i < nHandles; i++) {
					_handles[i].RegenIfNeeded(Ctx);
				}
			}
		}

        /// Render this gizmo, subclasses should override this
		public virtual void RenderGizmo() {
		}

        private void EndDragSession() {
            if (_activeDragSession != null) {
                _activeDragSession.End();
                _activeDragSession = null;
                resetHandleVisibility();
                RefreshPositionAndRotation();

				if (_dragStarted) {
					_dragStarted = false;
					_target.OnGizmoEvent(this, GizmoEvent.DragEnd);
				}
            }
        }

        #region TRACKING AND USAGE OF THINGS UPON WHICH THE GIZMO OBJECT OPERATES

        public IGizmoTarget Target {
            get { return _target; }
            set {
                // The drag ends first, so DragEnd and GizmoRemoved reach the old target before the
                // new one is attached.
                EndDragSession();

                _target?.OnGizmoEvent(this, GizmoEvent.GizmoRemoved);
                _targetTransform = null;

                _target = value;

                if (_target != null) {
                    _targetTransform = _target.GizmoTargetTransform;
                    _target.OnGizmoEvent(this, GizmoEvent.GizmoAttached);
                    RefreshPositionAndRotation();
                }
            }
        }

        /// <summary>
        /// Requires a target, since _targetTransform is null without one.
        /// </summary>
        public void RefreshPositionAndRotation() {
            _transform.Position3D = _targetTransform.position;
            _transform.Rotation3D = _targetTransform.rotation;
        }

        #endregion

        #region HANDLE REGISTRATION AND LIFETIME DELEGATION

        public void RegisterHandle(GizmoHandle handle) {
            _handles.Add(handle);
        }

        /// Collects the hit data of every handle beneath the hover ray.
		/// These are the same coordinates as the ray, so they are in world coordinates.
		public void GetAllHandlesHoverData(Ray hoverRay, List<GizmoHandleHitData> hoverHits) {
			int nHandles = _handles.Count;
			for (int i = 0; i < nHandles; i++) {
				var hoverData = _handles[i].GetHoverData(hoverRay);
				if (hoverData != null) {
					hoverHits.Add(hoverData);
				}
			}
		}

        #endregion
	}
}
