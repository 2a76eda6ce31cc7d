using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Plays the Unity player's part for a test: a fresh data folder, a view loaded, frames run.</summary>
	public sealed class TestPlayer : IDisposable
	{
		public readonly string DataDir;
		/// <summary>
		/// Captured at construction so Dispose can restore the runner's context after frames have
		/// run.
		/// </summary>
		readonly SynchronizationContext _runnersContext = SynchronizationContext.Current;

		public TestPlayer(string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "plan-test-" + Guid.NewGuid().ToString("N"));
			Player.Reset();
			Directory.CreateDirectory(DataDir);
			Player.DataDir = DataDir;
			// Cleared so no instance from an earlier test carries over.
			DrabeTo.App.Instance = null;
			DrabeTo.Crates.CrateDepot.Instance = null;
		}

		public GameObject Load(string view = "Main")
		{
			var go = Player.LoadScene(view);
			Frames(1);
			return go;
		}

		/// <summary>The Main view loaded with a copy of the factory app vars pointing it at the repo server on this port, until connected.</summary>
		public void LoadConnectedTo(int repoPort)
		{
			string varsDir = Path.Combine(DataDir, Plan.AppSession.kAppDomainName), factory = Path.Combine(Player.ProjectDir,
				"001_Assets/StreamingAssets/_factory", Plan.AppSession.kAppDomainName, "stargate-app-vars.json");
			Directory.CreateDirectory(varsDir);
			// Every ":5192" in the factory copy becomes the given port; the factory file itself is
			// left untouched.
			File.WriteAllText(Path.Combine(varsDir, "stargate-app-vars.json"), File.ReadAllText(factory).Replace(":5192", ":" + repoPort));
			Load("Main");
			RunUntil(() => Plan.AppSession.Instance.RepoSess != null);
		}

		public void Frames(int n)
		{
			for (int i = 0; i < n; i++) Player.Step(1f / 60);
		}

		/// <summary>The mouse pressed and released at the middle of the UI object as the screen shows it, then frames run.</summary>
		public void Press(GameObject go, int frames = 60)
		{
			var rt = (RectTransform)go.transform;
			// GetComponentsInParent lists this object first and its ancestors after, so the last
			// entry is the outermost Canvas, whose camera maps to the screen; with no Canvas the
			// index throws.
			Vector2 at = RectTransformUtility.WorldToScreenPoint(go.GetComponentsInParent<Canvas>()[^1].worldCamera, rt.TransformPoint(rt.rect.center));
			PointerInput.Mouse(at, true);
			PointerInput.Mouse(at, false);
			Frames(frames);
		}

		/// <summary>Runs frames (in real time) until the condition holds; fails after the timeout.</summary>
		public void RunUntil(Func<bool> condition, float timeoutSecs = 10)
		{
			var until = DateTime.UtcNow.AddSeconds(timeoutSecs);
			while (!condition()) {
				// Checked before each step: a condition already true runs no frames, and the limit
				// is wall time, not frames.
				Assert.True(DateTime.UtcNow < until, "timed out");
				Player.Step(1f / 60);
				Thread.Sleep(5);
			}
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>An HTTP server on 127.0.0.1: respond answers each request (a 404 if it returns false).</summary>
		public static HttpListener Serve(Func<HttpListenerContext, bool> respond, out string baseURL)
		{
			baseURL = "http://127.0.0.1:" + FreePort() + "/";
			var http = new HttpListener();
			http.Prefixes.Add(baseURL);
			http.Start();
			new Thread(() => {
				try {
					// Stopping the listener makes GetContext throw, which ends this thread through
					// the catch.
					while (http.IsListening) {
						var ctx = http.GetContext();
						if (!respond(ctx))
							ctx.Response.StatusCode = 404;
						ctx.Response.Close();
					}
				} catch (Exception) { }
			}) { IsBackground = true }.Start();
			return http;
		}

		/// <summary>Catches what the app logs (the lines the host prints on standard error) until disposed.</summary>
		public sealed class Log : IDisposable
		{
			readonly StringWriter _text = new StringWriter();
			readonly TextWriter _stderr = Console.Error, _lines;
			public Log() => Console.SetError(_lines = TextWriter.Synchronized(_text));
			/// <summary>
			/// The synchronized writer locks on itself, so taking the same lock keeps a read from
			/// seeing half a write. A trailing newline leaves an empty last line.
			/// </summary>
			public string[] Lines { get { lock (_lines) return _text.ToString().Split(Environment.NewLine); } }
			public void Dispose() => Console.SetError(_stderr);
		}

		public void Dispose()
		{
			Player.Quit();
			SynchronizationContext.SetSynchronizationContext(_runnersContext);	// the test runner's awaits go on there, not into the frame loop
			try { Directory.Delete(DataDir, true); } catch (Exception) { }
		}
	}
}
