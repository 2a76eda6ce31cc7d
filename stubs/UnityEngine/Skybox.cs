// Stand-in for the Unity engine: Skybox, a camera's sky material (kept; nothing is drawn).
namespace UnityEngine
{
	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}
}
