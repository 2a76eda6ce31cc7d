using UnityEngine;

namespace Plan.DotMatrix
{
// ======================================================================================================================================
// 		class DotPlane
// ======================================================================================================================================
/// <summary>
/// The grid of dots a space's camera sees under it; GridType names its layout (e.g. "Base2Quads").
/// </summary>
public class DotPlane : MonoBehaviour
{
	/// <summary>
	/// Public so it can be wired in the Inspector. Nothing in this class reads it or GridType.
	/// </summary>
	public Camera _camera;

	public string GridType { get; set; }
}

}  // ns Plan.DotMatrix
