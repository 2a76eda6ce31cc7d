/*
 * Lays out nested menus as MenuLevel views side by side in one content view and slides that view
 * between them. A push places the new level one viewport width right of the previous one. A pop
 * raises _curStackIdx so the old top stays until EndMenuTransition reclaims it. LateUpdate runs
 * the slide and cross-fade, and otherwise applies vertical momentum from the drag and scroll
 * handlers, springing back past the bounds. OnResized refreshes the LayoutInfoIN the levels are
 * placed with.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

using Common = Plan.Common;

namespace Plan.Cmdr
{
  public class CmdrScroller : MonoBehaviour,
    IInitializePotentialDragHandler,
    IBeginDragHandler,
    IEndDragHandler,
    IDragHandler,
    IScrollHandler
  {
    CellPool _cellPool;
    RectTransform _rectTransform;

    [SerializeField] RectTransform _contentView;

    #region transition animation control
    static readonly float _TransitionAnimationDuration = 0.45f;

    float _animDuration;
    float _animRemain;
    Vector2 _animStartPos;
    Vector2 _animDelta;
    float _animSwitchAxis;

    /// <summary>
    /// Count of levels at the end of _menuLevels that were popped but not yet reclaimed by
    /// EndMenuTransition.
    /// </summary>
    int _curStackIdx;
    #endregion

    #region drag transition control
    Vector2 _dragStartAnchorPos;
    Vector2 _dragStartPointerPos;

    ScrollerState _state;

    // velocity decay coefficient
    static readonly float _kTimeScale = 15f;      // new term magnitude scaling (to seconds)
    static readonly float _kPowExp = 1.1f;        // power exponent
    static readonly float _kTermCoeff = 0.01f;    // term coefficient
    static readonly float _kOffset = 155f;        // straight offset
    static readonly float _kVelDecay = 0.1f;      // decay imparted by each frame

    float _velocity;
    float _dragPrevPointerPos;
    #endregion

    LayoutInfoIN _LI = new LayoutInfoIN();

    static readonly float _epsilonGap = 0.05f;

    List<MenuLevel> _menuLevels = new List<MenuLevel>();
    [SerializeField] float _scrollSensitivity = 5f;

    protected void Awake()
    {
      if (_cellPool == null) {
        _cellPool = GetComponentInParent<CellPool>();
      }

      _rectTransform = GetComponent<RectTransform>();

      _LI.CellPool = _cellPool = CmdrDispatch.Instance.CellPool;
    }

    void OnEnable()
    {
      _state = ScrollerState.Idle;
    }

    public RectTransform RectTransform { get { return _rectTransform; } }
    public LayoutInfoIN LI { get { return _LI; } }

    public void OnMenuPushed(ICmdrCtx ctx, bool animate)
    {
      // A pop still animating is finished first, so its level is reclaimed before the new one goes
      // on top.
      if (_curStackIdx > 0) {
        EndMenuTransition(false);
      }

      MenuLevel lastLevel = MenuLevelPeek();
      MenuLevel newLevel = _cellPool.AcquireMenuLevel(_contentView);
      newLevel.Menu = ctx.GetMenu(0);
      _menuLevels.Add(newLevel);

      Vector2 viewPos = default(Vector2);

      // If the previous level sits at (0, 0) in a viewport 400 wide and the opening item has a
      // laid-out CellYPos of 120, the new level goes to (400, 120).
      if (lastLevel) {
        viewPos.x = lastLevel.ViewPos.x + _LI.ViewportSz.x;
        viewPos.y = lastLevel.ViewPos.y;

        ItemCell iec = newLevel.Menu.ParentItem?.Cell;
        if (iec != null && iec.CellStatus == CellStatus.LayoutComplete) {
          viewPos.y += iec.CellYPos;
        }
      }

      newLevel.ViewPos = viewPos;

      newLevel.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, newLevel.ViewPos.x, _LI.CellWidth);
      newLevel.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, newLevel.ViewPos.y, 0f);

      newLevel.PlaceOnService(_LI);
      newLevel.RegenAsNeeded(animate);

      if (animate && lastLevel != null) {
        teeUpAnimation(newLevel.ViewPos);
      }
      else {
        EndMenuTransition(true);
      }
    }

    public void OnMenuPopped(ICmdrCtx ctx, bool animate)
    {
      // Finishes any earlier pop, so _curStackIdx is 0 here and the increment marks just the
      // current top as popped.
      EndMenuTransition(false);

      MenuLevel focusedLevel = MenuLevelPeek();
      if (focusedLevel == null)
        return;

      _curStackIdx++;

      // With _curStackIdx at 1 this is the level beneath the top; it is placed one viewport width
      // left of the top and shifted back by the opening item's CellYPos, undoing the push offset.
      MenuLevel poppedLevel = MenuLevelPeek(_curStackIdx);
      Vector2 viewPos = default(Vector2);

      viewPos.x = focusedLevel.ViewPos.x - _LI.ViewportSz.x;
      viewPos.y = focusedLevel.ViewPos.y;

      ItemCell iec = focusedLevel.Menu.ParentItem?.Cell;
      if (iec != null && iec.CellStatus == CellStatus.LayoutComplete) {
        viewPos.y -= iec.CellYPos;
      }

      poppedLevel.ViewPos = viewPos;

      poppedLevel.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, poppedLevel.ViewPos.x, _LI.CellWidth);
      poppedLevel.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, poppedLevel.ViewPos.y, 0f);

      poppedLevel.PlaceOnService(_LI);
      poppedLevel.RegenAsNeeded(false);

      if (animate) {
        teeUpAnimation(poppedLevel.ViewPos);
      }
      else {
        EndMenuTransition(true);
      }
    }

    void teeUpAnimation(Vector2 endPos)
    {
      _animDuration = _TransitionAnimationDuration;
      _animRemain = _TransitionAnimationDuration;
      _animStartPos = ContentAnchorPos;

      _animDelta = endPos - _animStartPos;
    }

    void HideLatentMenuLevels()
    {
      MenuLevel mvl;
      // The condition relies on MenuLevel's conversion to bool, so the loop stops at the first
      // null past the bottom; the top level at index 0 stays in service.
      for (int i = 1; (mvl = MenuLevelPeek(i)); ++i) {
        mvl.TakeOffService();
      }
    }

    /// <summary>
    /// Reclaims the popped levels counted by _curStackIdx from the end of the list and restores
    /// full alpha on the new top; with resetViewPosition it also hides lower levels and snaps to
    /// the top.
    /// </summary>
    void EndMenuTransition(bool resetViewPosition=false)
    {
      _animRemain = 0.0f;

      while (_curStackIdx > 0) {
        var removeAt = _menuLevels.Count - 1;
        if (removeAt >= 0) {
          _cellPool.Reclaim(_menuLevels[removeAt]);
          _menuLevels.RemoveAt(removeAt);
        }
        else {
          Debug.LogWarning(string.Format("_curStackIdx ({0}) and _menuLevels mismatch", _curStackIdx));
        }

        _curStackIdx--;
      }

      MenuLevel mvl = MenuLevelPeek();
      if (mvl != null) {
        mvl.Alpha = 1.0f;
      }

      if (resetViewPosition) {
        ResetMenuScrollPosition();
      }
    }

    void ResetMenuScrollPosition()
    {
      if (_menuLevels.Count > 0) {
        HideLatentMenuLevels();

        MenuLevel mvl = MenuLevelPeek();
        ContentAnchorPos = mvl.ViewPos;
      }
    }

    /// <summary>
    /// Content position in menu coordinates, where x grows to the right: a level at ViewPos (400,
    /// 120) is shown by anchoredPosition (-400, 120).
    /// </summary>
    public Vector2 ContentAnchorPos
    {
      get {
        Vector2 a = _contentView.anchoredPosition;
        return new Vector2 {
          x = -a.x,
          y = a.y,
        };
      }
      set {
        Vector2 a = value;
        a.x = -a.x;
        _contentView.anchoredPosition = a;
      }
    }

    void LateUpdate()
    {
      float dt = Time.unscaledDeltaTime;

      if (_animRemain > 0.0f) {
        _animRemain -= dt;
        bool shouldEndTransition = _animRemain <= 0.0f;

        if (shouldEndTransition) {
          _animRemain = 0.0f;
        }

        // t runs from 0 to 1 as the remaining time falls; 0.15 s left of 0.45 gives about 0.67.
        float t = 1.0f - _animRemain / _animDuration;
        float tx, ty;
        float t0 = 0.0f, t1 = 1.0f;

        if (_animDelta.x < 0) {
          t = 1.0f - t;
          t0 = 1.0f;
          t1 = 0.0f;
        }

        tx = ty = Mathf.SmoothStep(t0, t1, t);

        // The 'focused' menu level switches positions halfway through a push/pop animation,
        // so we do a few checks to make sure we're drawing the menu level in focus with full alpha.
        MenuLevel focusedMenuLevel = MenuLevelPeek(_curStackIdx);

        // Determine the other menu level that we are transitioning to/from.
        MenuLevel lastMenuLevel = MenuLevelPeek(_curStackIdx > 0 ? _curStackIdx - 1 : 1);
        
        // Update the transition values.
        focusedMenuLevel.Alpha = tx;
        // At tx 0.5 the focused level has alpha 0.5 and the other 0.75, so the outgoing level
        // fades later than the incoming one appears.
        lastMenuLevel.Alpha = 1.0f - (tx * tx);
        ContentAnchorPos = new Vector2 {
          x = _animStartPos.x + _animDelta.x * tx,
          y = _animStartPos.y + _animDelta.y * ty,
        };
        
        if (shouldEndTransition) {
          EndMenuTransition();
          HideLatentMenuLevels();
        }
      }
      else if(_state == ScrollerState.Decelerating || _state == ScrollerState.OutOfBounds) {
        Vector2 contentOverhang = CalcContentOverhangUsingOffset(Vector2.zero);
        var overhangDistSzq = contentOverhang.sqrMagnitude;

        // Content more than one unit past its bounds is pulled back: velocity is damped, then a
        // pull toward the bound is subtracted, scaled by 15 and the frame time, growing with the
        // squared overhang raised to 1.1 plus 155.
        if (overhangDistSzq > 1f) {
          _state = ScrollerState.OutOfBounds;

          // Decay velocity
          _velocity *= 1f - _kVelDecay * (1f - dt);

          // The distance affects our decay coefficient (pow())
          _velocity -= dt * _kTimeScale *
            Mathf.Sign(contentOverhang.y) *
            (_kTermCoeff * Mathf.Pow(overhangDistSzq, _kPowExp) + _kOffset);
        }
        else if (_state == ScrollerState.OutOfBounds) {
          // Once back within bounds the spring stops dead, without coasting.
          _velocity = 0f;
          _state = ScrollerState.Idle;
        }
        else {
          // Linear decelleration
          float newVelocity = Mathf.Abs(_velocity) - 505f * dt;
          // Speed falls linearly by 505 units per second; 1000 at a 0.02 s frame becomes 989.9,
          // and motion stops below 1.
          if (newVelocity > 1f) {
            _velocity = Mathf.Sign(_velocity) * newVelocity;
          }
          else {
            _velocity = 0f;
            _state = ScrollerState.Idle;
          }
        }

        // Velocity gets applied with 0 distortion
        Vector2 smPos = _contentView.anchoredPosition;
        Vector2 velocity = new Vector2 {
          y = _velocity * dt
        };

        // Clip at bounds
        if (_state == ScrollerState.OutOfBounds) {
          // While out of bounds the step is capped at the overhang, so the pull brings the content
          // at most onto the bound, never past it.
          if (contentOverhang.y > 0) {
            velocity.y = Mathf.Max(velocity.y, -contentOverhang.y);
          }
          else {
            velocity.y = Mathf.Min(velocity.y, -contentOverhang.y);
          }
        }

        _contentView.anchoredPosition = smPos + velocity;
      }
    }

    public MenuLevel MenuLevelPeek(int stackIdx=0)
    {
      // Index 0 is the last level in the list; with three levels, stackIdx 2 gives the first and 3
      // gives null.
      var popIdx = _menuLevels.Count - stackIdx - 1;
      if (stackIdx < 0 || popIdx < 0)
        return null;

      return _menuLevels[popIdx];
    }

    public void ReclaimAll()
    {
      for (int idx = _menuLevels.Count - 1; idx >= 0; --idx) {
        _cellPool.Reclaim(_menuLevels[idx]);
      }

      _menuLevels.Clear();
      _curStackIdx = 0;
      _animRemain = 0.0f;
    }

    public void OnResized(bool forceRegen=false)
    {
      Vector2 viewSz;

      // Have to manually determined sizeDelta since rt.sizeDelta doesn't update immediately.
      Rect rtRt = _rectTransform.rect;
      viewSz = rtRt.size;

      // A width change or forceRegen rebuilds layout, with cell width kept 0.05 below the
      // viewport; a height-only change just updates the viewport height.
      if (forceRegen || MenuLevel.MetricCompare(_LI.ViewportSz.x, viewSz.x) != 0) {
        forceRegen = true;
        _LI.CellWidth = viewSz.x - _epsilonGap;
        _LI.ViewportSz = viewSz;
      }
      else {
        _LI.ViewportSz.y = viewSz.y;
      }

      if (!forceRegen)
        return;

      // This should ensure we eventually end up with per-window sizes that change the cell style
      ++_LI.LayoutRev;
      Common.UITheme ct = Common.UITheme.Instance;
      // Theme sizes are recomputed only when the theme's Rev changes; ItemTitleSz 20 gives
      // thumbnail 44, accessory 28, spacer 10 and insets 15 left, 6 right, 10 top and bottom.
      if (_LI.ThemeRev != ct.Rev) {
        float thSz = ct.ItemTitleSz;

        _LI.Theme = ct;
        _LI.ThemeRev = ct.Rev;

        _LI.ThumbnailSz = thSz * 2.2f;
        _LI.AccessorySz = thSz * 1.4f;
        _LI.Spacer = thSz * 0.5f;

        float pad = 0.5f * thSz;
        _LI.Inset = new RectInset {
          L = pad * 1.5f,
          R = pad * 0.6f,
          Top = pad,
          Bot = pad,
         };
      }

      EndMenuTransition(false);

      {
        // The top level goes to x 0 and each lower level one viewport width further left; only the
        // top is regenerated, and the final EndMenuTransition hides the rest and snaps to the top.
        float xPos = 0;
        MenuLevel mvl;
        for (int i = 0; (mvl = MenuLevelPeek(i)); ++i) {
          mvl.ViewPos.x = xPos;

          RectTransform mvlRt = mvl.RectTransform;
          mvlRt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, xPos, _LI.CellWidth);
          if (i == 0) {
            mvl.RegenAsNeeded(false);
          }

          xPos -= _LI.ViewportSz.x;
        }

        EndMenuTransition(true);
      }
    }

    public void RegenCurrent(bool animate = true)
    {
      MenuLevel focusedLevel = MenuLevelPeek();
      if (focusedLevel != null) {
        focusedLevel.Menu.Regen();
        focusedLevel.RegenAsNeeded(animate);
      }
    }

    #region Helper

    private static int WidthCompare(RectTransform rt, float width)
    {
      float dist = rt.sizeDelta.x - width;
      if (dist > 0.05f) return 1;
      if (dist < -0.05f) return -1;
      return 0;
    }
    #endregion

    #region Pointer Event Handlers

    enum ScrollerState
    {
      Idle,
      DragInProgress,
      Decelerating,
      OutOfBounds
    }

    /// <summary>
    /// Wheel input scrolls vertically only, y inverted, with a larger horizontal delta used in its
    /// place; with sensitivity 5, a scrollDelta of (0, 1) lowers y by 5. IsScrolling lets
    /// LateUpdate pull back past bounds.
    /// </summary>
    public virtual void OnScroll(PointerEventData evt)
    {
      if (evt.IsScrolling()) {
        _state = ScrollerState.Decelerating;
      }

      Vector2 delta = evt.scrollDelta;
      delta.y *= -1f;
      if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
        delta.y = delta.x;
      }
      delta.x = 0f;

      Vector2 anchor = _contentView.anchoredPosition + delta * _scrollSensitivity;
      _contentView.anchoredPosition = anchor;
    }

    private static readonly float kRubberFactor = 25f;
    private static readonly float kRubberFactorInv = 1f / kRubberFactor;

    /// <summary>
    /// A left-button press stops any momentum or spring-back before a drag begins.
    /// </summary>
    public void OnInitializePotentialDrag(PointerEventData evt)
    {
      if (evt.button != PointerEventData.InputButton.Left)
        return;

      _state = ScrollerState.Idle;
      _velocity = 0;
    }

    public void OnBeginDrag(PointerEventData evt)
    {
      if (evt.button != PointerEventData.InputButton.Left)
        return;

      _dragStartPointerPos = Vector2.zero;
      UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(
        _rectTransform,
        evt.position,
        evt.pressEventCamera,
        out _dragStartPointerPos);

      _dragStartAnchorPos = _contentView.anchoredPosition;

      _state = ScrollerState.DragInProgress;
      _velocity = 0f;
      _dragPrevPointerPos = _dragStartPointerPos.y;
    }

    public void OnDrag(PointerEventData evt)
    {
      if (_state != ScrollerState.DragInProgress ||
          evt.button != PointerEventData.InputButton.Left) {
        return;
      }

      float dt = Time.unscaledDeltaTime;

      Vector2 currentPointerPos;
      if (!UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _rectTransform,
            evt.position,
            evt.pressEventCamera,
            out currentPointerPos)) {
        return;
      }

      // Velocity is smoothed toward this frame's pointer speed by dt*10; at dt 0.016 it moves 16%
      // of the way.
      float currentPointerVel = currentPointerPos.y - _dragPrevPointerPos;
      _dragPrevPointerPos = currentPointerPos.y;

      // Smooths out velocity
      _velocity = Mathf.Lerp(_velocity, currentPointerVel / dt, dt * 10);

      // Evaluate rubber band effect
      var delt = currentPointerPos - _dragStartPointerPos;
      Vector2 desap = _dragStartAnchorPos + new Vector2(0, delt.y);

      MenuLevel mvl = MenuLevelPeek();
      // allow room to slide to new title position
      Vector2 currap = _contentView.anchoredPosition;
      // Passing desap minus the current position measures the overhang at the target, not where
      // the content is now.
      Vector2 overhang = CalcContentOverhangUsingOffset(desap - currap);

      if (overhang.x != 0) {
        desap.x += rubberDelta(overhang.x, _LI.ViewportSz.x) - overhang.x;
      }

      // Past the top or bottom, the part beyond the bound is replaced by its rubber-banded length,
      // and velocity is zeroed so release does not fling the content.
      if (overhang.y != 0) {
        desap.y += (rubberDelta(overhang.y, _LI.ViewportSz.y) - overhang.y);
        _velocity = 0;
      }

      if ((currap - desap).sqrMagnitude > 0.001f) {
        _contentView.anchoredPosition = desap;
      }
    }

    public void OnEndDrag(PointerEventData evt)
    {
      if (_state != ScrollerState.DragInProgress ||
          evt.button != PointerEventData.InputButton.Left) {
        return;
      }

      // Hands over to LateUpdate, which coasts with the velocity measured during the drag.
      _state = ScrollerState.Decelerating;
    }

    /// <summary>
    /// Returns how far the content would be past its scroll range after adding anchorOffset,
    /// relative to the top level's ViewPos, and zero within range or with no levels. A level 1000
    /// tall in a 600 viewport can scroll 400, so contentAnchor.y 450 gives 50.
    /// </summary>
    private Vector2 CalcContentOverhangUsingOffset(Vector2 anchorOffset)
    {
      Vector2 result = Vector2.zero;
      MenuLevel curMv = MenuLevelPeek();
      if (curMv != null) {
        Vector2 contentAnchor = _contentView.anchoredPosition + anchorOffset + new Vector2(curMv.ViewPos.x, -curMv.ViewPos.y);

        // Compute content overhang
        //   view doesn't slide all the way to the right/left
        //   view doesn't slide all the way to the bottom/top
        Vector2 offsetRange = curMv.ViewSz - _LI.ViewportSz;
        if (offsetRange.x < 0) offsetRange.x = 0;
        if (offsetRange.y < 0) offsetRange.y = 0;

        if (contentAnchor.x < -0.001f) {
          result.x = contentAnchor.x;
        }
        else if (contentAnchor.x - offsetRange.x > 0.001f) {
          result.x = contentAnchor.x - offsetRange.x;
        }

        if (contentAnchor.y - offsetRange.y > 0.001f) {
          result.y = contentAnchor.y - offsetRange.y;
        }
        else if (contentAnchor.y < -0.001f) {
          result.y = contentAnchor.y;
        }
      }

      return result;
    }

    /// <summary>
    /// Shrinks an overstretch o to (sqrt(25·|o|/v + 0.25) − 0.5) / 25 · v, keeping its sign: small
    /// values pass nearly unchanged, large ones grow like a square root; with v 600, 60 becomes
    /// about 27.8. Returns 0 when viewSize is 1 or less.
    /// </summary>
    private static float rubberDelta(float overStretching, float viewSize)
    {
      float result = 0;
      if (viewSize > 1f) {
        float normOverStretch = kRubberFactor * Mathf.Abs(overStretching) / viewSize;
        normOverStretch = kRubberFactorInv * (Mathf.Sqrt(normOverStretch + 0.25f) - 0.5f);
        result = normOverStretch * viewSize * Mathf.Sign(overStretching);
      }
      return result;
    }

    #endregion
  }
}
