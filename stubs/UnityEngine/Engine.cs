// Stand-in for the Unity engine: Time, Application, Debug, Screen, GUIUtility and the coroutine yield types.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// timeScale is fixed at 1 with no setter here, so scaled time always moves at the unscaled
		/// rate; Unity lets scripts set it to slow or pause scaled time.
		/// </summary>
		public static float timeScale { get; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;
		internal static void advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			unscaledTime += dt;
			time += deltaTime;
			frameCount++;
		}
		internal static void reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0; }
	}

	public enum RuntimePlatform { LinuxPlayer = 13 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public static string persistentDataPath => ensure(Player.DataDir);
		public static string temporaryCachePath => ensure(Path.Combine(Player.DataDir, "cache"));
		public static string streamingAssetsPath => Path.Combine(Player.ProjectDir, "001_Assets", "StreamingAssets");
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string version => "1.0";

		public static void Quit(int exitCode = 0)
		{
			// Quit only raises a flag for Player and ignores exitCode; Unity's Quit closes the
			// player with that exit code.
			Player.QuitRequested = true;
		}
		static string ensure(string dir) { Directory.CreateDirectory(dir); return dir; }
	}

	public static class Debug
	{
		static void write(LogType type, object message)
		{
			string msg = message?.ToString() ?? "Null";
			Console.Error.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + msg);
		}
		public static void Log(object message) => write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => write(LogType.Warning, message);
		public static void LogError(object message) => write(LogType.Error, message);
		public static void LogException(Exception exception) => write(LogType.Exception, exception);
		public static void Assert(bool condition, object message = null) { if (!condition) write(LogType.Assert, message ?? "Assertion failed"); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get; } = 96;
		public static Rect safeArea => new Rect(0, 0, width, height);
	}

	public static class GUIUtility
	{
		/// <summary>
		/// Kept only in memory here; Unity reads and writes the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { internal Player.CoroutineState state; }

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; protected internal set; }
		public virtual float progress => isDone ? 1f : 0f;
		Action<AsyncOperation> _completed;
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else _completed += value; }
			remove { _completed -= value; }
		}
		protected internal void complete()
		{
			isDone = true;
			var c = _completed; _completed = null;
			if (c != null) Player.Post(() => c(this));
		}
	}
}
