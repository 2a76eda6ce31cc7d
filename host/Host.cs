// The Unity player's part: loads the app's main view (or the view named on the command line), runs frames in real
// time, and reads one command a line on standard input (see README). At end of input it quits.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

static class Host
{
	const float kFrameSecs = 1f / 60;
	static readonly CultureInfo kInv = CultureInfo.InvariantCulture;

	/// <summary>
	/// Reading stops at "quit" (command returns false), at end of input or once the player asks to
	/// quit, and each way out ends in Player.Quit; an exception from one command prints "error:
	/// ..." and the next line is read.
	/// </summary>
	static int Main(string[] args)
	{
		Player.LoadScene(args.Length > 0 ? args[0] : "Main");
		run(1);
		string line;
		while (!Player.QuitRequested && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			try {
				if (!command(line)) break;
			} catch (Exception e) {
				Console.WriteLine("error: " + e.Message);
			}
		}
		Player.Quit();
		return 0;
	}

	static void run(int frames)
	{
		var clock = Stopwatch.StartNew();
		for (int i = 1; i <= frames && !Player.QuitRequested; i++) {
			Player.Step(kFrameSecs);
			// Frame i is due i*kFrameSecs after the start: at i=3 with 40 ms gone it sleeps
			// 50-40=10 ms; when behind it sleeps nothing and skips no frame.
			int ahead = (int)(i * kFrameSecs * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
		}
	}

	/// <summary>
	/// Throwing here makes the command report "error: nothing at PATH" instead of acting on null.
	/// </summary>
	static GameObject find(string path) => Player.FindPath(path) ?? throw new ArgumentException("nothing at " + path);
	static float num(string s) => float.Parse(s, kInv);

	static bool command(string line)
	{
		// A double-quoted run is one word without its quotes, so click "Menu/Ok Button" gives two
		// words; a missing word later throws and Main reports it.
		var words = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
		switch (words[0]) {
			case "quit":
				return false;
			case "frames":
				run(int.Parse(words[1]));
				return true;
			case "wait":
				// Seconds become whole frames, e.g. wait 0.5 runs 30; a wait under half a frame
				// still runs one.
				run(Math.Max(1, (int)Math.Round(num(words[1]) / kFrameSecs)));
				return true;
			case "click":
				PointerInput.Click(find(words[1]));
				break;
			case "drag":
				PointerInput.Drag(find(words[1]), num(words[2]), num(words[3]), frame: () => run(1));
				break;
			case "scroll":
				PointerInput.Scroll(find(words[1]), num(words[2]));
				break;
			case "type":
				// Unquoted words are rejoined with single spaces; quote the text to keep other
				// spacing.
				Keyboard.Type(find(words[1]), string.Join(' ', words.Skip(2)));
				break;
			case "key":
				var key = Enum.Parse<KeyCode>(words[1], true);
				// A third word of "down" holds the key down and any other word releases it; with
				// no third word PressKey is used.
				if (words.Length > 2) Input.SetKey(key, words[2] == "down");
				else Input.PressKey(key);
				break;
			case "mouse":
				// pressed is null without a fourth word, true for "down" and false for anything
				// else.
				bool? pressed = words.Length > 3 ? words[3] == "down" : null;
				PointerInput.Mouse(new Vector2(num(words[1]), num(words[2])), pressed);
				break;
			case "screen":
				if (words.Length > 1) print(find(words[1]), 0);
				else foreach (var root in Player.SceneRoots) print(root, 0);
				return true;
			default:
				throw new ArgumentException("unknown command " + words[0]);
		}
		// screen, frames and wait return early; every other command ends with one frame before the
		// next line is read.
		run(1);
		return true;
	}

	static void print(GameObject go, int depth)
	{
		// An inactive object prints nothing, nor does anything below it.
		if (!go.activeInHierarchy) return;
		var sb = new StringBuilder(new string(' ', depth * 2)).Append(go.name);
		var t = go.transform;
		// Placement shows only for non-UI transforms whose local values differ from identity, but
		// it prints world values.
		if (!(t is RectTransform) && (t.localPosition != Vector3.zero || t.localRotation != Quaternion.identity || t.localScale != Vector3.one))
			sb.Append(" pos=").Append(fmt(t.position)).Append(" rot=").Append(fmt(t.eulerAngles)).Append(" scale=").Append(fmt(t.lossyScale));
		foreach (var c in go.GetComponents<Component>())
			describe(c, sb);
		Console.WriteLine(sb);
		for (int i = 0; i < t.childCount; i++) print(t.GetChild(i).gameObject, depth + 1);
	}

	static string fmt(Vector3 v) => string.Format(kInv, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);

	// What a person would see: a component's text, input value, toggle, slider value or image's sprite.
	static void describe(Component c, StringBuilder sb)
	{
		if (c is Behaviour b && !b.enabled) return;
		var type = c.GetType();
		// Properties are found by name through reflection, so any component type with a public
		// text, isOn, value or sprite is shown; a missing one gives null.
		object get(string name) => type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(c);
		if (get("text") is string text && text.Length > 0) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
		if (get("isOn") is bool on) sb.Append(on ? " [x]" : " [ ]");
		if (type.Name.Contains("Slider") && get("value") is float value) sb.Append(" value=").Append(value.ToString("0.###", kInv));
		if (get("sprite") is UnityEngine.Object sprite && sprite) sb.Append(" sprite=").Append(sprite.name);
		if (c is IDragHandler && c.transform is RectTransform rt) {
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			// The outermost canvas picks the camera: overlay converts with none, a camera canvas
			// with its worldCamera; corners 0 and 2 are bottom-left and top-right.
			var canvas = c.GetComponentsInParent<Canvas>().LastOrDefault();
			var cam = canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
			Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]), max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
			sb.Append(string.Format(kInv, " rect=({0:0},{1:0} {2:0}x{3:0})", min.x, min.y, max.x - min.x, max.y - min.y));
		}
		// The first child is taken as the scrolled content.
		if (c is IScrollHandler && c.transform.childCount > 0 && c.transform.GetChild(0) is RectTransform content)
			sb.Append(string.Format(kInv, " scroll=({0:0},{1:0})", content.anchoredPosition.x, content.anchoredPosition.y));
		// Every field, private ones too, is searched for Linefy lines drawn this frame and dot
		// sets, printing at most three dots.
		foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			if (f.GetValue(c) is Linefy.Polyline line && line.drawnFrame == Time.frameCount)
				sb.Append(" line=").Append(fmt(line.GetPosition(0))).Append("..").Append(fmt(line.GetPosition(line.count - 1)));
			else if (f.GetValue(c) is Linefy.Dots dots) {
				sb.Append(" dots=").Append(dots.count);
				for (int i = 0; i < Math.Min(3, dots.count); i++) sb.Append(' ').Append(fmt(dots[i].position));
			}
	}
}
