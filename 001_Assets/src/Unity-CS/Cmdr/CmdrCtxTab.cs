using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Plan.Common;

namespace Plan.Cmdr
{
// Child of a CmdrCtx that operates as the title "bar", which also acts as the drag button for its parent ctx
public class CmdrCtxTab : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IEndDragHandler, IDragHandler
{
	private Vector3		_dragStartPos;		// move origin for movable CmdrCtx
	private Vector3		_dragPrevPos;		// previous drag point
	private Vector2		_dragStartLocalPos;	// anchoredPosition @PointerDown

	private float		_dragTime = -1.0f;	// timer for *this* drag

	public string	TitleStr					{ get { return _titleStr; } }
	private string	_titleStr;
	[SerializeField] private TextMeshProUGUI	_title;
	[SerializeField] private Button				_navBack;

	private CmdrCtx		_ctx;				// owning ctx
	private CmdrRect	_draggingStack;		// set while a foreground drag is forwarded to the stack

	[NonSerialized] public RectTransform	RectTransform;

	void Awake()
	{
		RectTransform	= transform as RectTransform;
		_ctx			= GetComponentInParent<CmdrCtx>();
	}

	public void OnPointerDown(PointerEventData evt)
	{
		if (evt.button != PointerEventData.InputButton.Left) {
			return;
		}

		_dragTime		= 0.0f;
		_ctx.Velocity	= Vector2.zero;

		// A press point outside the ctx's plane cancels any drag.
		if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(_ctx.RectTransform, evt.position, evt.pressEventCamera, out _dragStartPos)) {
			_ctx.DragInProgress	= false;
			_draggingStack		= null;
			return;
		}

		if (_ctx.IsForeground) {
			// foreground ctx's move their whole stack
			CmdrRect	cmdrRect	= _ctx.ParentStack.CmdrRect;
			// If the stack refuses, neither drag path is taken. DragInProgress stays unset, so
			// dragStep later returns false.
			if (cmdrRect.TryBeginDrag(evt, true)) {
				_draggingStack		= cmdrRect;
			}
		} else {
			_ctx.DragInProgress	= true;
			_dragPrevPos		= _dragStartPos;
			// Turns the start point into the offset from pointer to ctx, so OnDrag's offset +
			// pointer keeps the ctx in place under the pointer.
			_dragStartPos		= _ctx.RectTransform.position - _dragStartPos;
			_dragStartLocalPos	= _ctx.RectTransform.anchoredPosition;
		}
	}

	public void OnPointerUp(PointerEventData evt)
	{
		if (_draggingStack) {
			// the stack's drag ends here: the end-drag comes after the pointer-up, when the reference below is cleared
			_draggingStack.OnEndDrag(evt);
		}
		if (dragStep(evt)) {
			_ctx.DragInProgress	= false;
			_draggingStack		= null;

			if (!_ctx.IsForeground) {
				// a quick tap or a long enough drag brings the ctx forward
				bool	bringToFront	= false;
				// _dragTime grows only in OnDrag frames. Under 0.1 s counts as a tap, and a move
				// of more than 55 anchored units counts as a real drag.
				if (_dragTime < 0.1f) {
					bringToFront		= true;
				} else if ((_dragStartLocalPos - _ctx.RectTransform.anchoredPosition).magnitude > 55.0f) {
					bringToFront		= true;
				}
				if (bringToFront) {
					_ctx.BringToFront(true);
				}
			}
		}
	}

	public void OnDrag(PointerEventData evt)
	{
		if (_draggingStack) {
			_draggingStack.OnDrag(evt);
			return;
		}

		if (dragStep(evt)) {
			RectTransform	ctxRect		= _ctx.RectTransform;
			Vector3			worldPos;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(ctxRect, evt.position, evt.pressEventCamera, out worldPos);

			float			dt			= Time.unscaledDeltaTime;
			_dragTime					+= dt;
			// The per-second velocity sample is blended with weight dt*10: at 60 fps, about 0.17
			// of the new sample. Lerp clamps the weight, so frames slower than 0.1 s take the raw
			// sample.
			_ctx.Velocity				= Vector2.Lerp(_ctx.Velocity, (1.0f / dt) * (Vector2)(worldPos - _dragPrevPos), dt * 10.0f);
			_dragPrevPos				= worldPos;
			ctxRect.position			= _dragStartPos + worldPos;
		}
	}

	public void OnEndDrag(PointerEventData evt)
	{
		if (_draggingStack) {
			_draggingStack.OnEndDrag(evt);
		} else {
			// The end position is applied as a last drag step.
			OnDrag(evt);
		}

		_ctx.DragInProgress	= false;
		_draggingStack		= null;
	}

	// Returns true if a drag of the ctx is underway with the primary button, otherwise cancels any drag
	private bool dragStep(PointerEventData evt)
	{
		if (_ctx.DragInProgress && evt.button == PointerEventData.InputButton.Left) {
			return true;
		}

		_ctx.DragInProgress	= false;
		_draggingStack		= null;
		return false;
	}

	// Refreshes the title and back button for the ctx's current menu
	public void OnMenuChanged()
	{
		CmdrItem	menu		= _ctx.GetMenu(0);
		string		title		= menu?.RootMenu?.Title;
		bool		canNavBack	= menu != null && menu.ParentItem != null;

		_navBack.gameObject.SetActive(canNavBack);

		if (title == null || title.Length == 0) {
			title		= " ";
		}
		// The text is assigned only when the title changes.
		if (title != _titleStr) {
			_titleStr	= title;
			_title.text	= _titleStr;
		}
	}

	public void DoLayout()
	{
		float		fontSize	= _title.fontSize;
		// Height is margin + title + margin, with margin = 0.4 × font size. Font 20 with a 24-high
		// title gives 8 + 24 + 8 = 40.
		float		margin		= 0.4f * fontSize;
		float		height		= margin;
		float		titleHeight	= _title.preferredHeight;

		_title.rectTransform.SetInsetAndSizeFromParentEdge(UnityEngine.RectTransform.Edge.Top, height, titleHeight);
		height		+= titleHeight;
		height		+= margin;

		Vector2		size		= RectTransform.sizeDelta;
		size.y					= height;
		RectTransform.sizeDelta	= size;
	}

};
}
