// Stand-in for the Unity engine: the input module's part for the mouse: a press goes to the topmost UI object under the
// pointer that takes raycasts (a Graphic with raycastTarget), moves while pressed drag it, and the release ends the press.
namespace UnityEngine.EventSystems
{
	public static partial class PointerInput
	{
		static PointerEventData _mouse;
		static GameObject _mouseTarget;

		/// <summary>Host: move the mouse to the screen point; press (true), release (false) or leave the button (null).</summary>
		public static void Mouse(Vector2 pos, bool? pressed)
		{
			Input.SetMouse(pos, pressed);
			if (_mouse != null) moveTo(_mouse, pos);
			if (pressed == true && _mouse == null && (_mouseTarget = hit(pos)) != null) _mouse = press(_mouseTarget, pos);
			else if (pressed == false && _mouse != null) {
				release(_mouseTarget, _mouse, !_mouse.dragging);
				_mouse = null;
			}
		}

		static GameObject hit(Vector2 pos)
		{
			GameObject top = null;
			void visit(Transform t)		// in drawing order: later objects are drawn over earlier ones
			{
				if (!t.gameObject.activeInHierarchy) return;
				if (t is RectTransform rt && rt.GetComponent<UI.Graphic>() is UI.Graphic g && g.isActiveAndEnabled && g.raycastTarget &&
					RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, pos, canvasCamera(rt), out var local) && rt.rect.Contains(local))
					top = t.gameObject;
				for (int i = 0; i < t.childCount; i++) visit(t.GetChild(i));
			}
			foreach (var root in Player.SceneRoots) visit(root.transform);
			return top;
		}

		static Camera canvasCamera(Transform t)
		{
			Canvas root = null;
			for (; t != null; t = t.parent) if (t.GetComponent<Canvas>() is Canvas c) root = c;
			return root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
		}
	}
}
