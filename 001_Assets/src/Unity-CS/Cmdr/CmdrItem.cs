// Commodore v2.12  June 2020 // v2.11  April 2020 // v2.10  Feb 2020
using System;
using System.Collections.Generic;
using Plan.Common;
using DrabeTo.Repo;
using SimpleJSON;
using UnityEngine;

namespace Plan.Cmdr
{
// Used to describe *any* CmdrItem (non-null args)
public class CmdrItemAttrib
{
	/// <summary>
	/// Matched against how far up the event has bubbled from its origin item; a negative value
	/// matches any depth.
	/// </summary>
	public readonly int			DepthScope;
	public readonly UIPropID	PropID;
	public readonly string		PropVal;
	public readonly CmdrEventID EventID;
	public readonly Handler		EventHandler;

	// Use for a wildcard prop - i.e. propID=Null
	public CmdrItemAttrib(UIPropID propID, string propValue, Handler eventHandler, int depthScope=0)
	{
		DepthScope		= depthScope;
		PropID			= propID;		// for looking up UIProp or ICmdrPropIni values
		PropVal			= propValue;	// UIProp values are strings on Cmdr side
		// With a null handler the EventID is 0, so the attribute only supplies a property value to
		// MapProperty and answers no event.
		EventID			= eventHandler != null ? CmdrEventID.PropertyInvoked : 0;
		EventHandler	= eventHandler;
	}

	// Use for a 1:1 match between eventID and eventHandler
	public CmdrItemAttrib(CmdrEventID eventID, Handler eventHandler, int depthScope=0)
	{
		DepthScope		= depthScope;
		PropID			= UIPropID.Null;
		PropVal			= null;			// for CPropertyAdjust
		EventID			= eventID;
		EventHandler	= eventHandler;
	}
}


	// Primary unit of interface on the dispatch side. Serves in two roles:
	//	submenu holder for interconnected CmdrItems, or an invocable item
	//
	public class CmdrItem
	{
		protected CmdrItemFields	_fields;
		protected Handler			_onInvoke;			// fast path for item invokation
		public CmdrItem				ParentItem;			// Parent aka "this" or CmdrRoot if root
		/// <summary>
		/// Counts AttachMenu calls; each attached menu is opened by its own event ID, ItemInvoked
		/// plus this count.
		/// </summary>
		private int					_numSubMenus;		// for submenus of non-CmdrRoot menus
		#pragma warning disable 
		internal CmdrItem			_subItemsHead;		// Root holds submenus and/or actions for display, null if not flags.IsMenu
		internal CmdrItem			_nextItem;			// (submenu to sumbenu only; not item to menu)
		internal CmdrItem			_header;			// Dispatch only
		internal CmdrItem			_footer;			// Dispatch only
		#pragma warning restore
		/// <summary>
		/// Created lazily by BindAttrib; null means no handlers other than the _onInvoke fast slot.
		/// </summary>
		private List<CmdrItemAttrib> Attribs;			// Ways for handlers to keys off *any/all* CmdrItems
		protected IStore			_store;				// For controls, cvars, & settings features *only*, null for actions
		public ItemCell				Cell;				// Set only for client-side display-generated cells 

		// Serialized props copied to CellContent
		public string			Title						{ get { return _fields.Title;		} set { _fields.Title			= value; } }
		public string			Subtitle					{ get { return _fields.Subtitle;	} set { _fields.Subtitle		= value; } }
		public CellTypeID		CellTypeID					{ get { return _fields.CellTypeID;	} set { _fields.CellTypeID		= value; } }
		public string			ItemValue					{ get { return _fields.ItemValue;	} set { _fields.ItemValue		= value; } }
		public string			IconID						{ get { return _fields.IconID;		} set { _fields.IconID			= value; } }

		// Sugar for flags
		public bool				PushesSubMenu				{ get { return (_fields.Flags & CmdrItemFlags.PushesSubMenu) != 0; } set { if (value) _fields.Flags |= CmdrItemFlags.PushesSubMenu; else _fields.Flags &= ~CmdrItemFlags.PushesSubMenu; } }
		public bool				IsMenu						{ get { return (_fields.Flags & CmdrItemFlags.IsMenu) != 0; }
			set { if (value) { _fields.Flags |= CmdrItemFlags.IsMenu;
									// A cell type that is already set is kept; only an unset one
									// becomes MenuHeaderCell.
									if (_fields.CellTypeID == CellTypeID.Null) { _fields.CellTypeID = CellTypeID.MenuHeaderCell; }
								}
								else _fields.Flags &= ~CmdrItemFlags.IsMenu;
						}
		}
		
		public void AddFlags(CmdrItemFlags flags)				{ _fields.Flags |= flags; }
		/// <summary>
		/// True only when every bit in flags is set; passing 0 is always true.
		/// </summary>
		public bool HasFlags(CmdrItemFlags flags)				{ return _fields.Flags.HasFlag(flags); }

		public void Regen(bool forceRegen=false)
		{
			// NeedsRegen is cleared even when no RegenMenu handler responded.
			if (forceRegen || NeedsRegen) {
				Invoke(CmdrEventID.RegenMenu);
				NeedsRegen = false;
			}
		}

		public bool NeedsRegen	
		{ 
			// NeedsRegen is the inverse of the ReadyForLayout flag.
			get => (_fields.Flags & CmdrItemFlags.ReadyForLayout) == 0;
			set { if (value)	_fields.Flags &= ~CmdrItemFlags.ReadyForLayout;
				  else			_fields.Flags |=  CmdrItemFlags.ReadyForLayout; }
		}
		

		// ========== UIProp Binding
		// prop:key => value
		public virtual string MapProperty(UIPropID propID)
		{
			string		val		= null;
			bool		found	= false;

			// first, check for externally-bound property
			for (int i = 0, e = Attribs?.Count ?? 0; i < e; i++) {			// for c# "accomodation"
				CmdrItemAttrib		attrib = Attribs[i];

				// The first attribute with this prop ID wins, even if its value is null, and it
				// then suppresses the built-in defaults below.
				if (attrib.PropID == propID) {
					val			= attrib.PropVal;
					found		= true;
					break;
				}
			}

			// second, check for child polymorph-based adjustments/assignments
			if (!found) {
				// Only these two prop IDs have defaults; any other unbound prop maps to null.
				switch(propID) {
				  case UIPropID.InfoIndicator:
					if (this.PushesSubMenu) {
						val		= "button/nav-push";		// <sys_gfx ns="sys" key="nav-push">
					}
					break;
				  case UIPropID.CellBackground:
					switch(this.CellTypeID) {
					  case CellTypeID.MenuHeaderCell:		val = "sys/cell/menu-header";	break;	// <selgrp id="sys_cell" val="menu-header">MenuHeaderCell</selgrp>
					  case CellTypeID.MenuFooterCell:		val = "sys/cell/menu-footer";	break;	// <selgrp id="sys_cell" val="menu-footer">MenuFooterCell</selgrp>
					  default:								val = "sys/cell/menu-item";		break;	// <selgrp id="sys_cell" val="menu-item">StdCell</selgrp>
					}
					break;
				}
			}

			return val;
		}

		public virtual void ApplyJSON(JSONNode src)
		{
			string		str;

			if ((str = (string)src["title"]) != null)	Title			= str;
			if ((str = (string)src["subtitle"]) != null) Subtitle		= str;
			if ((str = (string)src["value"]) != null)	ItemValue		= str;
			if ((str = (string)src["icon"]) != null)	IconID			= str;

			CellTypeID	cellTypeID	= CellTypeID.StdCell;

			if (this.CellTypeID == CellTypeID.StdCell || (str = (string)src["cell"]) != null) {
				// parse the given UI/CellTypeID or revert to CmdrItem default of StdCell
				if (!Enum.TryParse<CellTypeID>(str, true, out cellTypeID)) {
					cellTypeID = CellTypeID.Null;
				}
			}
				
            // Only an item whose type is still Null takes a type from JSON. A type set beforehand
            // is kept. With no "cell" key the type becomes StdCell; an unparseable name leaves it
            // Null.
            if (this.CellTypeID == CellTypeID.Null) {											// sub classes can override
				this.CellTypeID = cellTypeID;
			}
		}


		// ========== Sub
		// Attaches a unique new CmdrRoot menu instance to this item that will open on an ItemInvoked event
		public CmdrItem AttachMenu(string menuTitle, Handler regenHandler = null)
		{
			CmdrItem		subMenu;
			CmdrEventID		subMenuEventID;

			// premptively add CmdrRoot as our submenu if a second sibling requests us do presume a parent IsMenu
			if (menuTitle == null && _numSubMenus == 0) {
				menuTitle	= Title;
			}

			subMenu			= new CmdrItem {
				ParentItem	= this,
				_fields		= new CmdrItemFields()
								{
									Title		= menuTitle,
								}
			};

			// The first submenu opens on ItemInvoked, the second on ItemInvoked+1, and so on. A
			// plain Invoke(ItemInvoked) reaches only the first one.
			subMenuEventID	= CmdrEventID.ItemInvoked + _numSubMenus; _numSubMenus++;

			subMenu.IsMenu	= true;
			if (regenHandler != null) {
				subMenu.BindHandler(CmdrEventID.RegenMenu, regenHandler);	// now all sub-menus get this event call forwarded to them
			}

			PushesSubMenu	= true;
			// The lambda captures this subMenu instance, so every invoke pushes the same menu
			// object.
			BindHandler(subMenuEventID, (ref CmdrEvent evt) => { evt.Ctx.PushMenu(subMenu); } );

			return subMenu;
		}

		// Attach a callback to an specific event for menus and/or controls
		public void BindHandler(CmdrEventID forEventID, Handler handler, int depthScope=0)
		{
			BindAttrib(new CmdrItemAttrib(forEventID, handler, depthScope));
		}
		
		// Primary creator of ICoreActionHandler duck-typing
		public void BindInvoke(Handler handler, int depthScope=0)
		{
			BindHandler(CmdrEventID.ItemInvoked, handler, depthScope);
		}
		 
		// Use for implementing item status updates, e.g. tab menus, etc.
		public bool RespondsToEvent(CmdrEventID eventID)
		{
			CmdrEvent	evt		= new CmdrEvent() { Item = this, SkipHandlers = true, EventID = eventID };
			// SkipHandlers turns this into a dry run: matching handlers are counted but not
			// called.
			return InvokeHandlers(ref evt, 0) > 0;
		}

		protected static void InvokeHandler(ref CmdrEvent evt, Handler handler)
		{
			handler(ref evt);
		}

		// Issue invokation to handlers @depth, returns # of handlers called if !evt.SkipHandlers, otherwise > 0 indicates handler exists at any depth
		//
		public int InvokeHandlers(ref CmdrEvent evt, int depth=0)
		{
			int		numExec			= 0;

			// NOTE: delta - 2.12 is no longer calling parentItem._onExec for most case, as it was, WAS, an unsual call out that really not needed

			// fast path
			if (evt.EventID == CmdrEventID.ItemInvoked && depth == 0 && _onInvoke != null) {
				if (!evt.SkipHandlers) InvokeHandler(ref evt, _onInvoke);
				numExec++;
			}

			// parse CmdrItemAttributes
			for (int i = 0, e = Attribs?.Count ?? 0; i < e; i++) {
				CmdrItemAttrib	attrib	= Attribs[i];

				// check match between given event
				if (attrib.EventID == evt.EventID) {
					// A scope of 1 fires when the event comes from a direct child that has no
					// handler of its own, e.g. a picker menu's sub-items.
					if (attrib.DepthScope < 0 || depth == attrib.DepthScope) { 	// method scope before exec?
						// uses exact execute method on generic CItemAction
						if (evt.EventID != CmdrEventID.PropertyInvoked || evt.PropID == attrib.PropID) {
							if (!evt.SkipHandlers) InvokeHandler(ref evt, attrib.EventHandler);
							numExec++;
						}
					}
				}
			}

			// propogate event to parents if we got nothin' - while we *should* check interest in event, we already did *above*
			if (numExec == 0 && evt.EventID < CmdrEventID.SelfOnlyEvents && ParentItem != null) { // client (uie) side uses custom event ids that we do not want to be handled by cmdr
				numExec				+= ParentItem.InvokeHandlers(ref evt, depth+1);
			}

			return numExec;
		}

		// convenience callout point to do stuff on any events given to handlers associated with this item, usually encapsulating an actor-based delegate
		public bool Invoke(CmdrEventID eventID, IActor actor=null, UIPropID propID=UIPropID.Null)
		{
			CmdrEvent		evt		= new CmdrEvent() { Item = this, Actor = actor, PropID = propID, EventID = eventID };

			return InvokeHandlers(ref evt, 0) > 0;
		}


		// ========== Chain
		// Navigate up through menus to CmdrRoot
		public CmdrCtx Ctx									{ get { return RootMenu.Ctx; } }
		
		// Navigate up the submenu to the CmdrRoot (with .Owner)
		public CmdrRoot RootMenu
		{
			get
			{
				// iterative for depth while efficently verifying parents & downcast on termination
				CmdrItem		cur;
				CmdrItem		tmp		= ParentItem;
				if (tmp != null) {
					// Walks up to the topmost ancestor. The result is null when that ancestor is
					// not a CmdrRoot.
					for (cur = tmp; (tmp = cur.ParentItem) != null; cur = tmp) ;
					return cur as CmdrRoot;
				}
				return this as CmdrRoot;
			}
		}

		public IStore Store
		{
			get
			{
				CmdrItem		cur		= this;

				// The nearest store wins, whether it is set on this item or on any ancestor.
				do { 
					IStore	store	= cur._store;

					if (store != null) {
						return store;
					}
					cur			= cur.ParentItem;
				} while (cur != null);

				return null; // none found
			}

			set { _store			= value; }
		}


		// ========== Iter
		// Clears any associated items still in effect
		public void RemoveAll() 
		{
			// Requires CmdrDispatch.Instance to be set. Only the head link is cleared; the
			// detached items keep their own links.
			for (CmdrItem cur = _subItemsHead; cur != null; cur = cur._nextItem) {
				if (cur.Cell != null)
					CmdrDispatch.Instance.CellPool.Reclaim(cur.Cell);		// their cells go back to the pool too
			}
			_subItemsHead	= null;
		}
		
		// Appends the item to the end of this menu's items
		public void AddItem(CmdrItem itemToAdd)
		{
			itemToAdd.ParentItem = this;
			
			// Walks to the tail on every append, so adding n items costs O(n²). An empty menu
			// takes the item as its head.
			for (CmdrItem cur = _subItemsHead; ; cur = cur._nextItem) {
				if (cur == null) {
					_subItemsHead = itemToAdd;
					break;
				}
				if (cur._nextItem == null) {
					cur._nextItem = itemToAdd;
					break;
				}
			}

			// end of menu is advertized to cell pool when cmdr handles RegenMenu
		}


		// ========== Initializer Sugar
		// Wrapper that includes setting title & iconID - returns self for convenience
		public CmdrItem AddItem(string itemTitle, string iconID=null, CellTypeID cellType=CellTypeID.StdCell, string itemSubtitle=null)
		{
			CmdrItem		item		= new CmdrItem();

			item.Title = itemTitle;
			item.Subtitle = itemSubtitle;
			item.CellTypeID = cellType;
			item.IconID = iconID;

			AddItem(item);

			return item;
		}

		public CmdrItem AddMenu(string menuTitle, string iconID, CmdrItemFlags menuFlags, Handler regenHandler)
		{
			// Returns the entry row in this menu. The submenu hangs off that row, and menuFlags go
			// to the submenu.
			CmdrItem		item		= AddItem(menuTitle, iconID);
			item.AttachMenu(menuTitle, regenHandler).AddFlags(menuFlags);
			return item;
		}
		public CmdrItem AddMenu(string menuTitle, string iconID=null, Handler regenHandler=null)
		{
			return AddMenu(menuTitle, iconID, 0, regenHandler);
		}


		public CmdrItem AddItems(string jsonPathname, List<CmdrItem> allItems = null)
		{
			// Resources.Load returns null for a missing path, and .text then throws.
			JSONNode	root		= JSON.Parse(UnityEngine.Resources.Load<TextAsset>(jsonPathname).text);
			CmdrItem	firstItem	= null;

			for (int i = 0, e = root.Count; i < e; i++) {
				JSONObject  src			= root[i].AsObject;
				string		actionType	= src["type"].Value;
				
				CmdrItem	loadItem		= null;

				// Types other than "picker" and "toggle" are skipped. firstItem stays null until a
				// supported type is loaded.
				if (actionType == "picker") {
					loadItem			= CmdrItemPicker.AddToMenu(this, src);
				}
				else if (actionType == "toggle") {
					loadItem			= CmdrToggle.AddToMenu(this, null, (string)src["key"]);
					loadItem.ApplyJSON(src);
				}
				
				// capture the first loaded item
				if (firstItem == null) {
					firstItem			= loadItem;
				}
			}
			
			return firstItem;
		}




		// preferred method of binding eventhandlers to events
		public void BindAttrib(CmdrItemAttrib attrib)
		{
			// normal options can be set directly in-line by owner
			if (attrib.EventID == CmdrEventID.ItemInvoked && attrib.DepthScope == 0 && _onInvoke == null) {
				_onInvoke = attrib.EventHandler;
				return;
			}
			if (Attribs == null) {
                Attribs = new List<CmdrItemAttrib>(4);
            }
			Attribs.Add(attrib);
		}
	};
}
