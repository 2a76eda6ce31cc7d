// Stand-in for the Unity engine: UnityEngine.EventSystems (handler interfaces, event data, ExecuteEvents,
// EventSystem and UIBehaviour). Events go to the handlers on the target and bubble up its parents as Unity's do.
using System;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class BaseEventData
	{
		/// <summary>
		/// The event system argument is dropped here; Unity keeps it for the data's
		/// currentInputModule and selectedObject.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0 }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		/// <summary>
		/// No setter, so button always stays Left here; Unity's is settable.
		/// </summary>
		public InputButton button { get; }
		public bool dragging { get; set; }
		public bool eligibleForClick { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public Camera pressEventCamera { get; internal set; }
		public bool IsScrolling() => scrollDelta.sqrMagnitude > 0;
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T>(T handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
		public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag => (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
		public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
		public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);
		public static EventFunction<IScrollHandler> scrollHandler => (h, d) => h.OnScroll((PointerEventData)d);
		public static EventFunction<ISelectHandler> selectHandler => (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler => (h, d) => h.OnDeselect(d);

		static bool handles<T>(Component c) where T : IEventSystemHandler =>
			c is T && (!(c is Behaviour b) || b.isActiveAndEnabled);

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			if (go == null) return false;
			foreach (var c in go.components) if (handles<T>(c)) return true;
			return false;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in target.components.ToArray()) {
				if (!handles<T>(c)) continue;
				any = true;
				try { functor((T)(object)c, eventData); } catch (Exception e) { Debug.LogException(e); }
			}
			return any;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (var t = root?.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			var handler = GetEventHandler<T>(root);
			if (handler != null) Execute(handler, eventData, callbackFunction);
			return handler;
		}
	}

	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnTransformParentChanged() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem _current;
		/// <summary>
		/// current has no setter here; Unity's can be assigned.
		/// </summary>
		public static EventSystem current { get => _current; }
		public GameObject currentSelectedGameObject { get; private set; }
		protected override void OnEnable() { if (_current == null) _current = this; }
		protected override void OnDisable() { if (_current == this) _current = null; }
		public void SetSelectedGameObject(GameObject selected)
		{
			if (currentSelectedGameObject == selected) return;
			var data = new BaseEventData(this);
			ExecuteEvents.Execute(currentSelectedGameObject, data, ExecuteEvents.deselectHandler);
			currentSelectedGameObject = selected;
			ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
		}
	}

	/// <summary>The pointer input the host sends (in place of Unity's input module and raycasters); it moves Input's mouse too.</summary>
	public static partial class PointerInput
	{
		static Vector2 centre(GameObject go)
		{
			if (go.transform is RectTransform rt) {
				var corners = new Vector3[4];
				rt.GetWorldCorners(corners);
				return RectTransformUtility.WorldToScreenPoint(canvasCamera(rt), (corners[0] + corners[2]) / 2);
			}
			return Input.mousePosition;
		}
		static PointerEventData press(GameObject target, Vector2? at = null)
		{
			var pos = at ?? centre(target);
			Input.SetMouse(pos, true);
			var data = new PointerEventData(EventSystem.current) {
				position = pos, pressPosition = pos, eligibleForClick = true,
				pressEventCamera = canvasCamera(target.transform),
			};
			// Enter goes only to the nearest enter handler above the target here, and exit in
			// release likewise; Unity's input module calls them on every object between the target
			// and the common parent of the old and new hover objects.
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
			var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			data.pointerPress = pressed;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
			if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
			return data;
		}
		static void release(GameObject target, PointerEventData data, bool click)
		{
			Input.SetMouse(data.position, false);
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			if (click && data.pointerPress == clickHandler && data.eligibleForClick) ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
			// No drop event is sent here; Unity's input module, when no click fires after a drag,
			// sends drop up the hierarchy of the object under the pointer before end-drag.
			if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerExitHandler);
		}

		/// <summary>Press and release on the object: down, up, click.</summary>
		public static void Click(GameObject target) => release(target, press(target), true);

		/// <summary>Press on the object, drag by (dx, dy) pixels in steps, release; frame (if given) runs a frame after the press and each step.</summary>
		public static void Drag(GameObject target, float dx, float dy, int steps = 4, Action frame = null)
		{
			var data = press(target);
			frame?.Invoke();
			var step = new Vector2(dx, dy) / steps;
			for (int i = 0; i < steps; i++) {
				moveTo(data, data.position + step);
				frame?.Invoke();
			}
			release(target, data, false);
		}

		static void moveTo(PointerEventData data, Vector2 pos)
		{
			data.delta = pos - data.position;
			data.position = pos;
			Input.SetMouse(pos);
			if (data.pointerDrag == null || data.delta == Vector2.zero) return;
			// A drag begins on the first nonzero move here; Unity's input module waits until the
			// pointer has moved past the event system's pixelDragThreshold from the press
			// position.
			if (!data.dragging) {
				data.dragging = true;
				data.eligibleForClick = false;
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		/// <summary>A scroll of dy over the object.</summary>
		public static void Scroll(GameObject target, float dy)
		{
			var pos = centre(target);
			var data = new PointerEventData(EventSystem.current) { position = pos, scrollDelta = new Vector2(0, dy) };
			Input.SetMouse(pos);
			Input.SetScroll(dy);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.scrollHandler);
		}
	}
}
