/*
 * A UI rectangle that passes EventSystem pointer-down and scroll events on to an assigned
 * IInputTarget and scroll callback. It also reports its own bounds in world space and, through the
 * nearest ancestor ViewportRect's camera, in viewport space. The link to that viewport is made on
 * enable and dropped on disable, so resize notifications and a non-zero ScreenRect exist only
 * while the component is enabled.
 */
using System;
using System.Runtime.CompilerServices;
using DrabeTo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DrabeTo {
[RequireComponent(typeof(RectTransform))]
public class InputRect : MonoBehaviour,
    IPointerDownHandler, IScrollHandler
{
    private 
    ViewportRect        _parentViewport;

    public IInputTarget InputTarget;

    public Action<PointerEventData> OnScrollTarget;

    protected virtual void OnEnable()
    {
        // Looked up once per enable; OnDisable clears it, so enabling again after a reparent finds
        // the new ancestor.
        if(_parentViewport == null) {
            _parentViewport = GetComponentInParent<ViewportRect>();
            _parentViewport.OnRectResized += onRectResized;
        }
    }

    protected virtual void OnDisable()
    {
        if(_parentViewport != null) {
            _parentViewport.OnRectResized -= onRectResized;
            _parentViewport = null;
        }
    }

    /// <summary>
    /// Hook for subclasses, reached through the parent viewport's OnRectResized while this
    /// component is enabled.
    /// </summary>
    protected virtual void onRectResized(ViewportRect viewport) {}

    // We don't have access to GetWorldCorners on our self unless inheriting from graphic or selectable. So... just do it manually.
    public Rect     WorldRect  
    { get { return (transform as RectTransform).LocalToWorldRect(); } }
    
    // Zero rect if there is no parent viewport.
    public Rect     ScreenRect { [MethodImpl(MethodImplOptions.AggressiveInlining)]
                                 get  { return _parentViewport != null ?
                                             (transform as RectTransform).LocalToViewportRect(_parentViewport.CanvasCamera) :
                                             Rect.zero;
                                      }
                               }

    #region -------------------------- pointer messages  -----------------------------

    public void         OnScroll(PointerEventData eventData) 
                        { 
                            OnScrollTarget?.Invoke(eventData);
                        }

    public void         OnPointerDown(PointerEventData eventData) 
                        {
                            if(InputTarget != null) {
                                // Presses are ignored while the target already holds a capture, so
                                // a gesture in progress is not restarted.
                                if(InputTarget.InputIsCaptured)
                                    return;
                                // Sends where the press began (pressPosition), not the pointer's
                                // current position.
                                InputTarget.OnPointerDown(this, eventData.pressPosition);
                            }
                        }

    //-------------------------------------------------------------------------
    
    #endregion
    
} // InputRect

} // DrabeTo
