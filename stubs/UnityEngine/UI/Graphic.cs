// Stand-in for the Unity engine: UnityEngine.UI Graphic and its helpers. Rendering is not rebuilt: state is kept, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
		public RectTransform rectTransform => transform as RectTransform;
		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
		public virtual void SetAllDirty() { SetMaterialDirty(); SetVerticesDirty(); }
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetLayoutDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = m_Color; c.a = alpha; color = c; }
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = targetColor;
	}

	public class VertexHelper
	{
		readonly List<Vector3> _positions = new List<Vector3>();
		readonly List<int> _indices = new List<int>();
		public int currentVertCount => _positions.Count;
		public int currentIndexCount => _indices.Count;
		public void Clear() { _positions.Clear(); _indices.Clear(); }
		public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => _positions.Add(position);
		public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }
	}
}
