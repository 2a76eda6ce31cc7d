// Stand-in for the Unity engine: CanvasRenderer (draws nothing; the project only requires it beside its graphics).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's CanvasRenderer, this one has no members, so no color, alpha, mesh or material
	/// can be set on it.
	/// </summary>
	public class CanvasRenderer : Component { }
}
