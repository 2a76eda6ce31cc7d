// Stand-in for the Unity engine: CanvasRenderer (keeps its state, draws nothing).
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		public float GetAlpha() => _alpha;
		public void SetAlpha(float alpha) => _alpha = alpha;
		public bool cull { get; set; }
		float _alpha = 1;
	}
}
