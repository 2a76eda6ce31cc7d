/*
 * Hosts a docking panel UI on a canvas: it opens content panels into dock regions, keeps
 * most-recent-first lists of open and active panels, and converts between screen, world and local
 * points. Awake registers the instance in AppSession.Visors, hands the floating-panel prefab and
 * itself to VisorLayer, and subscribes to the dock's tab events; OnDestroy undoes all three. Start
 * then applies the stored or DPI-derived UI scale to the canvas. AddPanel is the shared path for
 * new panels: it picks a region, adds the tab and panel there, then runs a callback that fills in
 * the content. The single-instance panels reuse their existing tab instead of adding another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.UIControls.DockPanels;
using Plan.Cmdr;
using DrabeTo;
using DrabeTo.Repo;
using UnityEngine;

namespace Plan
{
  public class Visor : MonoBehaviour
  {
    /// <summary>
    /// Filled in Awake from the nearest parent Canvas; the geometry methods below depend on it and
    /// on Camera.
    /// </summary>
    [NonSerialized] public Canvas Canvas;
    [NonSerialized] public Camera Camera;
    public WebBrowser _WebBrowserPrefab;
    public SysPanel _SysPanelPrefab;
    public RectTransform CmdrStacks;
    public VisorLayer VisorLayer;

    CrateMgr _crateMgr;
    public CrateMgr _CrateMgrPrefab;

    SysPanel _sysPanel;
    /// <summary>
    /// Cached world-space bounds, recomputed only when the rect resizes while the object is active
    /// and enabled.
    /// </summary>
    [NonSerialized] public Rect WorldRect;

    /// <summary>
    /// Both lists are ordered most recently activated first; a panel stays in _openPanels until its
    /// tab closes, but leaves _activePanels as soon as it is deactivated.
    /// </summary>
    readonly List<DockPanel>
      _openPanels = new List<DockPanel>(), _activePanels = new List<DockPanel>();

    public Battlehub.UIControls.DockPanels.DockPanel Dock;

    [SerializeField] DockTab _tabPrefab;
    [SerializeField] DockPanel _panelPrefab;
    [SerializeField] VisorPanel _VisorPanelPrefab;

    /// <summary>
    /// Every call opens a new panel; openURL is passed to LoadURL unchanged, even when null, and
    /// the load is queued through EnqueueAction rather than run inside the AddPanel callback.
    /// </summary>
    public void OpenWebURL(string openURL = null)
    {
      AddPanel(panel =>
      {
        var webBrowser = Instantiate(_WebBrowserPrefab, null, false);
        panel.Content = webBrowser;

        DrabeTo.Runtime.EnqueueAction(() => { webBrowser.LoadURL(openURL); });
      });
    }

    /// <summary>
    /// Keeps at most one crate manager: the first call creates it in a new panel, and later calls
    /// select its existing tab by turning IsOn on.
    /// </summary>
    public void ActivateCrateMgr()
    {
      if (_crateMgr == null)
      {
        AddPanel(panel =>
        {
          _crateMgr = Instantiate(_CrateMgrPrefab, null, false);
          panel.Content = _crateMgr;
        });
      }
      else
      {
        _crateMgr.ParentPanel.Tab.IsOn = true;
      }
    }

    public SysPanel SysPanel
    {
      get { return _sysPanel; }
    }

    /// <summary>
    /// Same single-instance pattern as ActivateCrateMgr; the new tab is labelled and given an actor
    /// asset ID before AddPanel refreshes it. With openSysCmdr set, the tab's actor is also
    /// invoked, and the hosting panel is returned either way.
    /// </summary>
    public DockPanel ActivateSystemPanel(bool openSysCmdr = false)
    {
      if (_sysPanel == null)
      {
        AddPanel(panel =>
        {
          _sysPanel = Instantiate(_SysPanelPrefab, null, false);
          panel.Content = _sysPanel;
          panel.Tab.Text = "System";
          panel.Tab.VisorActor.ActorAssetID = "sys/sys";
        });
      }
      else
      {
        _sysPanel.ParentPanel.Tab.IsOn = true;
      }

      if (openSysCmdr) 
        _sysPanel.ParentPanel.Tab.VisorActor.InvokeActor();

      return _sysPanel.ParentPanel;
    }

    /// <summary>
    /// Reading this property creates or selects the system panel as a side effect and returns its
    /// DockPanel as the dispatch.
    /// </summary>
    public virtual IActorDispatch HomeDispatch
    {
      get { return ActivateSystemPanel(); }
    }

    void Awake()
    {
      AppSession.Visors.Add(this);

      // Needs a Canvas among the parents; Camera comes from that canvas's worldCamera.
      Canvas = GetComponentInParent<Canvas>();
      Camera = Canvas.worldCamera;

      VisorLayer.VisorPanelPrefab = _VisorPanelPrefab;
      VisorLayer.Visor = this;

      Dock.TabActivated += OnPanelActivated;
      Dock.TabDeactivated += OnPanelDeactivated;
      Dock.TabClosed += OnPanelClosed;
    }

    void Start()
    {
      // A stored value below 0.001, such as 0 when nothing has been saved yet, counts as unset;
      // the scale is then derived from screen DPI and saved. For example, 160 DPI gives 160 *
      // 0.009 = 1.44.
      float scale = App.Settings.GetFloat("app-ui-scale/v4");
   
      if (scale < 0.001f)
      {
        scale = CameraEx.ScreenDPI();
        scale *= 0.009f;
        App.Settings.PutFloat("app-ui-scale/v4", scale);
      }

      Canvas.scaleFactor = scale;
      Dock.RootRegion.GetComponent<UnityEngine.UI.Image>().enabled = false;
    }

    void OnDestroy()
    {
      // Mirrors Awake, so a destroyed visor is dropped from the session list and gets no more tab
      // events.
      AppSession.Visors.Remove(this);
      Dock.TabActivated -= OnPanelActivated;
      Dock.TabDeactivated -= OnPanelDeactivated;
      Dock.TabClosed -= OnPanelClosed;
    }


    //========================================================================
    //   Geometry
    //========================================================================

    public Vector3 WorldToScreenPoint(Vector3 worldPt)
    {
      return Camera.WorldToScreenPoint(worldPt);
    }

    public Vector3 ScreenToWorldPoint(Vector2 screenPt)
    {
      // Casts a ray through the screen point and intersects it with the plane through the visor's
      // position, facing along its rotated back direction.
      var ray = RectTransformUtility.ScreenPointToRay(Camera, screenPt);
      float hit;
      new Plane(transform.rotation * Vector3.back, transform.position).Raycast(ray, out hit);
      return ray.GetPoint(hit);
    }

    public Vector3 ScreenToLocalPoint(Vector2 screenPt, Transform localTransform)
    {
      var worldPt = ScreenToWorldPoint(screenPt);
      return localTransform.InverseTransformPoint(worldPt);
    }


    //========================================================================
    //   Actors
    //========================================================================

    void OnRectTransformDimensionsChange()
    {
      // Skipped while inactive or disabled; otherwise the anchors are refitted before WorldRect is
      // cached, so the cache reflects the refitted rect.
      if (gameObject.activeInHierarchy && enabled)
      {
        fitIntoSafeArea();
        var rectTransform = transform as RectTransform;
        WorldRect = rectTransform.LocalToWorldRect();
      }
    }

    /// <summary>
    /// Builds a square spanning center ± radius in x and y from the actor's VisorPt and maps both
    /// corners into localTransform space. Min and Abs keep the width and height positive even when
    /// that transform flips an axis. Example: center (10, 20) and radius 5 give corners (5, 15) and
    /// (15, 25) before mapping.
    /// </summary>
    public bool GetActorLocalRect(IActor actor, Transform localTransform, out Rect localRect)
    {
      localRect = new Rect();

      if (actor == null)
        return false;

      VisorPt visorPt;
      actor.GetVisorPt(this, out visorPt);

      var minPt =
        localTransform.InverseTransformPoint(visorPt.center - new Vector3(visorPt.radius, visorPt.radius));
      var maxPt =
        localTransform.InverseTransformPoint(visorPt.center + new Vector3(visorPt.radius, visorPt.radius));
      // Returns false with localRect still all zeros for a null actor or a radius of zero or less.
      if (!visorPt.IsVisible)
        return false;

      var sz = maxPt - minPt;
      localRect.x = Mathf.Min(minPt.x, maxPt.x);
      localRect.y = Mathf.Min(minPt.y, maxPt.y);
      localRect.width = Mathf.Abs(sz.x);
      localRect.height = Mathf.Abs(sz.y);
      return true;
    }

    void fitIntoSafeArea()
    {
      var screenSz = new Vector2(Screen.width, Screen.height);
      var screenSafeArea = Screen.safeArea;

      // Turns the safe area into anchor fractions of the screen. For example, a 1000 x 2000 screen
      // with a safe area running from y 100 to 1900 gives min.y 0.05 and max.y 0.95; min.y is then
      // forced to 0.
      var min = new Vector2(screenSafeArea.min.x / screenSz.x, screenSafeArea.min.y / screenSz.y);
      var max = new Vector2(screenSafeArea.max.x / screenSz.x, screenSafeArea.max.y / screenSz.y);

      min.y = 0; // don't do safe-area adjusting on the bottom, to get traction on scroll views

      var rectTransform = transform as RectTransform;
      var deltaMin = min - rectTransform.anchorMin;
      var deltaMax = max - rectTransform.anchorMax;

      // The anchors are rewritten only when a corner has moved by more than a tiny squared
      // tolerance.
      if (deltaMin.sqrMagnitude > 0.0000001f || deltaMax.sqrMagnitude > 0.0000001f)
      {
        rectTransform.anchorMin = min;
        rectTransform.anchorMax = max;
      }
    }

    public List<DockPanel> OpenPanels
    {
      get { return _openPanels; }
    }

    public List<DockPanel> ActivePanels
    {
      get { return _activePanels; }
    }

    /// <summary>
    /// Creates the tab and panel from prefabs when none are given. The region is the one holding
    /// alongside if that is given; otherwise the dock's selected region if it can take more;
    /// otherwise the first region with no child panels, which then becomes selected. First throws
    /// InvalidOperationException if no such empty region exists.
    /// </summary>
    public DockPanel AddPanel(Action<DockPanel> onPanelAdded, DockTab tab = null, DockPanel panel = null,
      DockPanel alongside = null)
    {
      if (tab == null)
        tab = Instantiate(_tabPrefab, null, false);

      if (panel == null)
        panel = Instantiate(_panelPrefab, null, false);

      panel.ParentVisor = this;
      panel.Tab = tab;
      var parentRegion = alongside?.GetComponentInParent<Region>();

      if (parentRegion == null)
      {
        parentRegion = Dock.SelectedRegion;
        if (parentRegion == null || !Dock.SelectedRegion.CanAdd())
        {
          parentRegion = Dock.GetComponentsInChildren<Region>().Where(r => r.ChildrenPanel.childCount == 0)
            .First();

          parentRegion.IsSelected = true;
        }
      }

      var contentTransform = panel.transform;
      parentRegion.Add(tab, contentTransform);
      // The panel's scale is reset to one after Region.Add reparents it; the callback then sets
      // the content before UpdateTab, so the tab reflects values such as the "System" text.
      contentTransform.localScale = Vector3.one;
      onPanelAdded(panel);
      panel.Tab.UpdateTab();
      return panel;
    }

    void selectRegionIfRequired()
    {
      if (Dock.SelectedRegion == null || !Dock.SelectedRegion.CanAdd())
      {
        var region = Dock.GetComponentsInChildren<Region>().Where(r => r.ChildrenPanel.childCount == 0).First();
        region.IsSelected = true;
      }
    }


    //========================================================================
    //   Events
    //========================================================================

    void OnPanelActivated(Region region, Transform arg)
    {
      // Removing the panel before inserting it keeps each panel at most once in each list. For
      // example, activating C in an open list [A, B, C] gives [C, A, B].
      var panel = arg.GetComponent<DockPanel>();
      if (panel != null)
      {
        var i = _openPanels.IndexOf(panel);
        if (i >= 0)
          _openPanels.RemoveAt(i);
        _openPanels.Insert(0, panel);

        i = _activePanels.IndexOf(panel);
        if (i >= 0)
          _activePanels.RemoveAt(i);
        _activePanels.Insert(0, panel);
      }
    }

    void OnPanelDeactivated(Region region, Transform arg)
    {
      // A deactivated panel stays in the open list; only closing removes it there too.
      var panel = arg.GetComponent<DockPanel>();
      if (panel != null)
      {
        _activePanels.Remove(panel);
      }
    }

    void OnPanelClosed(Region region, Transform arg)
    {
      // Transforms without a DockPanel are ignored by all three tab handlers.
      var panel = arg.GetComponent<DockPanel>();
      if (panel != null)
      {
        _openPanels.Remove(panel);
        _activePanels.Remove(panel);
      }
    }
  }
}
