// Stand-in for the Unity engine: UnityEngine.UI Graphic and its helpers. Rendering is not rebuilt: state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public RectTransform rectTransform => transform as RectTransform;
		public virtual void SetAllDirty() { SetMaterialDirty(); SetVerticesDirty(); }
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
	}

	public class VertexHelper
	{
		public void Clear() { }
	}
}
