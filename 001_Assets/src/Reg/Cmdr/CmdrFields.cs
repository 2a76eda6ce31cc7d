using System;

namespace Plan.Cmdr
{

/// <summary>
/// Display fields of a <c>CmdrItem</c>.
/// </summary>
public struct CmdrItemFields
{
	public string			Title;
	public string			Subtitle;
	public string			Tooltip;
	public CmdrItemFlags	Flags;
	public CellTypeID		CellTypeID;
	public string			ItemValue;
	public string			IconID;
}

/// <summary>
/// Behavior flags of a <c>CmdrItem</c>.
/// </summary>
[Flags]
public enum CmdrItemFlags
{	PushesSubMenu		= 0x0001,
	IsMenu				= 0x0002,
	RegenOnPresent		= 0x0010,
	/// <summary>
	/// Values are single bits and may be combined; no member is zero, so the default value means no
	/// flags.
	/// </summary>
	ReadyForLayout		= 0x1000,
}


}
