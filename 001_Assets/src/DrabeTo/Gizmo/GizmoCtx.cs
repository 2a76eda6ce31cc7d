/*
 * Owns the gizmos drawn over one render camera and turns pointer input into a single hovered
 * handle. ResetSizeScale must run before the size properties are read, since each multiplies a
 * theme value by a scale derived from millimetres per pixel. Each pointer update stores the
 * viewport point in Pointer. It then picks the best hit for each enabled gizmo and the nearest of
 * those across gizmos, and moves the hover flag to that handle. After that, every gizmo in the
 * list, enabled or not, runs OnUpdate. Removing a gizmo reports a GizmoRemoved event to its
 * target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DrabeTo.Gizmo
{
    public class GizmoCtx : MonoBehaviour
    {
        private List<Gizmo> _gizmos = new List<Gizmo>();
        /// <summary>
        /// Scratch lists reused on every update to avoid allocating; _hoverHits holds one gizmo's
        /// hits, _bestHoverHits the best hit of each gizmo.
        /// </summary>
        List<GizmoHandleHitData> _hoverHits = new List<GizmoHandleHitData>(16);
        List<GizmoHandleHitData> _bestHoverHits = new List<GizmoHandleHitData>(16);
        GizmoHandle _hoveredHandle = null;

        public GizmoTheme Theme;
        public Camera RenderCamera;

        [System.NonSerialized]
        public PointerRay Pointer;
        /// <summary>
        /// Set only by ResetSizeScale and zero until then, so every size property below reads zero
        /// before that call.
        /// </summary>
        float _szScale;
        float _mmPerPixel;

        /// <summary>
        /// Example: PrimaryScale 2 and mmPerPixel 0.5 give _szScale 4, so MvAxisLength is 4 * 1.3 =
        /// 5.2 and AxisLineRadius is 0.5 * (4 * 0.17) * 0.3 = 0.102.
        /// </summary>
        public float RtAxisRadius => _szScale * Theme.RtAxisRadius;
        public float MvAxisStart => _szScale * Theme.MvAxisStart;
        public float MvAxisLength => _szScale * Theme.MvAxisLength;
        public float ScAxisStart => _szScale * Theme.ScAxisStart;
        public float ScAxisLength => _szScale * Theme.ScAxisLength;
        public float AxisCapSize => _szScale * Theme.AxisCapSize;
        public float AxisLineRadius => 0.5f * AxisCapSize * Theme.AxisThicknessRatio;
        public float UniformScCapSize => AxisCapSize * Theme.UniformScCapScale;
        /// <summary>
        /// Follows the pixel size rather than _szScale: 0.5 mm per pixel with theme sensitivity 2.5
        /// gives 1.25, and the rotate sensitivity ten times that, 12.5.
        /// </summary>
        public float DragSensitivity => _mmPerPixel * Theme.DragSensitivity;
        public float RotateDragSensitivity => DragSensitivity * 10f;

        public Gizmo HoveredGizmo => _hoveredHandle?.Gizmo;

        public void ResetSizeScale(float mmPerPixel)
        {
            _mmPerPixel = mmPerPixel;
            _szScale = Theme.PrimaryScale / mmPerPixel;   
        }

        void OnEnable()
        {
            // Hooked to the scriptable render pipeline's end-of-camera event; OnDisable removes
            // the same delegate, so a disabled context stops drawing.
            RenderPipelineManager.endCameraRendering += onPostRender;
        }

        void OnDisable()
        {
            RenderPipelineManager.endCameraRendering -= onPostRender;
        }

        void onPostRender(ScriptableRenderContext context, Camera camera)
        {
            // The event fires for every camera, so gizmos are drawn only over RenderCamera.
            if (camera != RenderCamera)
                return;
            
            for (int i = _gizmos.Count, j = 0; j < i; j++)
            {
                Gizmo gizmo = _gizmos[j];
                if (gizmo.IsEnabled)
                    gizmo.RenderGizmo();
            }
        }

        public TRSGizmo CreateTRSGizmo(IGizmoTarget target)
        {
            // The gizmo is in the list before its target is assigned.
            TRSGizmo gizmo = new TRSGizmo(this);
            
            addGizmo(gizmo);
            
            gizmo.Target = target;
            return gizmo;
        }

        public bool HasActiveGizmo
        {
            get
            {
                for (int i = _gizmos.Count, j = 0; j < i; j++)
                {
                    if (_gizmos[j].IsEnabled)
                        return true;
                }
                return false;
            }
        }

        public void OnCameraUpdated()
        {
            for (int i = _gizmos.Count, j = 0; j < i; j++)
            {
                if (_gizmos[j].IsEnabled)
                    _gizmos[j].MarkForRegen();
            }
        }
            
        /// <summary>
        /// Returns whether a gizmo is hovered after the update; with no enabled gizmo it returns
        /// false without touching Pointer.
        /// </summary>
        public bool OnPointerUpdate(Vector2 vpPt, TouchStatus status)
        {
            if (!HasActiveGizmo)
                return false;
            
            Pointer.UpdatePosition(vpPt, RenderCamera);
            Pointer.Status = status;

            onPointerUpdate();
            return HoveredGizmo != null;
        }

        public void onPointerUpdate()
        {
            if (!HasActiveGizmo)
                return;
            
            // While the status lies in the press range, no hits are gathered and the hovered
            // handle is left as it was, so a handle stays hovered for the whole press.
            bool shouldExit = Pointer.Status >= TouchStatus.FirstPress && Pointer.Status <= TouchStatus.LastPress;
            for (int i = 0; i < _gizmos.Count; i++)
            {
                Gizmo gizmo = _gizmos[i];
                if (!gizmo.IsEnabled) 
                    continue;

                // A pointer outside the viewport gathers no hits, so the hover below is cleared to
                // null.
                if (!Pointer.InsideViewport || shouldExit)
                    continue;
                
                GizmoHandleHitData hoverData = GetGizmoHandleHitData(gizmo);
                
                if (hoverData != null)
                    _bestHoverHits.Add(hoverData);
            }

            if (!shouldExit)
            {
                GizmoHandle bestHandle = null;
                if (_bestHoverHits.Count > 0)
                {
                    // Across gizmos only distance counts, because each gizmo has already picked
                    // its own winner by priority.
                    _bestHoverHits.Sort((h0, h1) => h0.HitDist.CompareTo(h1.HitDist));
                    bestHandle = _bestHoverHits[0].Handle;
                    _bestHoverHits.Clear();
                }

                // The old handle is unflagged before the new one is flagged, since handle setters
                // forward the flag to a parent handle or to the gizmo.
                if (_hoveredHandle != bestHandle)
                {
                    if (_hoveredHandle != null)
                        _hoveredHandle.IsHovered = false;
                    
                    _hoveredHandle = bestHandle;

                    if (_hoveredHandle != null)
                        _hoveredHandle.IsHovered = true;
                }
            }
            
            //run gizmo update simulation
            for (int i = 0; i < _gizmos.Count; i++)
                _gizmos[i].OnUpdate();
        }

        public GizmoHandleHitData GetGizmoHandleHitData(Gizmo gizmo)
        {
            // Cleared first so that hits from an earlier gizmo never mix in.
            _hoverHits.Clear();
            gizmo.GetAllHandlesHoverData(Pointer.Ray, _hoverHits);

            if (_hoverHits.Count == 0)
                return null;
                
            //sort by hoverpriority first, and distance in case of same priority
            _hoverHits.Sort((h0, h1) =>
            {
                // Example: priority 5 at distance 10 beats priority 0 at distance 2.
                int compare = h1.Handle.HoverPriority.CompareTo(h0.Handle.HoverPriority);
                return compare == 0? h0.HitDist.CompareTo(h1.HitDist) : compare;
            });

            // The winning hit object is kept by reference after the list is cleared.
            GizmoHandleHitData hoverHit = _hoverHits[0];
            _hoverHits.Clear();

            return hoverHit;
        }

        void addGizmo(Gizmo gizmo)
        {
            _gizmos.Add(gizmo);
        }

        /// <summary>
        /// Linear search in which the first match wins; null means no gizmo has that ID.
        /// </summary>
        public Gizmo GetGizmoByID(int gizmoInstID)
        {
            for (int i = 0; i < _gizmos.Count; i++)
            {
                if (_gizmos[i].InstanceID == gizmoInstID)
                    return _gizmos[i];
            }

            return null;
        }
        
        public void RemoveGizmo(Gizmo gizmo)
        {
            // The event fires only when the gizmo was actually in the list, so removing it twice
            // reports once.
            if (_gizmos.Remove(gizmo))
            {
                gizmo.Target.OnGizmoEvent(gizmo, GizmoEvent.GizmoRemoved);
            }
        }

        public void RemoveAllGizmos()
        {
            // Walking from the end keeps the lower indices valid as each gizmo leaves the list.
            for (int i = _gizmos.Count - 1; i >= 0; i--) //remove in reverse order
            {
                Gizmo gizmo = _gizmos[i];
                RemoveGizmo(gizmo);
            }
        }
    }

}
