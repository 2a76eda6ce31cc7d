using System.Diagnostics;
using Plan.Common;
using DrabeTo.Repo;
using SimpleJSON;
using Debug = UnityEngine.Debug;

namespace Plan.Cmdr
{
// What, where & why combined
//
public struct CmdrEvent
{
	public CmdrItem			Item;							// finalized choice or subject of the event 
	/// <summary>
	/// When set, InvokeHandlers counts the matching handlers without calling them, so a caller can
	/// probe whether anything would respond.
	/// </summary>
	public bool				SkipHandlers;					// test for handler existence
	public CmdrEventID		EventID;
	public IActor			Actor;							// associated actor, if any, for notification handlers
	public UIPropID			PropID;							// valid for PropertyAdjust & PropetyInvoked *only*
	public object			Content;

	// for handlers
	public CmdrCtx			Ctx					{ get { return Item?.RootMenu.Ctx; } }
}
}
