/*
 * Builds a nested command menu of asset crates and their asset trees that offers only leaf assets
 * whose flags pass the require and exclude masks. SelectAsset fetches the crates in Scope from
 * CrateDepot and adds one submenu per crate. Each submenu's contents are built by AddSubsToMenu
 * inside the callback given to AddMenu. A group is shown only when ContainsCandidate finds a
 * passing leaf below it, and picking a leaf reports it through OnAssetSelected and closes the menu
 * context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DrabeTo.Crates;
using Plan.Cmdr;

namespace Plan
{

public class AssetFilter
{
	/// <summary>
	/// Every bit set here must also be set on an asset; the default of zero requires nothing.
	/// </summary>
	public	AssetFlags				RequireFlags;
	/// <summary>
	/// Any bit shared with an asset's flags rejects it.
	/// </summary>
	public	AssetFlags				ExcludeFlags			= AssetFlags.IsPrivate;
	public	CrateScope				Scope					= CrateScope.Recommended;
	public	string					DefaultAssetIconURI		= "sys/asset";
	public	Action<AssetNode>		OnAssetSelected;
	private	IEnumerator<CrateAsset>	_assetItr;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool PassesFilter(AssetFlags flags)
	{
		// Example: RequireFlags A|B with flags A gives A, which differs from A|B, so the asset is
		// rejected.
		if ((flags & RequireFlags)!=RequireFlags)
			return false;
		if ((flags & ExcludeFlags)!=0)
			return false;
		return true;
	}

	/// <summary>
	/// Depth-first search that stops at the first passing leaf; a node whose Subs is null or empty
	/// is tested as a leaf, and a group with no children returns false.
	/// </summary>
	public bool ContainsCandidate(AssetNode group)
	{
		int count	= group.Subs?.Length ?? 0;
		for (int i=0; i<count; i++)
		{
			AssetNode sub	= group.Subs[i];
			if (sub.Subs!=null && sub.Subs.Length!=0)
			{
				if (ContainsCandidate(sub))
					return true;
			}
			else if (PassesFilter(sub.Flags))
			{
				return true;
			}
		}
		return false;
	}

	public void SelectAsset(CmdrItem fromMenu)
	{
		List<AssetCrate> crates	= new List<AssetCrate>();
		CrateDepot.Instance.GetCrates(Scope, crates);
		AddCratesToMenu(fromMenu, crates);
	}

	public void AddCratesToMenu(CmdrItem menu, List<AssetCrate> crates)
	{
		foreach (AssetCrate crate in crates)
		{
			CmdrItem item	= menu.AddMenu(crate.CrateName, crate.IconURI, (ref CmdrEvent modRegen) =>
			{
				CmdrItem regenItem	= modRegen.Item;
				// The crate's tree is walked only inside this callback, not when the crate entry
				// is added.
				AddSubsToMenu(regenItem, crate, crate.RootAssetNode, "sys/crate/bundle");
			});
			item.Subtitle	= crate.Info.PublisherName;
		}
	}

	public void AddSubsToMenu(CmdrItem menu, AssetCrate crate, AssetNode group, string defaultDirIconID)
	{
		int count	= group.Subs?.Length ?? 0;
		for (int i=0; i<count; i++)
		{
			AssetNode sub	= group.Subs[i];
			if (sub.Subs!=null && sub.Subs.Length!=0)
			{
				if (ContainsCandidate(sub))
				{
					// A group that is the only child is flattened into this menu with the same
					// default icon; returning is safe because there are no siblings left.
					if (count==1)
					{
						AddSubsToMenu(menu, crate, sub, defaultDirIconID);
						return;
					}
					string dirIconID	= sub.Flags.HasFlag(AssetFlags.HasIcon) ? sub.AssetURI : defaultDirIconID;
					// Nested levels are passed a null default (see the recursive call below), so
					// only a crate's top-level groups get the bundle icon and deeper groups fall
					// back to this one.
					if (dirIconID==null)
						dirIconID		= "sys/asset/dir";
					menu.AddMenu(sub.Name, dirIconID, (ref CmdrEvent subRegen) =>
					{
						CmdrItem regenItem	= subRegen.Item;
						AddSubsToMenu(regenItem, crate, sub, null);
					});
				}
			}
			else if (PassesFilter(sub.Flags))
			{
				string iconID	= sub.Flags.HasFlag(AssetFlags.HasIcon) ? sub.AssetURI : DefaultAssetIconURI;
				menu.AddItem(sub.Name, iconID, CellTypeID.StdCell, sub.ShortDesc).BindInvoke((ref CmdrEvent evt) =>
				{
					// sub is declared inside the loop, so each item's callback reports its own
					// node.
					OnAssetSelected.Invoke(sub);
					evt.Ctx.CloseCtx(true);
				}, 0);
			}
		}
	}
}

}
