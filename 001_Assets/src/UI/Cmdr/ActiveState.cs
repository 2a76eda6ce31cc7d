namespace Plan.Cmdr
{
/// <summary>
/// Used by VisorCtl to track CmdrCtx animation.
/// </summary>
public enum ActiveState
{ 	Inactive,
	/// <summary>
	/// Same names and order as Plan.ActiveState, but a separate type with no implicit conversion.
	/// </summary>
	AnimateIn,
	Active,
	AnimateOut,
}


}  // ns Plan.Cmdr
