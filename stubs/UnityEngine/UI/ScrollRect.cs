// Stand-in for the Unity engine: UnityEngine.UI ScrollRect (holds its content; nothing is scrolled on screen).
namespace UnityEngine.UI
{
	public class ScrollRect : EventSystems.UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		public RectTransform content { get => m_Content; }
	}
}
