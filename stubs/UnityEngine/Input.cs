// Stand-in for the Unity engine: Input (keys, mouse, touches), fed by the host's commands through Player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		PageUp = 280, PageDown = 281, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
		static readonly List<KeyCode> _releaseAtEnd = new List<KeyCode>();
		static readonly List<Touch> _touches = new List<Touch>();

		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static bool mousePresent => true;
		/// <summary>
		/// Stored but never read here, so touches never drive the mouse, unlike Unity.
		/// </summary>
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static int touchCount => _touches.Count;
		public static Touch GetTouch(int index) => _touches[index];

		public static bool GetKey(KeyCode key) => _held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName) {
				case "Horizontal": return axis(KeyCode.RightArrow, KeyCode.D) - axis(KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return axis(KeyCode.UpArrow, KeyCode.W) - axis(KeyCode.DownArrow, KeyCode.S);
				case "Mouse ScrollWheel": return mouseScrollDelta.y;
				// Unknown axis names give 0 here; Unity throws an ArgumentException for an axis
				// not set up in the Input Manager.
				default: return 0;
			}
		}
		static float axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

		/// <summary>Host: press a key for one frame.</summary>
		public static void PressKey(KeyCode key) { press(key); _releaseAtEnd.Add(key); }
		/// <summary>Host: hold a key down (true) or let it go (false).</summary>
		public static void SetKey(KeyCode key, bool down) { if (down) press(key); else release(key); }
		/// <summary>Host: move the mouse; button 0 pressed (true), released (false) or left as it is (null).</summary>
		public static void SetMouse(Vector2 position, bool? pressed = null)
		{
			mousePosition = position;
			if (pressed == true) press(KeyCode.Mouse0);
			else if (pressed == false) release(KeyCode.Mouse0);
		}
		/// <summary>Host: a scroll wheel step for one frame.</summary>
		public static void SetScroll(float dy) => mouseScrollDelta = new Vector2(0, dy);
		/// <summary>Host: the touches of this frame.</summary>
		public static void SetTouches(params Touch[] touches) { _touches.Clear(); _touches.AddRange(touches); }

		static void press(KeyCode key) { if (_held.Add(key)) _down.Add(key); }
		static void release(KeyCode key) { if (_held.Remove(key)) _up.Add(key); }

		internal static void endFrame()
		{
			_down.Clear(); _up.Clear();
			foreach (var k in _releaseAtEnd) release(k);
			_releaseAtEnd.Clear();
			mouseScrollDelta = Vector2.zero;
		}
	}

	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = Color.white;
			var s = htmlString?.TrimStart('#');
			// Only six or eight hex digits pass here, with the # optional; Unity also takes three-
			// and four-digit forms and colour names, and reads hex only after a #.
			if (s == null || (s.Length != 6 && s.Length != 8) || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out var v)) return false;
			if (s.Length == 6) v = (v << 8) | 0xff;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
