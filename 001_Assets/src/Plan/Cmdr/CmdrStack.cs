/*
 * Manages a pile of menu contexts inside a resizable rect. It keeps two lists: a front-to-back
 * stack of the open contexts, and a wider list that also holds contexts still animating out. While
 * awake, each frame steps every context, dims each stacked one by its depth, and springs it toward
 * a point hit by a ray cast onto a plane that is pushed further back for each depth. When nothing
 * moves and no spawn is pending it goes to sleep, and any insert, close or resize wakes it. With
 * no contexts left it hides the enclosing rect, and a spawn while that rect is hidden shows it
 * again and defers the insert.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Plan.Cmdr
{
    public class CmdrStack : MonoBehaviour
    {
        /// <summary>
        /// _ctxAll holds every live context, including those animating out, and _ctxStack holds
        /// only the open ones; in both lists, index 0 is the most recently brought forward.
        /// </summary>
        private readonly List<CmdrCtx> _ctxAll = new List<CmdrCtx>();
        private readonly List<CmdrCtx> _ctxStack = new List<CmdrCtx>();
        /// <summary>
        /// Scratch list so RemoveExpired can close contexts after scanning _ctxAll, because closing
        /// removes them from that list.
        /// </summary>
        private readonly List<CmdrCtx> _tmpList = new List<CmdrCtx>(4);


        /// <summary>
        /// The dim target approaches this floor as depth grows.
        /// </summary>
        private static readonly float kDimHorizon = 0.55f;
        public static readonly float kAnimationTime = 0.35f;

        private Visor _parentVisor;
        private RectTransform _rectTransform;
        private bool _stackOrderChanged;
        private Camera _canvasCamera;
        /// <summary>
        /// Offset between the planes of consecutive stack depths.
        /// </summary>
        private float _ctxZSeparation = 1.4f;
        private Vector2 _ctxMaxSz;
        /// <summary>
        /// While set, Update skips the time step until Wakeup clears it.
        /// </summary>
        private bool _asleep;
        /// <summary>
        /// Set while a spawn is deferred, so timeStep cannot let the stack fall asleep before the
        /// new context arrives.
        /// </summary>
        private bool _aboutToAddCtx;
        private float _wakeTime;

        public Visor ParentVisor { get => _parentVisor; set => _parentVisor = value; }
        public RectTransform RectTransform => _rectTransform;

        public CmdrRect CmdrRect;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            CmdrRect = GetComponentInParent<CmdrRect>();
            // Assumes a CmdrRect above this object; each resize then resizes and lays out every
            // context.
            CmdrRect.OnRectResized += onRectResized;
        }

        private void OnEnable()
        {
            Wakeup();
        }



        // -------------------------------------------------------------------------------
        // Stack
        // -------------------------------------------------------------------------------

        public CmdrCtx PeekCtx(int stackIdx = 0)
        {
            // An index outside the stack gives null; for example, PeekCtx() on an empty stack
            // returns null.
            CmdrCtx ctx = (stackIdx >= 0 && stackIdx < _ctxStack.Count) ? _ctxStack[stackIdx] : null;

            return ctx;
        }

        public int IndexOfCtx(CmdrCtx ctx)
        {
            return _ctxStack.IndexOf(ctx);
        }

        public int BringToFront(CmdrCtx ctx, bool animate)
        {
            // An index of 0 (already in front) or -1 (not stacked) leaves the order as it is; the
            // caller gets the prior index either way.
            int idx = IndexOfCtx(ctx);
            if (idx > 0)
            {
                // A nearly still context gets an upward velocity kick so the reorder shows as
                // motion.
                if (animate && ctx.Velocity.sqrMagnitude < 1)
                {
                    ctx.Velocity.y = 25;
                }
                _ctxStack.RemoveAt(idx);
                // Assumes a stacked context is also in _ctxAll; finishInsert puts it back at the
                // front of both lists.
                int jdx = _ctxAll.IndexOf(ctx);
                _ctxAll.RemoveAt(jdx);
                finishInsert(ctx);
            }
            return idx;
        }

        private void finishInsert(CmdrCtx ctx)
        {
            _ctxStack.Insert(0, ctx);
            _ctxAll.Insert(0, ctx);

            // As last sibling it draws over the other contexts under this transform.
            ctx.transform.SetAsLastSibling();
            ctx.gameObject.SetActive(true);
            ctx.UpdateReticle();

            // Dim levels and foreground status are refreshed on the next step.
            _stackOrderChanged = true;
            Wakeup();
        }

        /// <summary>
        /// Closes without animation every context that is Inactive, plus those animating out when
        /// asked, so they leave both lists and are reclaimed.
        /// </summary>
        public void RemoveExpired(bool includeAnimatingOut = false)
        {
            for (int i = 0; i < _ctxAll.Count; i++)
            {
                CmdrCtx ctx = _ctxAll[i];
                ActiveState state = ctx.State;
                bool remove = (state == ActiveState.Inactive);
                if (includeAnimatingOut && state == ActiveState.AnimateOut)
                {
                    remove = true;
                }

                if (remove)
                {
                    _tmpList.Add(ctx);
                }
            }

            if (_tmpList.Count > 0)
            {
                for (int i = 0; i < _tmpList.Count; i++)
                {
                    CloseCtx(_tmpList[i], false);
                }
                _tmpList.Clear();
            }
        }


        // -------------------------------------------------------------------------------
        // Time step
        // -------------------------------------------------------------------------------

        public void onRectResized(DrabeTo.ViewportRect rect)
        {
            // called when the rect enabled/resized events: we must
            // update ctx sizes and do a hard layout of menu levels
            RemoveExpired(true);

            // Max context size keeps a 5-unit margin, so a 400x300 rect gives 395x295.
            _ctxMaxSz = _rectTransform.rect.size - new Vector2(5, 5);

            int n = _ctxAll.Count;
            for (int i = 0; i < n; i++)
            {
                CmdrCtx ctx = _ctxAll[i];
                ctx.OnCtxResized(_ctxMaxSz);
                ctx.DoLayout();
            }

            Wakeup();
        }

        public void Wakeup()
        {
            if (_asleep)
            {
                _asleep = false;
                _wakeTime = 0;
            }
        }

        private void Update()
        {
            if (!_asleep)
            {
                timeStep();
            }
        }

        private void timeStep()
        {
            float dt = Time.deltaTime;

            _wakeTime += dt;
            if (_wakeTime > 5000)
            {
                _wakeTime = 0;
            }

            // Starts false while a deferred spawn is pending, which keeps the stack awake through
            // that frame.
            bool allCloseEnough = !_aboutToAddCtx;

            if (_stackOrderChanged)
            {
                for (int i = 0; i < _ctxStack.Count; i++)
                {
                    CmdrCtx ctx = _ctxStack[i];
                    // The front context gets 1; depth 1 gets 0.55 + 0.45 / 1.5 = 0.85, depth 2
                    // gets 0.775, and deeper ones approach 0.55.
                    ctx.Dimmer.Target = kDimHorizon + (1 - kDimHorizon) / (0.5f * i + 1);
                    ctx.Dimmer.TimeSmooth = kAnimationTime;
                    ctx.Status = (i == 0) ? CmdrCtxStatus.ActiveForeground : CmdrCtxStatus.ActiveBackground;
                }
                _stackOrderChanged = false;
            }

            for (int i = 0; i < _ctxAll.Count; i++)
            {
                // A true result means the context is still changing, so the stack stays awake.
                if (_ctxAll[i].TimeStep(dt))
                {
                    allCloseEnough = false;
                }
            }

            // Drops contexts that reached Inactive during this step.
            RemoveExpired();

            // With no camera, positioning and the sleep check are both skipped, so the stack never
            // sleeps.
            Camera camera = this?.ParentVisor?.Camera;
            if (camera != null)
            {
                // The plane faces back through the rect, and z0 is its distance term; each depth
                // later shifts it by _ctxZSeparation times the depth.
                Plane testPlane = new Plane(_rectTransform.rotation * Vector3.back, _rectTransform.position);
                float z0 = testPlane.distance;

                Rect vRect = DrabeTo.RectTransformEx.LocalToViewportRect(_rectTransform, camera);
                // Start point is the top center of the rect as given by LocalToViewportRect; it
                // moves down as contexts are visited.
                Vector3 topDown = new Vector3(vRect.x + 0.5f * vRect.width, vRect.yMax, 0);

                // Visits the deepest context first, and each context lowers the point by its own
                // tab height. For example, with three tabs 20 high, the targets are top minus 20,
                // 40 and 60, and the front context lands lowest.
                for (int i = _ctxStack.Count - 1; i >= 0; i--)
                {
                    CmdrCtx ctx = _ctxStack[i];

                    Rect tabRect = DrabeTo.RectTransformEx.LocalToViewportRect(ctx.CtxTab.RectTransform, camera);
                    topDown.y -= tabRect.height; // bump down
                    topDown.z = 0;

                    // cast a test ray to find local XY
                    Ray testRay = camera.ScreenPointToRay(topDown);

                    testPlane.distance = z0 + _ctxZSeparation * i;
                    bool visible = false;

                    // does it intersect the ctx plane?
                    if (testPlane.Raycast(testRay, out float dist))
                    {
                        Vector3 pt = testRay.GetPoint(dist);

                        // A dragged context is left where the drag puts it, but it still counts as
                        // moving.
                        if (ctx.DragInProgress)
                        {
                            visible = true;
                        }
                        else
                        {
                            // A true result from UpdatePosition keeps the stack awake for another
                            // step.
                            visible = ctx.UpdatePosition(pt, dt); // apply spring force to get to that point
                        }
                    }

                    if (visible)
                    {
                        allCloseEnough = false;
                        ctx.UpdateReticle();
                    }
                }

                // if anychange was still going, then stay awake to keep optimizing
                if (allCloseEnough && !_asleep)
                {
                    // Sleeps only when no context stepped, moved or was dragged and no spawn is
                    // pending.
                    _asleep = true;

                    // if closed all
                    if (_ctxAll.Count == 0)
                    {
                        // Hides the whole rect once everything is closed; SpawnNewCtx shows it
                        // again.
                        CmdrRect.gameObject.SetActive(false);
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------
        // CmdrCtx management
        // -------------------------------------------------------------------------------

        public void CloseAll(bool animate)
        {
            // The animated path closes only stacked contexts; those already animating out stay in
            // _ctxAll until RemoveExpired takes them. Each CloseCtx removes index 0 from
            // _ctxStack, so the loop ends.
            if (animate)
            {
                while (_ctxStack.Count > 0) // close everything on the stack
                {
                    CloseCtx(_ctxStack[0], true);
                }
                return;
            }

            // Each non-animated close removes the context from _ctxAll, so this loop empties it.
            while (_ctxAll.Count > 0) // close everything without animating
            {
                CloseCtx(_ctxAll[0], false);
            }
        }

        /// <summary>
        /// Closes a CmdrCtx and optionally animates it out. CmdrCtx instances in the stack
        /// will be removed.
        /// </summary>
        public void CloseCtx(CmdrCtx ctx, bool animate = true)
        {
            ActiveState state = ctx.State;
            if (animate && state == ActiveState.AnimateOut)
                return; // killed

            ctx.DragInProgress = false;

            // not awake?
            if (state == ActiveState.Inactive)
            {
                // An inactive context has nothing to animate, so it is removed at once.
                animate = false;
            }

            // remove from stack - if not in stack, can still animate out
            if (_ctxStack.Remove(ctx))
            {
                // Only a context leaving the stack marks the order dirty and notifies its actor;
                // one already off the stack is removed without animation.
                _stackOrderChanged = true;
                ctx.ParentActor?.OnCtxClosing(ctx);
            }
            else
            {
                animate = false;
            }
            Wakeup();

            if (animate)
            {
                // The context stays in _ctxAll and keeps being stepped until it turns Inactive,
                // when RemoveExpired reclaims it.
                ctx.State = ActiveState.AnimateOut;
            }
            else
            {
                _ctxAll.Remove(ctx);
                ctx.Reclaim();
            }
        }

        public void SpawnNewCtx(CmdrCtx ctxPrefab, IActor actor)
        {
            // wakeup may not be synchronous!
            if (!CmdrRect.gameObject.activeInHierarchy)
            {
                // Shows the rect, then runs the insert later through EnqueueAction with 0.02; the
                // flag holds the stack awake in between.
                _aboutToAddCtx = true;
                CmdrRect.gameObject.SetActive(true);
                DrabeTo.Runtime.EnqueueAction(() =>
                {
                    spawnNewCtx(ctxPrefab, actor);
                    _aboutToAddCtx = false;
                }, 0.02f);

            }
            else
            {
                spawnNewCtx(ctxPrefab, actor);
            }

        }
        private CmdrCtx spawnNewCtx(CmdrCtx ctxPrefab, IActor actor)
        {
            // The order matters: the context is acquired under this transform, inserted in front,
            // sized to _ctxMaxSz, and only then does the actor push its menu onto it.
            CmdrCtx ctx = ctxPrefab.Acquire<CmdrCtx>(transform);
            ctx.ParentStack = this;
            finishInsert(ctx);
            ctx.OnCtxResized(_ctxMaxSz);
            actor.PushMenuOnCtx(ctx);
            return ctx;
        }

        /// <summary>
        /// Used during event propagation to find menu with the highest affinity i.e. the first most 
        /// likely menu that should respond?
        /// </summary>
        public void CheckAffinityForNewCtx(IActor invokingActor, out float affinity)
        {
            // Starts from the yield recommendation and loses one per stacked context, so three
            // stacked contexts give kRecommendYield minus 3.
            affinity = CmdrDispatch.kRecommendYield;
            AdjustAffinityForStackSize(ref affinity);
        }

        // amount needed for this stack to win delegation
        protected virtual void AdjustAffinityForStackSize(ref float affinity)
        {
            // slightly favours a stack with fewer items since we'd prefer to not push yet
            // another context onto it... this can be subclassed for further specialization
            affinity = affinity - _ctxStack.Count;
        }
    }

}
