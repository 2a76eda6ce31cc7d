using Plan.Common;

namespace Plan.Cmdr
{
// Server holders
//
public class CmdrRoot : CmdrItem
{
	// propogates up from children
	public IActor		ParentActor;

	// different from _root
	public CmdrCtx		Ctx;

	public CmdrRoot()
	{
		// Roots are always menus. If no cell type is set, this also makes them MenuHeaderCell.
		IsMenu			= true;
	}
};
}
