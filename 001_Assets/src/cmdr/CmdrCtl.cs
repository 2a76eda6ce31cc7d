using Plan.Common;
using DrabeTo.Repo;
using SimpleJSON;
using Debug = UnityEngine.Debug;

namespace Plan.Cmdr
{
// Base class supporting key-value interface to an arbitrary collection of diverse settings, cvars, ect.
public class CmdrItemControl : CmdrItem
{
    // Storage for cvars, toggles, etc.
	public string				StoreKey;

	public override void ApplyJSON(JSONNode src)
	{
		base.ApplyJSON(src);

		string		str;
		// StoreKey is only replaced when "key" is present, so a key set in code survives JSON that
		// lacks one.
		if ((str = (string)src["key"]) != null)			StoreKey			= str;
	}
}
}
