// Stand-in for the Shapes store asset (vector shapes drawn by the renderer): nothing is drawn here.
namespace Shapes
{
	public class Disc : UnityEngine.MonoBehaviour
	{
		public float AngRadiansEnd;
	}
}
