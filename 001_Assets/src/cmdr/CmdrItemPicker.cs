using System.Diagnostics;
using Plan.Common;
using DrabeTo.Repo;
using SimpleJSON;
using Debug=UnityEngine.Debug;

namespace Plan.Cmdr
{
// Picker source driven by the "items" array of a JSON picker node
public class JSONPicker : ICmdrPicker
{
	private JSONNode		_pickerItem;
	private JSONArray		_subItems;

	public JSONPicker(JSONNode pickerItem)
	{
		_pickerItem			= pickerItem;
		// SetupPickerItem indexes this array, so idx must be below the count that GetPickerInfo
		// reports.
		_subItems			= _pickerItem["items"].AsArray;
	}

	public void GetPickerInfo(out int itemCount)
	{
		itemCount			= _subItems.Count;
	}

	public void SelectPickerItem(int idx)
	{
	}

	public void SetupPickerItem(int idx, CmdrItem subItem)
	{
		JSONNode	itemNode	= _subItems[idx];
		subItem.ApplyJSON(itemNode);
	}
}


// Designed for desktop-side item picker like radio buttons & list pickers, with built-in support for backed cvars via StoreKey
public class CmdrItemPicker : CmdrItemControl
{
	public ICmdrPicker		ICmdrPicker;

	public static CmdrItemPicker AddToMenu(CmdrItem menu, JSONNode pickerNode)
	{
		JSONPicker		json		= new JSONPicker(pickerNode);
		var				ipicker		= new CmdrItemPicker() { ICmdrPicker = json };

		// ApplyJSON runs before finishSetup so that StoreKey from "key" is set before the store
		// lookup.
		ipicker.ApplyJSON(pickerNode);
		ipicker.finishSetup(menu);

		return ipicker;
	}

	public static CmdrItemPicker AddToMenu(CmdrItem menu, string title, string storeKey, ICmdrPicker ipicker)
	{
		var		cmdrAction	= new CmdrItemPicker() { StoreKey = storeKey, ICmdrPicker = ipicker, Title = title, CellTypeID = CellTypeID.StdCell };

		cmdrAction.finishSetup(menu);

		return cmdrAction;
	}


	private void finishSetup(CmdrItem menu)
	{
		// marked asPushMenu since we'll really use this a a origin for the submenu, but codewise is a control not a menu item - do not mark asSubmMenu

		PushesSubMenu			= true;
		// Added before reading Store, because Store is found through ParentItem, which AddItem
		// sets.
		menu.AddItem(this);

		// preload Title & ItemValue from action "cvar" source or ICVarsSource, if present
		string		val		= Store?.GetStr(StoreKey) ?? null;							// temporary pickerValue for sugg naming
		CmdrItem	tmp		= new CmdrItem();											// amortize alloc
		ICmdrPicker			ipicker		= ICmdrPicker;
		int					numItems;
		ipicker.GetPickerInfo(out numItems);

		for (int i = 0; i < numItems; i++) {
			// A single scratch item is reused. Title and ItemValue are cleared each pass so that
			// values left from the previous entry cannot match.
			tmp.ItemValue		= null;
			tmp.Title			= null;
			ipicker.SetupPickerItem(i, tmp);

			// The entry whose value equals the stored value is chosen. With no stored value, the
			// first entry with an empty value is chosen. No match leaves Subtitle and ItemValue
			// unchanged.
			if ( (val == null && string.IsNullOrEmpty(tmp.ItemValue)) || tmp.ItemValue == val) {
				Subtitle		= tmp.Title;			// initialzie base item with new Title & CellTypeID
				ItemValue		= tmp.ItemValue;
				break;
			}
		}
	
		// setup a custom event handler to signal submenu push
		BindInvoke((ref CmdrEvent evt) => { (evt.Item as CmdrItemPicker).onPickerInvoked(); } );
	}
	

	// open the sub-item, (re-)gen all of them then push it onto the CmdrStack
	private void onPickerInvoked()
	{
		// create and push-up a submenu dynamically based upon protocol card
		CmdrItem		menu		= new CmdrItem() { ParentItem = this, IconID = IconID, Title = Title, IsMenu = true };
		// Depth 1: the sub-items have no handlers, so their ItemInvoked bubbles up one level to
		// this handler.
		menu.BindInvoke((ref CmdrEvent evt) => {						// wire up events to cmdr-side operator
			// N.B. radio buttons could work a little different and retain parentmenu
			string		itemVal	= evt.Item.ItemValue;

			// Picking the value that is already current only pops the menu.
			if (ItemValue != itemVal) {
				ItemValue			= itemVal;
				if (StoreKey != null) {
					Store.PutStr(StoreKey, evt.Item.ItemValue);
				}
				Invoke(CmdrEventID.ValueChanged);
				Subtitle			= evt.Item.Title;
				// Cell must already be set, i.e. the picker row must be displayed.
				Cell.MarkForRegen();
			}

			evt.Ctx.PopMenu();
		}, 1);


		// generate protocols for driving this picker
		ICmdrPicker					ipicker		= ICmdrPicker;
		int							numItems;
		ipicker.GetPickerInfo(out numItems);

		// The submenu and its items are rebuilt on every invoke.
		for (int i = 0; i < numItems; i++) {
			CmdrItem	subItem		= new CmdrItem();

			subItem.CellTypeID		= CellTypeID.StdCell;
			menu.AddItem(subItem);

			ipicker.SetupPickerItem(i, subItem);
		}

		RootMenu.Ctx.PushMenu(menu);
	}
};
}
