using System;

namespace Plan.Cmdr
{

/// <summary>
/// <c>CmdrFlags</c> for an event that causes a change to the <c>CmdrItem</c> hierarchy.
/// </summary>
[Flags]
public enum CmdrFlags
{	ReplaceState	= 0x0001,			// push items with this flag replaces the present state stack
	/// <summary>
	/// Bits may be combined; 0 means neither, and that is the default for PushMenu and PopMenu.
	/// </summary>
	DontAnimate		= 0x0010,
}


}  // ns Plan.Cmdr
