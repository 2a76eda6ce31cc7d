/*
 * Lets the user move or resize a rectangle by dragging inside its parent. TryBeginDrag maps the
 * press into the parent's local space through ParentVisor and chooses edge flags or translation.
 * OnDrag then rebuilds position and size from the values recorded at the start, so each event
 * applies the whole pointer offset rather than an increment. Resizing is clamped by _minSize and
 * _maxSize.
 */
using UnityEngine;
using DrabeTo;
using UnityEngine.EventSystems;

using Common = Plan.Common;

namespace Plan.Cmdr
{
  public class CmdrRect : ViewportRect,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler,
    IPointerDownHandler,
    IPointerUpHandler
  {
    public CmdrStack CmdrStack;
    public Visor ParentVisor;

    public Vector2 _minSize;
    public Vector2 _maxSize;

    Vector2 _touchStartPos;
    Vector2 _startPos;
    Vector2 _startSz;
    moveMode _moveMode;

    const float DRAG_MARGIN = 25f;
    RectTransform _dragParent;

    #region IDragHandler

    public bool DragInProgress { get { return _moveMode != 0; } }

    public void OnBeginDrag(PointerEventData evt)
    {
      TryBeginDrag(evt, false);
    }

    [System.Flags]
    enum moveMode
    {
      Top = 0x0001,
      Right = 0x0002,
      Bottom = 0x0004,
      Left = 0x0008,
      Translate = 0x0010
    }

    /// <summary>
    /// Returns false and leaves no mode set when there is no ParentVisor, the parent is not a
    /// RectTransform, or the press is in neither edge band. With forceTranslateMode the rect moves
    /// wherever it was pressed.
    /// </summary>
    public bool TryBeginDrag(PointerEventData evt, bool forceTranslateMode)
    {
      _moveMode = 0;

      _dragParent = transform.parent as RectTransform;
      if (ParentVisor == null || _dragParent == null)
        return false;

      _touchStartPos = ParentVisor.ScreenToLocalPoint(evt.pressPosition, _dragParent);

      RectTransform rt = RectTransform;
      Rect rt_r = rt.GetRectInParentSpace();
      Vector2 rt_p = _touchStartPos - rt_r.min;

      _startSz = rt.sizeDelta;
      _startPos = rt.localPosition;

      if (forceTranslateMode) {
        _moveMode = moveMode.Translate;
      }
      else {
        if (rt_p.x < DRAG_MARGIN)
          _moveMode |= moveMode.Left;
        else if (rt_p.x > rt_r.width - DRAG_MARGIN)
          _moveMode |= moveMode.Right;

        if (rt_p.y < DRAG_MARGIN)
          _moveMode |= moveMode.Bottom;
        else if (rt_p.y > rt_r.height - DRAG_MARGIN)
          _moveMode |= moveMode.Top;

        int bitCount = 0;
        for (byte sft = 0; sft < 4; ++sft) {
          if (((1 << sft) & (int)_moveMode) != 0)
            bitCount++;
        }

        // A press near a single edge moves the rect, and only a corner, which sets two bits,
        // resizes it. For a 300 by 200 rect, a press at (10, 100) sets only Left and becomes
        // Translate, while (10, 190) sets Left and Top.
        if (bitCount == 1)
          _moveMode = moveMode.Translate;
      }

      return _moveMode != 0;
    }

    public void OnDrag(PointerEventData evt)
    {
      if (_moveMode == 0)
        return;

      Vector2 touchDiff = (Vector2)ParentVisor.ScreenToLocalPoint(evt.position, _dragParent) - _touchStartPos;
      Vector2 sizeDelta = _startSz;
      Vector2 posDelta = _startPos;

      RectTransform rt = RectTransform;

      if ((_moveMode & moveMode.Left) != 0) {
        // Dragging the left edge right shrinks the width. With a start width of 200, a minimum of
        // 100 and touchDiff.x of 150, the width would be 50, so touchDiff.x is cut to 100.
        if (_minSize.x > 0 && (_startSz.x - touchDiff.x) < _minSize.x) {
          touchDiff.x = _startSz.x - _minSize.x;
        }
        else if (_maxSize.x >= _minSize.x && (_startSz.x - touchDiff.x) > _maxSize.x)
        {
          touchDiff.x = _startSz.x - _maxSize.x;
        }

        // Part of the width change goes into the position so the right edge stays fixed whatever
        // the pivot; with pivot.x 0.5 and touchDiff.x 100 the centre moves 50.
        posDelta.x += touchDiff.x * (1.0f - rt.pivot.x);
        sizeDelta.x -= touchDiff.x;
      }
      else if ((_moveMode & moveMode.Right) != 0) {
        if (_minSize.x > 0 && (_startSz.x + touchDiff.x) < _minSize.x) {
          touchDiff.x = _minSize.x - _startSz.x;
        }
        else if (_maxSize.x >= _minSize.x && (_startSz.x + touchDiff.x) > _maxSize.x)
        {
          touchDiff.x = _maxSize.x - _startSz.x;
        }
        posDelta.x += touchDiff.x * rt.pivot.x;
        sizeDelta.x += touchDiff.x;
      }

      if ((_moveMode & moveMode.Top) != 0) {
        if (_minSize.y > 0 && (_startSz.y + touchDiff.y) < _minSize.y) {
          touchDiff.y = _minSize.y - _startSz.y;
        }
        else if (_maxSize.y >= _minSize.y && (_startSz.y + touchDiff.y) > _maxSize.y)
        {
          touchDiff.y = _maxSize.y - _startSz.y;
        }
        posDelta.y += touchDiff.y * rt.pivot.y;
        sizeDelta.y += touchDiff.y;
      }
      else if ((_moveMode & moveMode.Bottom) != 0) {
        if (_minSize.y > 0 && (_startSz.y - touchDiff.y) < _minSize.y) {
          touchDiff.y = _startSz.y - _minSize.y;
        }
        else if (_maxSize.y >= _minSize.y && (_startSz.y - touchDiff.y) > _maxSize.y)
        {
          touchDiff.y = _startSz.y - _maxSize.y;
        }

        posDelta.y += touchDiff.y * (1.0f - rt.pivot.y);
        sizeDelta.y -= touchDiff.y;
      }

      if ((_moveMode & moveMode.Translate) != 0) {
        posDelta = _startPos + touchDiff;
      }

      rt.localPosition = posDelta;
      rt.sizeDelta = sizeDelta;

      QueueRectUpdate();
    }

    public void OnEndDrag(PointerEventData evt)
    {
      // Applies the final pointer position before the mode is cleared, since OnDrag does nothing
      // once _moveMode is zero.
      OnDrag(evt);

      _moveMode = 0;
      _dragParent = null;
    }

    #endregion

    #region IPointerHandler

    public void OnPointerDown(PointerEventData pointerEvent)
    {
    }
    public void OnPointerUp(PointerEventData pointerEvent)
    {
    }

    #endregion
  }
}
