// Stand-in for the Unity engine: UnityEngine.UI Image and RawImage (they keep their sprite/texture; nothing is drawn).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
		public void SetNativeSize() { if (m_Sprite != null) rectTransform.sizeDelta = m_Sprite.rect.size; }
	}

	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get => m_Texture; set { m_Texture = value; SetMaterialDirty(); } }
	}
}
