using UnityEngine;
using UnityEngine.UI;

using Plan.Common;

using DrabeTo;
using DrabeTo.Repo;


namespace Plan.Cmdr
{

/// <summary>
/// A MonoBehavior that overrides <c>CellSection</c> to display a toggle switch.
/// </summary>
public class ToggleSection : CellSection
{	[SerializeField] Button			_button;

	bool							_toggledOn;
	/// <summary>
	/// Starts true so the first ApplyItemToCell reads the stored value; after that only ApplyTheme
	/// sets it again.
	/// </summary>
	bool							_refreshValue = true;

	public override CellSectionID SectionID				=> CellSectionID.ToggleSection;

	// implement CellSection
	//
	public override void ApplyTheme(LayoutInfoIN IN)
	{ _refreshValue = true;													// stored value may have changed; reread it
	}
	
	/// <summary>
	/// Sends the new value as the event Content and does not write the store here; the sprite
	/// changes at the next DoLayout.
	/// </summary>
	public void OnToggle()
	{	_toggledOn = !_toggledOn;
		
		CmdrEvent evt = new CmdrEvent() { Item = Item, EventID = CmdrEventID.ItemInvoked, Content = _toggledOn };
		Item.InvokeHandlers(ref evt);
	}
	
	public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
	{ if(_refreshValue)
	    {	var toggle = item as CmdrToggle;
		
			_toggledOn = toggle.Store.GetBool(toggle.StoreKey);			// lets CmdrToggle read data from IStore on each ApplyItemToCell(), so can change without UI rebuild
			_refreshValue = false;
		}
	}
		
	public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
	{ Vector2 buttonSz = IN.Theme.ApplySprite(_toggledOn ? "button/toggled-on" : "button/toggled-off", _button.image, IN.ThumbnailSz, makeNativeSize:true);
			
			// Centers the button vertically; e.g. a 40-high cell and a 24-high button give a top
			// inset of 8.
			_button.image.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0.5f * (ioCellHeight - buttonSz.y), buttonSz.y);				// center thumb vertically in cel
			
			var thumbRT = _button.image.rectTransform;
			thumbRT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, IN.Inset.R, buttonSz.x);					// align right edges
	}
	
}



}  // ns Plan.Cmdr
