// Stand-in for the Battlehub DockPanels store asset: the dock (DockPanel), its regions (Region) and their tabs (Tab).
// A region holds tab headers, side by side, and their content; one tab of a region is on and its content shown. Tabs ask
// their ITabDelegate before closing. Nothing is drawn; no drag-docking.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Battlehub.UIControls
{
	public static class RectTransformExtensions
	{
		/// <summary>Fills the parent: anchors at its corners, no offsets.</summary>
		public static void Stretch(this RectTransform rt)
		{
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			rt.anchoredPosition = Vector2.zero;
		}
	}
}

namespace Battlehub.UIControls.DockPanels
{
	public interface ITabDelegate
	{
		void OnTabAttemptClose(Tab tab);
		void OnTabClosing(Tab tab);
		void OnTabVisible(Tab tab, bool isVisible);
	}

	/// <summary>The dock: its root region, the selected region and the tab events of all its regions (content transform).</summary>
	public class DockPanel : UIBehaviour
	{
		[SerializeField] Region m_rootRegion;

		public event Action<Region, Transform> TabActivated;
		public event Action<Region, Transform> TabDeactivated;
		public event Action<Region, Transform> TabClosed;

		public Region RootRegion => m_rootRegion;
		public Region SelectedRegion { get; internal set; }

		internal void raiseActivated(Region r, Transform content) => TabActivated?.Invoke(r, content);
		internal void raiseDeactivated(Region r, Transform content) => TabDeactivated?.Invoke(r, content);
		internal void raiseClosed(Region r, Transform content) => TabClosed?.Invoke(r, content);
	}

	/// <summary>A region of the dock: tab headers under TabPanel, their content under ContentPanel, child regions under ChildrenPanel.</summary>
	public class Region : UIBehaviour
	{
		[SerializeField] Transform m_tabPanel;
		[SerializeField] Transform m_contentPanel;
		[SerializeField] Transform m_childrenPanel;
		readonly List<Tab> _tabs = new List<Tab>();

		public Transform ChildrenPanel => m_childrenPanel;
		DockPanel Root => GetComponentInParent<DockPanel>(true);

		public bool IsSelected
		{
			get => Root != null && Root.SelectedRegion == this;
			set {
				var root = Root;
				if (root == null) return;
				if (value) root.SelectedRegion = this;
				else if (root.SelectedRegion == this) root.SelectedRegion = null;
			}
		}

		/// <summary>Tabs go only into a region without child regions.</summary>
		public bool CanAdd() => m_childrenPanel == null || m_childrenPanel.childCount == 0;

		/// <summary>Adds the tab and its content, and turns the tab on.</summary>
		public void Add(Tab tab, Transform content)
		{
			tab.transform.SetParent(m_tabPanel != null ? m_tabPanel : transform, false);
			content.SetParent(m_contentPanel != null ? m_contentPanel : transform, false);
			tab.region = this;
			tab.content = content;
			_tabs.Add(tab);
			layoutTabs();
			content.gameObject.SetActive(false);
			tab.IsOn = true;
		}

		// the tab headers side by side along the tab strip, from its left end
		void layoutTabs()
		{
			float x = 0;
			foreach (var tab in _tabs) {
				var rt = (RectTransform)tab.transform;
				rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 0.5f);
				rt.anchoredPosition = new Vector2(x, 0);
				x += rt.rect.width;
			}
		}

		internal void turnedOn(Tab tab)
		{
			foreach (var other in _tabs.ToArray())
				if (other != tab) other.IsOn = false;
			Root?.raiseActivated(this, tab.content);
		}
		internal void turnedOff(Tab tab) => Root?.raiseDeactivated(this, tab.content);

		internal void remove(Tab tab)
		{
			int i = _tabs.IndexOf(tab);
			if (i < 0) return;
			_tabs.RemoveAt(i);
			layoutTabs();
			Root?.raiseClosed(this, tab.content);
			if (tab.IsOn && _tabs.Count > 0) _tabs[Mathf.Min(i, _tabs.Count - 1)].IsOn = true;
		}
	}

	/// <summary>A tab header: a click turns it on; its close button asks its delegate (OnTabAttemptClose), Close() closes it.</summary>
	public class Tab : UIBehaviour, IPointerClickHandler
	{
		[SerializeField] protected Image m_img;
		[SerializeField] TextMeshProUGUI m_text;
		[SerializeField] Button m_closeButton;
		bool _isOn;
		internal Region region;
		internal Transform content;

		public ITabDelegate TabDelegate { get; set; }

		public string Text
		{
			get => m_text != null ? m_text.text : name;
			set { if (m_text != null) m_text.text = value; else name = value; }
		}

		public bool IsOn
		{
			get => _isOn;
			set {
				if (_isOn == value) return;
				_isOn = value;
				if (content != null) content.gameObject.SetActive(value);
				TabDelegate?.OnTabVisible(this, value);
				if (region == null) return;
				if (value) region.turnedOn(this); else region.turnedOff(this);
			}
		}

		protected override void Awake()
		{
			if (m_closeButton != null) m_closeButton.onClick.AddListener(attemptClose);
		}

		void attemptClose()
		{
			if (TabDelegate != null) TabDelegate.OnTabAttemptClose(this);
			else Close();
		}

		public void OnPointerClick(PointerEventData eventData) => IsOn = true;

		/// <summary>With a delegate, tells it (OnTabClosing) and leaves the closing to it; without, removes the tab and its content.</summary>
		public void Close()
		{
			if (TabDelegate != null) { TabDelegate.OnTabClosing(this); return; }
			region?.remove(this);
			if (content != null) Destroy(content.gameObject);
			Destroy(gameObject);
		}
	}
}
