using System;
using UnityEngine;

/// <summary>
/// Returns asset based on name, type or reference.
/// </summary>
namespace Plan.Common
{
/// <summary>
/// Type of a asset agent: <c>Image</c> = 10, <c>TextFieldImage</c> = 11, <c>TextLabelStyle</c> = 20, <c>TextInputStyle</c> = 21, <c>Transform3D</c> = 30.
/// </summary>
public enum AssetType
 { Null, Image = 10, TextFieldImage, TextLabelStyle = 20, TextInputStyle, Transform3D = 30 }

// ===========================================================================================================================
//		interface IAssetAgent
// ===========================================================================================================================
/// <summary>
/// Interface to support changing asset bundles at runtime.
/// </summary>
public interface IAssetAgent
{
	/// <summary>
	/// Passes the theme to read assets from after the change, so elements set up from the earlier
	/// theme need their assets applied again.
	/// </summary>
	void OnAssetsChanged(UITheme theme);						// client should reset any UI elements that use assets using IAssetAgent interface
}


}  // ns Plan.Common
