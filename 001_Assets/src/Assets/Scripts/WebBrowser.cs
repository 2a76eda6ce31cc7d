/*
 * A content panel wrapping a Vuplex canvas web view with a URL field and back, forward and reload
 * buttons. A submitted URL goes through a queued action to loadURL, which sets the tab text and
 * either loads at once or keeps the URL pending until the web view reports it is initialized.
 * After that, UrlChanged updates the field and reload button, passes the URL to
 * AppSession.TryOpenDeepLink and queues a delayed refresh of the back and forward buttons.
 * _onService gates loading and these callbacks; it is set on initialization and cleared when the
 * panel removes this content.
 */
using System;
using Battlehub.UIControls;
using DrabeTo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuplex.WebView;
using TMPro;
using Plan.Cmdr;

namespace Plan
{
public class WebBrowser : ContentRect
{
	[SerializeField]
	private CanvasWebViewPrefab _canvasWebView;
	private bool _onService;
	[SerializeField]
	private	TMP_InputField	_UrlField;
	[SerializeField]
	private	Button	        _GoBackBtn;
	[SerializeField]
	private	Button	        _GoFwdBtn;
	[SerializeField]
	private	Button	        _ReloadBtn;
	private string			_pendingURL;
	
	private void Awake()
	{
		_UrlField.onSubmit.AddListener(LoadURL);
	}
	
	public CmdrRoot GetWebPanelMenu()
	{
		CmdrRoot root	= new CmdrRoot() { Title = "Web Browser" };
		return root;
	}

	public void LoadURL(string url)
	{
		DrabeTo.Runtime.EnqueueAction(()=>{
			loadURL(url);
		}, 0.01f);
	}

	public void NavBack()
	{
		_canvasWebView.WebView?.GoBack();
	}
	
	public void NavFwd()
	{
		_canvasWebView.WebView?.GoForward();
	}
	
	public void Reload()
	{
		_canvasWebView.WebView?.Reload();
	}
	
	public void loadURL(string url)
	{
		DockTab tab = ParentPanel?.Tab;
		// A null URL becomes empty, and with no tab the call does nothing.
		url = url ?? "";
		if (tab != null)
		{
			tab.Text	= url;
			_pendingURL = url;
			_canvasWebView.gameObject.SetActive(true);

			// While the web view is starting, each new URL replaces _pendingURL, so only the
			// latest is loaded once it is ready.
			if (_initNeeded || _canvasWebView.WebView == null)
			{
				_initNeeded = false;
				_canvasWebView.Initialized -= onWebViewInitialized;	// a URL given while it starts: still one handler
				_canvasWebView.Initialized += onWebViewInitialized;
				return;
			}
			beginLoad(url);
		}
	}
	
	private bool _initNeeded = true;
	
	private void onWebViewInitialized(object sender, EventArgs eventArgs)
	{
		_onService = true;
		_canvasWebView.Initialized -= onWebViewInitialized;

		IWebView webView = _canvasWebView.WebView;
		webView.UrlChanged		+= onWebViewUrlChanged;

		string url = _pendingURL;
		// With nothing pending, the URL field gets focus instead of loading.
		if (string.IsNullOrEmpty(url))
		{
			_UrlField.Select();
			_UrlField.ActivateInputField();
			return;
		}
		_pendingURL = null;
		beginLoad(url);
	}
	
	private void beginLoad(string url)
	{
		if (!_onService)
			return;
		
		if (!url.Contains("://"))
			url = $"https://{url}";

		IWebView webView = this._canvasWebView.WebView;
		webView.LoadUrl(url);
	}

	private void onWebViewUrlChanged(object sender, UrlChangedEventArgs eventArgs)
	{
		if (!_onService)
			return;

		_ReloadBtn.interactable	= !string.IsNullOrEmpty(eventArgs.Url);
		_UrlField.text			= eventArgs.Url;
		queueNavRefresh();
		AppSession.TryOpenDeepLink(eventArgs.Url);
	}
	
	private void queueNavRefresh()
	{
		DrabeTo.Runtime.EnqueueAction(async () => {
			// After the 2.5 second delay the view may have been removed or torn down, so both are
			// checked again before awaiting the navigation queries.
			if (!_onService)
				return;
			
			IWebView webView = _canvasWebView?.WebView;
			if (webView==null)
				return;

			_GoFwdBtn.interactable	= await webView.CanGoForward();
			_GoBackBtn.interactable = await webView.CanGoBack();
		}, 2.5f);

	}

	
	public override void OnAddedToPanel()
	{
		base.OnAddedToPanel();
		DockTab tab				= ParentPanel.Tab;
		// ParentPanel is already set here because the DockPanel.Content setter assigns it before
		// calling OnAddedToPanel.
		tab.VisorActor.ActorAssetID	        = "www/browser";
		tab.VisorActor.GetRootMenu			= GetWebPanelMenu;
	}

	public override void OnRemovingFromPanel()
	{
		// Callbacks stay subscribed but return early once this is false.
		_onService = false;
	}

}

}
