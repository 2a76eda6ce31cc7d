// Stand-in for the Vuplex WebView store asset: CanvasWebViewPrefab and IWebView. No page is fetched or drawn: the
// web view keeps the URL and its history (back, forward, reload) and raises UrlChanged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
	public class UrlChangedEventArgs : EventArgs
	{
		public UrlChangedEventArgs(string url) { Url = url; }
		public string Url { get; }
	}

	public interface IWebView
	{
		event EventHandler<UrlChangedEventArgs> UrlChanged;
		void LoadUrl(string url);
		void GoBack();
		void GoForward();
		void Reload();
		Task<bool> CanGoBack();
		Task<bool> CanGoForward();
	}

	/// <summary>The web view on a canvas: its WebView is made when it starts, then Initialized is raised.</summary>
	public class CanvasWebViewPrefab : MonoBehaviour
	{
		public event EventHandler Initialized;
		public IWebView WebView { get; private set; }

		void Start()
		{
			WebView = new HistoryWebView();
			Initialized?.Invoke(this, EventArgs.Empty);
		}

		class HistoryWebView : IWebView
		{
			readonly List<string> _history = new List<string>();
			int _at = -1;

			public event EventHandler<UrlChangedEventArgs> UrlChanged;

			public void LoadUrl(string url)
			{
				_history.RemoveRange(_at + 1, _history.Count - _at - 1);
				_history.Add(url);
				go(_history.Count - 1);
			}
			public void GoBack() { if (_at > 0) go(_at - 1); }
			public void GoForward() { if (_at < _history.Count - 1) go(_at + 1); }
			public void Reload() { }     // no page is fetched: the URL and history stay as they are
			public Task<bool> CanGoBack() => Task.FromResult(_at > 0);
			public Task<bool> CanGoForward() => Task.FromResult(_at < _history.Count - 1);

			void go(int at)
			{
				_at = at;
				UrlChanged?.Invoke(this, new UrlChangedEventArgs(_history[at]));
			}
		}
	}
}
