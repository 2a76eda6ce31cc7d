/*
 * A Tab tied to one DockPanel that shows an icon from its VisorActor's asset ID, an optional info
 * badge and a coloured status marker. Setting DockPanel also makes the panel the TabDelegate, so
 * tab callbacks reach it, and clearing it tells the VisorActor its scope is closing. The theme
 * proxy and VisorActor are fetched once in Awake and used by UpdateTab and by callers such as
 * DockPanel and WebBrowser.
 */
using System;
using DrabeTo;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Plan.Glyph;
using Plan.Common;
using Plan.Cmdr;

namespace Plan
{
public class DockTab : Tab
{
	[NonSerialized]
	private	int				_iconAssignment		= -1;
	
	private DockPanel		_DockPanel;
	public	static IGlyphRenderer	GlyphRenderer;
	
	[SerializeField]
	private Image			_infoImage;
	public	Image			StatusImg;
	private TabStatus		_tabStatus;
	public static Color32[]		StatusColors		= new Color32[]{new Color32(0,0,0,0),
																		new Color32(206,20,20,255),					// red
																		new Color32(255,93,0,255),					// orange
																		new Color32(243,180,103,255),				// yellow
																		new Color32(0,0,0,0),
																		new Color32(0,250,20,255)					// green
																	};
	
	[NonSerialized]
	private UIThemeProxy	_themeProxy;
	[NonSerialized]
	private VisorActor		_visorActor;
	
	public UIThemeProxy UIThemeProxy
	{
		get	{ return _themeProxy; }
	}

	protected override void Awake()
	{
		base.Awake();
		_themeProxy				= GetComponent<UIThemeProxy>();
		// The VisorActor sits on the tab's image object; DockPanel toggles it with visibility and
		// WebBrowser sets its asset ID and root menu.
		_visorActor				= m_img.GetComponent<VisorActor>();
	}
	
	public DockPanel DockPanel
	{
		get
		{
			return _DockPanel;
		}
		set
		{
			if (_DockPanel==value)
				return;
			
			_DockPanel			= value;
			TabDelegate			= _DockPanel;
			if (_DockPanel==null)
			{
				// Reached when DockPanel.Tab detaches this tab.
				_visorActor.OnScopeClosing(true);
			}
		}
	}
	

	public Sprite InfoBadge
	{
		set
		{
			bool showInfo			= (value!=null);
			_infoImage.gameObject.SetActive(showInfo);
			if (showInfo)
			{
				_infoImage.sprite	= value;
			}
		}
	}
	
	public void ApplyFingerprint(in byte[] seed)
	{
		if (seed!=null)
		{
			int seedLen					= seed.Length;
		}
	}
	
	public void DisplayStatus(TabStatus status)
	{
		if (_tabStatus!=status)
		{
			bool show					= status!=TabStatus.None;
			// The image is switched on or off only when entering or leaving None; a change between
			// two shown statuses only recolours it.
			if (_tabStatus==TabStatus.None || !show)
				StatusImg.gameObject.SetActive(show);
			_tabStatus					= status;
			if (show)
			{
				// Example: a status value of 2 reads StatusColors[1].
				var c					= StatusColors[(int)_tabStatus - 1];	// the colours are for the values after None
				StatusImg.color			= c;
			}
		}
	}

	public void UpdateTab()
	{
		_themeProxy.ResetAssignment(ref _iconAssignment,Plan.Common.AssetType.Image, _visorActor.ActorAssetID, m_img);
	}

	private	static Plan.Glyph.GlyphViewport	sGlyphViewport			= new Plan.Glyph.GlyphViewport(64,16);

	public VisorActor	VisorActor
	{
		get	{ return _visorActor; }
	}
}
}
