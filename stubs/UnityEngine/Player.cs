// Stand-in for the Unity player loop: one frame loop that the host (or a test) drives, the scene's root objects,
// MonoBehaviour life cycle in Unity's order, coroutines, and the main-thread synchronisation context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> Roots = new List<GameObject>();
		static readonly List<MonoBehaviour> _live = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> _toStart = new List<MonoBehaviour>();
		static readonly List<CoroutineState> _coroutines = new List<CoroutineState>();
		static readonly List<(Object obj, float time)> _toDestroy = new List<(Object, float)>();
		internal static readonly MainThreadContext SyncContext = new MainThreadContext();
		static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();

		/// <summary>The project's root folder (the one holding 001_Assets).</summary>
		public static string ProjectDir = findProjectDir();
		/// <summary>Where persistentDataPath and temporaryCachePath live; set by the host and tests (env PLAN_DATA_DIR).</summary>
		public static string DataDir = Environment.GetEnvironmentVariable("PLAN_DATA_DIR") ??
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".plan-player");
		public static bool QuitRequested { get; internal set; }
		public static event Action BeforeRender;
		internal static Thread MainThread = Thread.CurrentThread;
		public static SynchronizationContext SyncContextInstance => SyncContext;
		public static Thread MainThreadInstance => MainThread;

		static string findProjectDir()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				if (Directory.Exists(Path.Combine(dir.FullName, "001_Assets"))) return dir.FullName;
			return Directory.GetCurrentDirectory();
		}

		/// <summary>Loads a view from Resources into the scene, as Unity loads a scene.</summary>
		public static GameObject LoadScene(string viewName)
		{
			attachThread();
			var asset = Resources.Load<GameObject>(viewName) ?? throw new FileNotFoundException("no view named " + viewName);
			// The view is added beside the roots already in the scene and wakes at once. Unity's
			// SceneManager.LoadScene in single mode unloads the current scene's objects and
			// finishes loading on the next frame.
			var go = (GameObject)Object.Instantiate(asset);
			go.name = asset.name;
			return go;
		}

		/// <summary>Finds an object by its path of names from a scene root, '/'-separated. A part names a child (an active
		/// one first), or the i-th active child of that name ("Name[i]"), or else the active child showing that text.</summary>
		public static GameObject FindPath(string path)
		{
			var parts = path.Trim('/').Split('/');
			var t = Roots.ToArray().FirstOrDefault(r => r.name == parts[0])?.transform;
			for (int i = 1; i < parts.Length && t != null; i++) {
				var kids = t._children.Where(c => c.gameObject._activeSelf).Concat(t._children.Where(c => !c.gameObject._activeSelf)).ToArray();
				var m = System.Text.RegularExpressions.Regex.Match(parts[i], @"^(.*)\[(\d+)\]$");
				t = kids.FirstOrDefault(c => c.name == parts[i]) ??
					(m.Success ? kids.Where(c => c.gameObject._activeSelf && c.name == m.Groups[1].Value).ElementAtOrDefault(int.Parse(m.Groups[2].Value)) :
					kids.FirstOrDefault(c => shows(c.gameObject, parts[i])));
			}
			return t?.gameObject;
		}

		static bool shows(GameObject go, string text) => go.activeInHierarchy &&
			(go.components.Any(c => c is Behaviour b && b.enabled && c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public)?.GetValue(c) as string == text) ||
			go.transform._children.Any(c => shows(c.gameObject, text)));

		public static IReadOnlyList<GameObject> SceneRoots => Roots.ToArray();

		/// <summary>Runs one frame of deltaTime seconds.</summary>
		public static void Step(float deltaTime)
		{
			attachThread();
			Time.advance(deltaTime);
			SyncContext.Drain();
			foreach (var mb in _toStart.ToArray()) {
				if (mb._destroyed) { _toStart.Remove(mb); continue; }
				if (!mb.isActiveAndEnabled) continue;
				_toStart.Remove(mb);
				mb._started = true;
				if (Invoke(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
			}
			// No FixedUpdate is ever sent; Unity calls it on the fixed timestep ahead of Update.
			foreach (var mb in _live.ToArray())
				if (mb._started && mb.isActiveAndEnabled) Invoke(mb, "Update");
			resumeCoroutines(false);
			foreach (var mb in _live.ToArray())
				if (mb._started && mb.isActiveAndEnabled) Invoke(mb, "LateUpdate");
			sendRectChanges();
			SyncContext.Drain();
			BeforeRender?.Invoke();
			resumeCoroutines(true);
			// Objects passed to Destroy stay alive through BeforeRender and the WaitForEndOfFrame
			// resumptions. Unity destroys them after the Update loop and before rendering.
			processDestroys();
			Input.endFrame();
		}

		/// <summary>Quits as Unity does: OnApplicationQuit, then every object is disabled and destroyed.</summary>
		public static void Quit()
		{
			attachThread();
			foreach (var mb in _live.ToArray()) Invoke(mb, "OnApplicationQuit");
			foreach (var root in Roots.ToArray()) DestroyNow(root);
			Reset();
		}

		/// <summary>Clears the scene and the loop's state (for a fresh start in tests).</summary>
		public static void Reset()
		{
			attachThread();
			foreach (var root in Roots.ToArray()) DestroyNow(root);
			Roots.Clear(); _live.Clear(); _toStart.Clear(); _coroutines.Clear(); _toDestroy.Clear();
			SyncContext.Drain();
			Resources.clear();
			QuitRequested = false;
			Time.reset();
		}

		static void attachThread()
		{
			MainThread = Thread.CurrentThread;
			if (SynchronizationContext.Current != SyncContext) SynchronizationContext.SetSynchronizationContext(SyncContext);
		}

		/// <summary>Runs an action on the main thread in the frame loop.</summary>
		public static void Post(Action action) => SyncContext.Post(_ => action(), null);

		internal static void AddRoot(GameObject go) { if (!Roots.Contains(go)) Roots.Add(go); }
		internal static void RemoveRoot(GameObject go) => Roots.Remove(go);

		// life cycle

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy || go._isAsset) return;
			foreach (var c in go.components.ToArray()) Awaken(c);
			foreach (var child in go.transform._children.ToArray()) Activate(child.gameObject);
		}

		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb._destroyed) return;
			if (!mb._awoken) {
				mb._awoken = true;
				_live.Add(mb);
				_toStart.Add(mb);
				Invoke(mb, "Awake");
			}
			if (mb._enabled && mb.gameObject.activeInHierarchy) Enable(mb);
		}

		internal static void Enable(MonoBehaviour mb)
		{
			if (mb._onEnabled) return;
			mb._onEnabled = true;
			Invoke(mb, "OnEnable");
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb._onEnabled) return;
			mb._onEnabled = false;
			Invoke(mb, "OnDisable");
		}

		internal static void DeactivateTree(GameObject go, bool alreadyMoved = false)
		{
			foreach (var child in go.transform._children.ToArray())
				if (child.gameObject._activeSelf) DeactivateTree(child.gameObject);
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb); }
		}

		internal static void SendToTree(GameObject go, string method)
		{
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb && mb._awoken) Invoke(mb, method);
			foreach (var child in go.transform._children.ToArray()) SendToTree(child.gameObject, method);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			_toDestroy.Add((obj, Time.time + t));
		}

		static void processDestroys()
		{
			var due = _toDestroy.Where(d => d.time <= Time.time).ToList();
			_toDestroy.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go) {
				foreach (var child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) destroyComponent(c);
				if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
				Roots.Remove(go);
				go._destroyed = true;
			} else if (obj is Component c) {
				// Destroying a Transform here destroys its whole GameObject. Unity refuses this
				// and logs an error telling the caller to destroy the GameObject instead.
				if (c is Transform) DestroyNow(c.gameObject);
				else { destroyComponent(c); c.gameObject.components.Remove(c); }
			} else {
				if (obj is ScriptableObject so) { Invoke(so, "OnDisable"); Invoke(so, "OnDestroy"); lock (ScriptableObject._all) ScriptableObject._all.Remove(so); }
				obj._destroyed = true;
			}
		}

		static void destroyComponent(Component c)
		{
			if (c._destroyed) return;
			if (c is MonoBehaviour mb) {
				Disable(mb);
				StopCoroutines(mb);
				if (mb._awoken) Invoke(mb, "OnDestroy");
				_live.Remove(mb);
				_toStart.Remove(mb);
			}
			c._destroyed = true;
		}

		static void sendRectChanges()
		{
			foreach (var root in Roots.ToArray()) sendRectChanges(root);
		}
		// sent as a rect's size changes (RectTransform calls this at once) and swept each frame; disabled components get it too
		internal static void sendRectChanges(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			if (go.transform is RectTransform rt) {
				var r = rt.rect;
				if (r != rt._lastSentRect && go.components.TrueForAll(c => !(c is MonoBehaviour m) || m._awoken)) {
					rt._lastSentRect = r;
					foreach (var c in go.components.ToArray())
						if (c is MonoBehaviour mb && !mb._destroyed) Invoke(mb, "OnRectTransformDimensionsChange");
				}
			}
			foreach (var child in go.transform._children.ToArray()) sendRectChanges(child.gameObject);
		}

		/// <summary>Calls a message method (Awake, Update ...) by name if the object's class has one.</summary>
		internal static object Invoke(object target, string method, object arg = null)
		{
			var type = target.GetType();
			MethodInfo mi;
			lock (_methods) {
				if (!_methods.TryGetValue((type, method, arg != null), out mi)) {
					int nParams = arg == null ? 0 : 1;
					for (var t = type; t != null && mi == null; t = t.BaseType)
						mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == nParams && !m.IsGenericMethod);
					_methods[(type, method, arg != null)] = mi;
				}
			}
			if (mi == null) return null;
			try {
				return mi.Invoke(target, mi.GetParameters().Length == 0 ? null : new[] { arg });
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new CoroutineState { Owner = owner, Routine = routine, Handle = new Coroutine() };
			co.Handle.state = co;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return co.Handle;
			}
			_coroutines.Add(co);
			advance(co);
			return co.Handle;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var co in _coroutines) if (co.Owner == owner) co.Done = true;
		}

		static bool ready(CoroutineState co, bool endOfFrame)
		{
			switch (co.Waiting) {
				case null: return !endOfFrame;
				case WaitForEndOfFrame _: return endOfFrame;
				case CustomYieldInstruction cy: return !endOfFrame && !cy.keepWaiting;
				case AsyncOperation op: return !endOfFrame && op.isDone;
				case Coroutine c: return !endOfFrame && (c.state == null || c.state.Done);
				default: return !endOfFrame;
			}
		}

		static void resumeCoroutines(bool endOfFrame)
		{
			foreach (var co in _coroutines.ToArray()) {
				if (co.Done || !ready(co, endOfFrame)) continue;
				advance(co);
			}
			_coroutines.RemoveAll(c => c.Done);
		}

		static void advance(CoroutineState co)
		{
			while (!co.Done) {
				object current;
				try {
					if (!co.Routine.MoveNext()) { co.Done = true; return; }
					current = co.Routine.Current;
				} catch (Exception e) {
					co.Done = true;
					Debug.LogException(e);
					return;
				}
				if (current is IEnumerator nested && !(current is CustomYieldInstruction)) {
					current = StartCoroutine(co.Owner, nested);
				}
				co.Waiting = current;
				return;
			}
		}

		internal class CoroutineState
		{
			public MonoBehaviour Owner;
			public IEnumerator Routine;
			public Coroutine Handle;
			public object Waiting;
			public bool Done;
		}
	}

	/// <summary>Main-thread synchronisation context: continuations posted from any thread run in the frame loop.</summary>
	public sealed class MainThreadContext : SynchronizationContext
	{
		readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
		public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == Player.MainThread) { d(state); return; }
			using var done = new ManualResetEventSlim();
			Post(s => { try { d(s); } finally { done.Set(); } }, state);
			done.Wait();
		}
		public override SynchronizationContext CreateCopy() => this;
		internal void Drain()
		{
			int n = _queue.Count;
			while (n-- > 0 && _queue.TryDequeue(out var item)) {
				try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
