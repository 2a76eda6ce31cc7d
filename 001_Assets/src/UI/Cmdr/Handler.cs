namespace Plan.Cmdr
{

// ===========================================================================================================================
//		delegate Handler
// ===========================================================================================================================
/// <summary>
/// C# language delegate calltypes for callbacks based on a <c>CmdrEvent</c>
/// </summary>
public delegate void Handler(ref CmdrEvent cmdrEvent);

}  // ns Plan.Cmdr
