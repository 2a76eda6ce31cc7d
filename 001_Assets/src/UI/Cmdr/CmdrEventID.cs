using System;
namespace Plan.Cmdr
{

/// <summary>
/// Event ID for <see cref="IActor"/> class portal frames.
/// </summary>
public enum ActorEventID
{	Null,

	ActorInvoked,
}


// ===========================================================================================================================
//		enum CmdrEventID
// ===========================================================================================================================
/// <summary>
/// Event ID for a <c>CmdrItem</c>
/// </summary>
public enum CmdrEventID
{	Null,

  // Async events

	ReloadCell			= 10,				// update title, subtitle, icon, etc
	RelayoutCell		= 11,				// size may have changed... (maybe not supported)

  // Message appears up the stack to root
  // Control/Action events
  //
	ActorInvoked		= 100,
	/// <summary>
	/// Implicit values continue from 100: NavBack 101, OnCtxClosing 102, ItemValueChanged 103.
	/// </summary>
	NavBack,
	OnCtxClosing,
	ItemValueChanged,						// a picker cell can tell us that it has been changed.
	
  // Message appears only on the menu item
  // Control/Action events
  //
	ItemInvoked			= 200,
	/// <summary>
	/// Menu1Invoked through Menu4Invoked take 201 to 204, below the explicit 210 of SubmitContent.
	/// </summary>
	Menu1Invoked,
	Menu2Invoked,
	Menu3Invoked,
	Menu4Invoked,
	SubmitContent		= 210,				// submit content from a control to item for Item to commit, persist
    PropertyInvoked		= 220,				// {name:value} key/val pair; missave support for structured data in editable text field

// Lifecycle events
//  /.delegate can use for off-the-main-thread calls (MonoBehavior needed for this)
//
	SelfOnlyEvents		= 300,
	WillPushMenu,
	WillPopMenu,
	WillSuspendMenu,
	WillResumeMenu,
	RegenMenu,

// Item update events
//  Delegate possibilities...
//
	ValueChanged,
	/// <summary>
	/// This and ValueChanged continue the 300 range as 306 and 307, because no new base value
	/// starts them.
	/// </summary>
	GenerateTexture,
}

}  // ns Plan.Cmdr
