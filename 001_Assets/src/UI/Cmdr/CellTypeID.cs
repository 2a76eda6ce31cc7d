using System;

namespace Plan.Cmdr
{

/// <summary>
/// Each <c>CellSection</c> overriden MonoBehavior has a <c>CellSectionID</c>.
/// </summary>
public enum CellSectionID
{	MenuHeader	                    = 1,
	MenuFooter	                    = 2,

	ItemHeader	                    = 3,
	TextEditSection                 = 4,
	ColorPickerSection              = 5,
	Button	                        = 6,
	ImageSection                   	= 7,
	ToggleSection                   = 8,

	/// <summary>
	/// NumTypes is 9: one past the highest ID, because IDs start at 1.
	/// </summary>
	NumTypes
}

/// <summary>
/// Layout progress of an <c>ItemCell</c>.
/// </summary>
public enum CellStatus : ushort
{	NeedsItemReload,
	NeedsWidthReset,
	NeedsLayout,
	LayoutComplete
}
	
/// <summary>
/// User settings depend on <c>CmdrItem</c> type; CellTypeID allows us to distinguish between types
/// without casting. We use it to
///
/// ( a ) select the correct <c>LayoutWidget</c> to display, and
/// ( b ) tune user settings depending on the UI context.
/// </summary>
[Flags]
public enum CellTypeID
{	Null				= 0x00,
	
	ButtonCell			= 0x0040,
	StdCell				= 0x0008,			// default cell, no im
	/// <summary>
	/// Composite types include the StdCell bit 0x0008, so Image, TextEdit, ColorPicker and Toggle
	/// cells all test true for StdCell; ButtonCell does not.
	/// </summary>
	ImageCell			= 0x0088,			// has a thumbnail
	
	TextEditCell		= 0x0018,			// editable text string
	MenuHeaderCell		= 0x0002,
	MenuFooterCell		= 0x0004,
	ColorPickerCell		= 0x0028,			// 0x0020 | 0x0008
	ToggleCell			= 0x0100 | 0x0008
}

}  // ns Plan.Cmdr
