//-------------------------------------------------------------------------------------------------
//	Wrapper for a	channel implementation.
//  Each ChAdapterInfo registered with the platform core allows multiple instances to be created
//  which are used to present channel UI and provide the glue code to the platform.
//-------------------------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using Plan.Common;
using Plan.Cmdr;
using DrabeTo;
using DrabeTo.Repo;
using DrabeTo.Crates;


namespace Plan {



//-------------------------------------------------------------------------------------------------
public class ChType {
	public const string				kTypeIDPrefix = "plan/ch/";

	public string					DisplayName;
	public string					TypeID;							// format: <domain/url-encoded>/<type-name> (ex: plan/ch/talk)
	public string					ShortDesc;
	public List<ChAdapter>			ChAdapters;						// instantiated CAs for this type that have been realized in the UI

	//---------------------------------------------------------------------------------------------
	public ChType (string displayName, string shortDesc=null) {
		this.DisplayName = displayName;
		string chName = displayName.ToLowerInvariant().Replace(" ", "-");
		this.TypeID = kTypeIDPrefix + chName;
		this.ShortDesc = shortDesc;
	}

	//---------------------------------------------------------------------------------------------
	public string IconID {
		// The icon is looked up by the type ID itself.
		get { return this.TypeID; }
	}
}


public class ChTypeRegistry {
	/// <summary>
	/// Keeps registration order; it is null until RegisterBuiltin runs.
	/// </summary>
	ChType[]						_chTypes;
	Dictionary<string, ChType>		_chTypesByDisplayName = new Dictionary<string, ChType>();

	public ChType[] ChTypesByName {
		get { return _chTypes; }
	}

	public ChType this [string displayName] {
		get {
			// TryGetValue leaves chType null for an unknown display name, so callers get null
			// rather than an exception.
			_chTypesByDisplayName.TryGetValue (displayName, out var chType);
			return chType;
		}
	}


	//---------------------------------------------------------------------------------------------
	public void RegisterBuiltin () {
		var builtinChTypes = new List<ChType> {
			new ChType("Calendar",	"Organize by time and date"),
			new ChType("Canvas", 	"Sketch, diagram, whiteboard"),
			new ChType("Files", 	"File sharing"),
			new ChType("Talk", 		"Private and group messaging"),
			new ChType("Space",		"Container for channels, links, files"),
			new ChType("Sheets", 	"Edit a collaborative spreadsheet"),
			new ChType("Notes", 	"Edit collaborative notes "),
		};

		_chTypes = builtinChTypes.ToArray();
		for (var i=0; i<builtinChTypes.Count; i++) {
			var typeInfo = builtinChTypes[i];
			// A repeated display name would overwrite the earlier entry in the dictionary while
			// both stay in the array.
			_chTypesByDisplayName[typeInfo.DisplayName] = typeInfo;
		}
	}
}

//-------------------------------------------------------------------------------------------------
/// <summary>
/// ChAdapters are bound to one specific channel (https uri composed of protocol, domain, path).  
/// </summary>
//-------------------------------------------------------------------------------------------------
public abstract class ChAdapter : ContentRect {

	/// <summary>
	/// Assigned by the factory that ChAdapterHelper builds, right after instantiation.
	/// </summary>
	public ChAdapterInfo			ChAdapterInfo;
	protected ChRoot				_chRoot;

	//-------------------------------------------------------------------------------------------------
	void OnEnable() {
		// Runs on each activation, so the theme and focus hooks are reapplied every time the
		// adapter is re-enabled.
		this.ApplyUITheme();
		this.OnTakeFocus();
	}

	private CmdrRoot GetChRootMenu () {
		var rootMenu = new CmdrRoot();
		rootMenu.Title = this.ChannelName;

		// Computed when the menu is built; the copy button's closure copies this same string.
		string publicURL = App.FormPublicURL(this.ChRoot.NodeURI.ChURI);
		var item = rootMenu.AddItem("Share",			"url",				CellTypeID.StdCell, publicURL);
		item.BindAttrib			(new CmdrItemAttrib(UIPropID.Accessory1,	"button/copy-to-clipboard", (ref CmdrEvent evt) => { Clipboard.Text = publicURL; }));

		rootMenu.AddMenu		("Channel Settings",	"sys/channel",		ShowChSettings);

		// Subclass hook runs after the Share item and the Channel Settings submenu are added, so
		// their entries follow these.
		buildChRootMenu(rootMenu);
		return rootMenu;
	}

	protected virtual void buildChRootMenu (CmdrRoot menu) {

	}

	//-------------------------------------------------------------------------------------------------
	public override void OnAddedToPanel() {
		base.OnAddedToPanel();

		DockTab tab = base.ParentPanel.Tab;
		// The tab shows StartingUp until OnChannelStart switches it to Idle.
		tab.DisplayStatus(TabStatus.StartingUp);
		tab.VisorActor.ActorAssetID = this.ChAdapterInfo.ChType.TypeID;
		// The tab builds the root menu on demand through this method rather than holding a
		// prebuilt one.
		tab.VisorActor.GetRootMenu = GetChRootMenu;
	}

	//---------------------------------------------------------------------------------------------
	public override void OnRemovingFromPanel() {
		// Channel teardown happens before the base removal logic.
		this.OnChannelClosing();
		base.OnRemovingFromPanel(); 
	}

	public NodeURI NodeURI {
		// Like ChRoot and ChannelName, this needs BindToChRoot to have run first; it dereferences
		// _chRoot.
		get { return _chRoot.NodeURI; }
	}

	public ChRoot ChRoot {
		get { return _chRoot; }
	}

	public void BindToChRoot (ChRoot chRoot) {
		this._chRoot = chRoot;
		// Routes the root's attribute changes into OnChAttribChanged on this adapter.
		_chRoot.BindToChAdapter(this);
	}

	//---------------------------------------------------------------------------------------------
	public string ChannelName {
		get {
			string chName = _chRoot.GetStr (ChRoot.kChAttrib_Name);
			if (string.IsNullOrEmpty(chName)) {
				// An unset or empty name falls back to the adapter name, so a Talk adapter shows
				// "Talk Channel".
				chName = this.ChAdapterInfo.Name + " Channel";
			}
			return chName;
		}
	}

	//---------------------------------------------------------------------------------------------
	public virtual void OnChannelStart() {
		// Syncs the channel attribute path before marking the tab idle; overrides call this first,
		// then start their own sync.
		_chRoot.StartSync();
		this.ParentPanel.Tab.DisplayStatus(TabStatus.Idle);
	}

	//---------------------------------------------------------------------------------------------
	/// <summary>
	///  handle any override/resize things here after a parent item or containing view recursively refreshes
	/// </summary>
	//---------------------------------------------------------------------------------------------
	public virtual void OnTakeFocus() {
	}

	//---------------------------------------------------------------------------------------------
	public virtual void ApplyUITheme() {
	}

	//---------------------------------------------------------------------------------------------
	protected virtual void OnChannelClosing() {
		this.gameObject.SetActive(false);
		// Object deactivation comes before the sync is cancelled; overrides do their own cleanup
		// and then call this.
		this._chRoot.CancelSync();
	}

	//---------------------------------------------------------------------------------------------
	public virtual void OnChAttribChanged (string attrib, string value) {
		if (attrib == "name") {
			// Only name and glyph update the tab; any other attribute is ignored here.
			this.ParentPanel.Tab.Text = value;
		}
		else if (attrib == "glyph") {
			var actor = this.ParentPanel.Tab.VisorActor;
			actor.ActorAssetID = value;
			// Setting the asset ID alone does not redraw; UpdateTab refreshes the tab.
			this.ParentPanel.Tab.UpdateTab();
		}
	}


	//---------------------------------------------------------------------------------------------
	private void ShowChSettings (ref CmdrEvent evt) {
		CmdrItem menu = evt.Item;
		CmdrTextEdit.AddToMenu(menu, "Channel Name", ChRoot.kChAttrib_Name, _chRoot).IconID = "sys/title";

		string glyph = _chRoot.GetStr(ChRoot.kChAttrib_Glyph);
		if (string.IsNullOrEmpty(glyph)) {
			// An empty stored glyph is treated as unset, so the item shows the default sys/glyph
			// icon and no subtitle.
			glyph = null;
		}
		menu.AddMenu("Channel Glyph", glyph != null ? glyph : "sys/glyph", ShowGlyphPicker).Subtitle = glyph;

		ChType chType = this.ChAdapterInfo.ChType;
		menu.AddItem("Channel Type", "sys/protocol", CellTypeID.StdCell, chType.DisplayName + " (" + chType.TypeID + ")");

		// The address uses the app link form, while the Share item uses the public URL form.
		string chURI = App.FormAppLink(this.ChRoot.NodeURI.ChURI);
		CmdrItem addrItem = menu.AddItem("Channel Address", "sys/fingerprint", CellTypeID.ImageCell, chURI);
		addrItem.BindAttrib(new CmdrItemAttrib(UIPropID.Accessory1, "button/copy-to-clipboard", (ref CmdrEvent copyEvt) => { Clipboard.Text = chURI; }, 0));
		// This item's image is generated from the channel ID by GenerateChGlyph.
		addrItem.BindHandler(CmdrEventID.GenerateTexture, GenerateChGlyph, 0);

		menu.AddItem("Community/Organization", "sys/community", CellTypeID.StdCell, this.ChRoot.NodeURI.DomainName);
	}

	//---------------------------------------------------------------------------------------------
	private void ShowGlyphPicker (ref CmdrEvent evt) {
		CmdrItem item = evt.Item;
		// Only assets flagged as both glyph and image, and not as surface, are offered.
		var filter = new AssetFilter {
			RequireFlags	= AssetFlags.IsGlyph | AssetFlags.IsImage,
			ExcludeFlags	= AssetFlags.IsSurface,
			OnAssetSelected	= (AssetNode asset) => {
				// The choice is stored as the channel's glyph attribute instead of being applied
				// to the tab directly.
				_chRoot.PutStr(ChRoot.kChAttrib_Glyph, asset.AssetURI);
			}
		};
		filter.SelectAsset(item);
	}

	//---------------------------------------------------------------------------------------------
	private void GenerateChGlyph (ref CmdrEvent genEvt) {
		// The glyph is generated from the UTF-8 bytes of the channel ID string.
		byte[] chID = Encoding.UTF8.GetBytes(this.ChRoot.NodeURI.ChID);
		Texture2D tex = AppSession.Instance.GenerateGlyph(chID, null);
		// Wraps the whole texture in a sprite with a centred pivot.
		Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		genEvt.Content = sprite;
	}
}
	

}  // Plan
