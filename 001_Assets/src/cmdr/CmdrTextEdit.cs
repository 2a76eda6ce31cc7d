using System;
using System.Diagnostics;
using Plan.Common;
using DrabeTo.Repo;
using SimpleJSON;
using Debug = UnityEngine.Debug;

namespace Plan.Cmdr
{
// Allows external in-line modification to control via events
//
public class CmdrTextEdit : CmdrItemControl
{
	public string				Placeholder = "(None)";								// placeholder until a value is set, or clear value

	public int					CharLimit;
	public int					LineLimit;
	public bool					IsMultiLine;

	public Action<CellContent>	OnSubmitContent;

	public static CmdrTextEdit AddToMenu(CmdrItem menu, string title, string storeKey, IStore store)
	{
		// The store is set on the control itself, so GetContentText works before AddItem gives the
		// control a parent.
		var		editCtrl	= new CmdrTextEdit() { StoreKey = storeKey, Store = store };

		editCtrl.PushesSubMenu	= true;
		editCtrl.Title			= title;
		// With no key, Subtitle stays null. An empty stored value shows Placeholder.
		editCtrl.Subtitle		= storeKey != null ? editCtrl.GetContentText(true) : null;
		editCtrl.CellTypeID		= CellTypeID.StdCell;
		editCtrl.BindInvoke((ref CmdrEvent evt) => {
			var			edit	= evt.Item as CmdrTextEdit;

			edit.onCellInvoked();
		} );

		// The closure uses editCtrl because evt.Item here is the edit menu, not the control.
		editCtrl.BindHandler(CmdrEventID.SubmitContent, (ref CmdrEvent evt) => {
			editCtrl.onSubmit(evt.Content as CellContent);
		}, 1);

		menu.AddItem(editCtrl);

		return editCtrl;
	}


	private void onSubmit(CellContent content)
	{
		ContentText				= content.str;
		// An empty submission stores the empty string but shows Placeholder.
		Subtitle				= string.IsNullOrEmpty(content.str) ? Placeholder : content.str;
		Cell.MarkForRegen();

		// notify derived classes
		OnSubmitContent?.Invoke(content);
	}


	// Access Store or return the default if no store or no value
	public string GetContentText(bool placeholder=false)
	{
		string	val		= Store?.GetStr(StoreKey) ?? null;
		
		// An empty string is treated the same as a missing value.
		if (val == null || val.Length == 0) {
			if (!placeholder) {
				return null;
			}
			return Placeholder;
		} 
		else {
			return val;
		}
	}

	// Put in a new value into the store
	public string ContentText
	{
		get { return GetContentText(); }
		// With no store the value is dropped.
		set { Store?.PutStr(StoreKey, value); }
	}


	// Cell invocation creates a sub-menu
	private void onCellInvoked()
	{
		CmdrItem			menu		= new CmdrItem() { ParentItem = this, IconID = IconID, Title = Title, IsMenu = true };
		
		CmdrItem			editItem	= menu.AddItem(Title, IconID, CellTypeID.TextEditCell, Subtitle);
		CmdrItem			action		= menu.AddItem("Submit", "button/enter", CellTypeID.ButtonCell);

		action.BindInvoke((ref CmdrEvent evt) => {
			// Finalize editing first
			CellContent			content		= new CellContent();
			// If the edit row was never displayed, Cell is null and an empty CellContent is
			// submitted.
			editItem?.Cell?.ExportContent(content);

			// RootMenu != evt.Item.ParentItem
			CmdrEvent evt2 = new CmdrEvent() {
				Item = editItem.ParentItem,
				EventID = CmdrEventID.SubmitContent,
				Content = content,
			};
			// Raised on the edit menu, which has no handler, so it bubbles to this control at
			// depth 1 and matches the SubmitContent handler bound there.
			editItem.ParentItem.InvokeHandlers(ref evt2);

			// The pop comes after the submit handler has run.
			evt.Ctx.PopMenu();
		});

		Ctx.PushMenu(menu);
	}
}
}
