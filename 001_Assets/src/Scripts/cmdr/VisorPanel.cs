/*
 * Implements a pooled UI panel inside a VisorLayer. The panel fades and scales in and out, moves
 * or resizes under left-button drags, and flags layout changes for its layer to re-analyze.
 * Assigning State starts an animation, and TimeStep advances it by a given number of seconds,
 * applying the Dimmer to the CanvasGroup and Reticle alpha. OnPointerDown picks a drag mode from
 * where the press lands, OnDrag recomputes position and size from the press-time values, and
 * OnPointerUp may bring a background panel forward. Z order lives in ZIndex and ZSort, and changes
 * to it go through the parent layer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System;
using System.Collections.Generic;
using DrabeTo;

namespace Plan
{
public class VisorPanel : Poolable, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
  public Cmdr.Reticle Reticle;
  /// <summary>
  /// OnDrag uses these as resize limits: a minimum component applies only when it is above zero,
  /// and a maximum component only when it is at least the minimum.
  /// </summary>
  public Vector2      MinSz;
  public Vector2      MaxSz;
  public Vector2      NaturalSz;

  [NonSerialized] public DrabeTo.SmoothFloat Dimmer; // Current = 1 is opaque.
  [NonSerialized] public Vector3 Velocity;           // 3D velocity of the rect's position as it moves.

  // Overlaps & z-priority are re-analyzed as layout changes.
  [NonSerialized] public bool UpdateOverlaps;
  [NonSerialized] public bool Reanalyze;
  [NonSerialized] public bool TargetReached;  // TargetRect arrived
  [NonSerialized] public Rect TargetRect;

  /// <summary>
  /// Holds the value returned by ParentLayer.Wake() when the panel is made foreground or pressed
  /// while already foreground.
  /// </summary>
  [NonSerialized] public int ZSort;
  [NonSerialized] public int ZIndex;         // During analysis, zero will always be the foreground window.
  [NonSerialized] public bool ZIndexChanged;

  [NonSerialized] public List<VisorPanel> Overlaps;
  [NonSerialized] public TetherMode TetherMode;

  Cmdr.IActor _parentActor;
  VisorLayer _parentLayer;
  bool _needsFullRecalc;

  /// <summary>
  /// The four edge bits combine to give corner resizes, while Translate is used alone and moves the
  /// panel without changing its size.
  /// </summary>
  [Flags]
  enum DragMode {
    Top         = 1 << 0,
    Right       = 1 << 1,
    Bottom      = 1 << 2,
    Left        = 1 << 3,
    Translate   = 1 << 4,
  };
  const float DRAG_MARGIN = 20f;

  ActiveState _state;
  RectTransform _rectTransform;
  CanvasGroup _panelGroup;
  float _animationElapsed;
  float _animationDuration;

  /// <summary>
  /// _dragTime accumulates unscaled seconds only during Translate drags, and OnPointerUp reads it
  /// to tell a click from a drag; _pointerStart and _pointerPrev are in the parent layer's local
  /// space.
  /// </summary>
  float _dragTime = -1f;
  Vector2 _pointerStart, _pointerPrev;
  Vector3 _startPos;
  Vector2 _startSz;
  DragMode _dragMode;
  Visor _dragVisor;

  /// <summary>
  /// Pool hook: ZIndex -1 marks the panel as not yet placed by z analysis, the Dimmer starts at 0,
  /// and the Overlaps list is created once and then reused across acquisitions.
  /// </summary>
  protected override void OnAcquire()
  {
    ZIndex = -1;
    Dimmer.Reset(0f);
    if( Overlaps == null ) Overlaps = new List<VisorPanel>(4);
    _parentLayer = GetComponentInParent<VisorLayer>();
  }

  /// <summary>
  /// Returning to the pool drops the panel to Inactive, which resets the Dimmer, and empties
  /// Overlaps while keeping the list.
  /// </summary>
  protected override void OnReclaim()
  {
    ZIndex = -1;
    State = ActiveState.Inactive;
    Overlaps?.Clear();
    _parentLayer = null;
    base.OnReclaim();
  }

  public Cmdr.IActor ParentActor
  { get => _parentActor;
    set { _parentActor = value; }
  }

  public VisorLayer ParentLayer => _parentLayer;
  public RectTransform RectTransform => _rectTransform;

  /// <summary>
  /// Setting true asks the layer to wake, stores the returned value as ZSort and moves the panel
  /// into z group 0; setting false does nothing.
  /// </summary>
  public bool IsForeground
  {
    get => ZIndex == 0;
    set { if( value ) {
      ZSort = ParentLayer.Wake();
      ParentLayer.MovePanelToZGroup(this, 0);
    }}
  }

  public bool IsActive => (_state == ActiveState.AnimateIn || _state == ActiveState.Active);

  /// <summary>
  /// Each new target clears TargetReached and flags both overlap and z-priority analysis.
  /// </summary>
  public void SetTargeRect(Rect targetRect)
  {
    TargetRect = targetRect;
    TargetReached = false;
    Reanalyze = true;
    UpdateOverlaps = true;
  }

  void Awake()
  {
    _rectTransform = transform as RectTransform; // cache the transform
    _panelGroup = GetComponent<CanvasGroup>();  // cache the canvas group
  }

  void Disabled()
  {
    _parentLayer = null;
  }

  //-- Active/Fading In/Out State
  public ActiveState State
  {
    get => _state;
    // Acts only on a real change and restarts the animation clock. AnimateIn starts transparent,
    // resets the Dimmer to 0 with target 1 and cancels any drag; AnimateOut also cancels a drag
    // and lasts 0.35 s; Active snaps alpha and scale to 1.
    set {
      if( _state != value ) {
        _state = value;
        _animationElapsed = 0f;
        switch( _state ) {
          case ActiveState.Inactive : {
            Dimmer.Reset(0f);
          } break;
          case ActiveState.Active : {
            _panelGroup.alpha = 1f;
            _rectTransform.localScale = Vector3.one;
            _animationDuration = 0f;
          } break;
          case ActiveState.AnimateIn: {
            _panelGroup.alpha = 0f;
            Dimmer.Reset(0f);
            Dimmer.Target = 1f;
            Velocity = Vector3.zero;
            DragInProgress = false;
            _animationDuration = 0.5f;
          } break;
          case ActiveState.AnimateOut: {
            DragInProgress = false;
            _animationDuration = 0.35f;
          } break;
        }
      }
    }
  }

  /// <summary>
  /// Returns the Dimmer step's result, forced to true while an in or out animation runs. Once
  /// elapsed time reaches the duration, the state moves on (AnimateIn to Active, AnimateOut to
  /// Inactive) and that step leaves the scale untouched.
  /// </summary>
  public bool TimeStep(float dSecs)
  {
    bool active = Dimmer.TimeStep(dSecs);
    float alpha = 1f;
    switch( State ) {
      case ActiveState.AnimateIn :
      case ActiveState.AnimateOut : {
        active = true;
        _animationElapsed += dSecs;
        if( _animationElapsed >= _animationDuration ) {
          State = State == ActiveState.AnimateIn ? ActiveState.Active : ActiveState.Inactive;
        }
        else {
          float p = _animationElapsed / _animationDuration;
          float scale;
          if( State == ActiveState.AnimateOut ) {
            // Fade-out runs p from 1 down to 0: at 0.175 of 0.35 s, p = 0.5 gives alpha 0.5 and
            // scale 1.05, and the scale approaches 1.1 as the panel vanishes.
            p = 1f - p;
            alpha = p;
            scale = 1f * p + 1.1f * (1f - p);
          }
          else {
            // Fade-in keeps the scale at 1, so its visibility comes only from the Dimmer rising
            // toward 1.
            scale = 1f;
          }
          _rectTransform.localScale = new Vector3(scale, scale, scale);
        }
      } break;
    }
    if( active ) {
      // The Dimmer multiplies every applied alpha, so after Inactive resets it to 0 both the panel
      // and the reticle end transparent.
      alpha *= Dimmer.Current;
      _panelGroup.alpha = alpha;
      Reticle.Alpha = alpha;
    }
    return active;
  }


  //-- Dragging
  public bool DragInProgress
  {
    // A drag is live while a Visor is held from OnPointerDown; assigning false releases it, and
    // assigning true has no effect.
    get => _dragVisor != null;
    set {
      if( !value && _dragVisor != null ) {
        _dragVisor = null;
      }
    }
  }

  public void OnPointerDown(PointerEventData evt)
  {
    // Non-left buttons cancel any drag.
    if( evt.button != PointerEventData.InputButton.Left ) {
      DragInProgress = false;
      return;
    }

    _dragMode = 0;
    _dragTime = 0f;
    _dragVisor = ParentLayer.Visor;
    if( _dragVisor == null ) return;

    if( IsForeground ) {
      ZSort = ParentLayer.Wake();
    }

    Velocity = Vector2.zero;
    var rtf = RectTransform;

    Vector3 localPt = _dragVisor.ScreenToLocalPoint(evt.pressPosition, rtf);
    var localRect = rtf.rect;

    _pointerStart = _dragVisor.ScreenToLocalPoint(evt.pressPosition, ParentLayer.transform);
    _pointerPrev = _pointerStart;

    _startSz = rtf.sizeDelta;
    _startPos = rtf.anchoredPosition3D;

    // Only the foreground panel tests for resize edges, comparing the press point against its rect
    // with a 20-unit margin; background panels always translate.
    if( IsForeground ) {
      if( localPt.x < DRAG_MARGIN ) {
        _dragMode |= DragMode.Left;
      }
      else if( localPt.x > localRect.width - DRAG_MARGIN ) {
        _dragMode |= DragMode.Right;
      }
      if( localPt.y < DRAG_MARGIN ) {
        _dragMode |= DragMode.Bottom;
      }
      else if( localPt.y > localRect.height - DRAG_MARGIN ) {
        _dragMode |= DragMode.Top;
      }
    }
      
    // Counts the edge bits that are set, and with zero or one the press becomes a move, so only
    // corners resize. In a 300×200 panel a press at (5, 5) sets Left|Bottom and resizes, while a
    // press at (5, 100) sets only Left and translates.
    int ct = 0;
    for( byte i = 0; i < 4; i++ ) {
      if( (1 << i) == (int)(_dragMode & (DragMode)(1 << i)) ) ct++;
    }
    if( ct <= 1 ) _dragMode = DragMode.Translate;

    Debug.LogFormat("localPt: {0}     localRect: {1}      dragMode: {2:X}", localPt, localRect, _dragMode);
  }

  public void OnPointerUp(PointerEventData evt)
  {
    // A background panel comes to the front after a short press (accumulated drag time under 0.1
    // s) or after a move that ends more than 55 units from its start; a foreground panel only ends
    // the drag.
    if( !IsForeground ) {
      bool bringToFront = false;
      if( _dragTime < 0.1f ) {
        bringToFront = true;
      }
      else if( _dragMode == DragMode.Translate ) {
        if( (_pointerStart - _pointerPrev).magnitude > 55f ) {   // in Visor-normalized unit-size space
          bringToFront = true;
        }
      }
      if( bringToFront ) {
        IsForeground = true;
      }
    }
    _dragMode = 0;
    DragInProgress = false;
  }

  public void OnDrag(PointerEventData evt)
  {
    // Also stops the drag if the mode was cleared.
    if( evt.button != PointerEventData.InputButton.Left || _dragMode == 0 ) {
      DragInProgress = false;
    }
    if( !DragInProgress ) return;

    Vector2 newPt = _dragVisor.ScreenToLocalPoint(evt.position, ParentLayer.transform);
    // Offsets are measured from the press point and applied to the press-time size and position,
    // so each event recomputes the layout instead of accumulating small changes.
    var delta = (Vector3)(newPt - _pointerStart);
    var sz = _startSz;
    var pos = _startPos;
    var rtf = RectTransform;

    var minSz = MinSz;
    var maxSz = MaxSz;

    // A left-edge drag shrinks the width by the clamped delta.x and shifts the position by the
    // pivot-weighted share, which keeps the right edge fixed. Example: start width 300, min 100
    // and delta.x 250 give 50 < 100, so delta.x becomes 200, the width becomes 100, and with pivot
    // x 0.5 the position moves by 100.
    if( (_dragMode & DragMode.Left) != 0 ) {
      if( minSz.x > 0f && _startSz.x - delta.x < minSz.x ) {
        delta.x = _startSz.x - minSz.x;
      }
      else if( maxSz.x >= minSz.x && _startSz.x - delta.x > maxSz.x ) {
        delta.x = _startSz.x - maxSz.x;
      }
      pos.x += delta.x * (1f - rtf.pivot.x);
      sz.x  -= delta.x;
    }
    else if( (_dragMode & DragMode.Right) != 0 ) {
      if( minSz.x > 0f && _startSz.x + delta.x < minSz.x ) {
        delta.x = minSz.x - _startSz.x;
      }
      else if( maxSz.x >= minSz.x && _startSz.x + delta.x > maxSz.x ) {
        delta.x = maxSz.x - _startSz.x;
      }
      pos.x += delta.x * rtf.pivot.x;
      sz.x  += delta.x;
    }

    if( (_dragMode & DragMode.Top) != 0 ) {
      if( minSz.y > 0f && _startSz.y + delta.y < minSz.y ) {
        delta.y = minSz.y - _startSz.y;
      }
      else if( maxSz.y >= minSz.y && _startSz.y + delta.y > maxSz.y ) {
        delta.y = maxSz.y - _startSz.y;
      }
      pos.y += delta.y * rtf.pivot.y;
      sz.y  += delta.y;
    }
    else if( (_dragMode & DragMode.Bottom) != 0 ) {
      if( minSz.y > 0f && _startSz.y - delta.y < minSz.y ) {
        delta.y = _startSz.y - minSz.y;
      }
      else if( maxSz.y >= minSz.y && _startSz.y - delta.y > maxSz.y ) {
        delta.y = _startSz.y - maxSz.y;
      }
      pos.y += delta.y * (1f - rtf.pivot.y);
      sz.y  -= delta.y;
    }

    if( (_dragMode & DragMode.Translate) != 0 ) {
      pos = _startPos + delta;

      float dt = Time.unscaledDeltaTime;
      _dragTime += dt;

      // Velocity eases toward the pointer's per-second speed at a rate of ten times the frame
      // time.
      Velocity = Vector2.Lerp(Velocity, (1f/dt) * (newPt - _pointerPrev), dt * 10f );
      _pointerPrev = newPt;
    }

    rtf.anchoredPosition3D = pos;
    rtf.sizeDelta = sz;
    // Publishing the new rect flags overlap and z re-analysis for the layer.
    SetTargeRect(new Rect(pos.x, pos.y, sz.x, sz.y));
  }
}
}
