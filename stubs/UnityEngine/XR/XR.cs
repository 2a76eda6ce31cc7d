// Stand-in for the Unity engine: UnityEngine.XR. The project's files import the namespace and call nothing in it.
namespace UnityEngine.XR
{
	internal static class XR { }
}
