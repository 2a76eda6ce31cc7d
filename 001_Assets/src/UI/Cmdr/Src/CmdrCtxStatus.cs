using UnityEngine;

using Plan;

using DrabeTo;
using DrabeTo.Repo;

namespace Plan.Cmdr
{
/// <summary>
/// Whether a <c>CmdrCtx</c> is in the background or foreground.
/// </summary>
public enum CmdrCtxStatus
{	ActiveBackground,
	/// <summary>
	/// There is no inactive member, so the default value is ActiveBackground.
	/// </summary>
	ActiveForeground,
}

}  // ns Plan.Cmdr
