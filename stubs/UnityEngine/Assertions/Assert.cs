// Stand-in for the Unity engine: UnityEngine.Assertions. The project's files import the namespace and call nothing in it.
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
