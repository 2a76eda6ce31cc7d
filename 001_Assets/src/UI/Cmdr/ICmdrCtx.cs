using UnityEngine;

using DrabeTo;

namespace Plan.Cmdr
{
// ======================================================================================================================================
// 		interface ICmdrCtx
// ======================================================================================================================================
/// <summary>
/// 'CmdrCtx' is a collection of 'CmdrMenus' and maintains the stack-state of the context. <c>ICmdrCtx</c> provides
/// application access to this context stack to allow application-level menu navigation (ie "Back" button).
/// </summary>
public interface ICmdrCtx
{
    CmdrRoot RootMenu { get; }
	IActor ParentActor { get; }
	
	MonoBehaviour HostBehaviour { get; }						// hosting mono behavior; used by client to implement delayed calls (e.g HostBehaviour.StartCoroutine)
	
	// Programmatically change the current menu level or close the context (cf iframes).
	//
	//	PushMenu() and PopMenu() should be called from the MonoBehavior thread
	//
	CmdrItem GetMenu(int stackIndex = 0);						// current menu page

	/// <summary>
	/// With the default 0 the page is pushed on top. ReplaceState makes it replace the present
	/// state stack, as described in CmdrFlags.
	/// </summary>
	void PushMenu(CmdrItem page, CmdrFlags flags = 0);
	void PopMenu(CmdrFlags flags = 0);

	void CloseCtx(bool animate = true);
	void QueueRegen(bool animate = true);						// regen CmdrItems marked with INeedsRegen (useful when app data changes)
}


}  // ns Plan.Cmdr
