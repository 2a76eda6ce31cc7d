// Stand-in for the Unity engine: UnityEngine.SceneManagement (the project names the namespace; the one scene is what the host loads).
namespace UnityEngine.SceneManagement
{
	public struct Scene { }
}
