// Stand-in for the TextMesh Pro package: TMP_Text, TextMeshProUGUI and TMP_FontAsset. Text is kept, not drawn; sizes
// come from a plain measure (a glyph is half the font size wide, a line 1.2 font sizes high, words wrap at the width).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject { }

	public class TMP_Text : Graphic
	{
		[SerializeField] string m_text = "";
		[SerializeField] float m_fontSize = 36;
		[SerializeField] bool m_enableWordWrapping = true;

		public virtual string text { get => m_text; set => m_text = value ?? ""; }
		public float fontSize { get => m_fontSize; set => m_fontSize = value; }

		public float preferredHeight => GetPreferredValues(m_enableWordWrapping ? rectTransform.rect.width : 0, 0).y;

		/// <summary>The size the text takes when wrapped at width (0: no wrapping).</summary>
		public Vector2 GetPreferredValues(float width, float height) => Measure(m_text, m_fontSize, width);

		internal static Vector2 Measure(string text, float fontSize, float width)
		{
			if (string.IsNullOrEmpty(text)) return Vector2.zero;
			float glyphW = fontSize * 0.5f, lineH = fontSize * 1.2f;
			int perLine = width > 0 ? Mathf.Max(1, (int)(width / glyphW)) : int.MaxValue;
			int lines = 0, widest = 0;
			foreach (var para in text.Split('\n')) {
				int len = 0;
				foreach (var word in para.Split(' ')) {
					int add = len == 0 ? word.Length : word.Length + 1;
					if (len > 0 && len + add > perLine) { lines++; widest = Mathf.Max(widest, len); len = word.Length; }
					else len += add;
					while (len > perLine) { lines++; len -= perLine; widest = perLine; }
				}
				lines++;
				widest = Mathf.Max(widest, len);
			}
			return new Vector2(widest * glyphW, lines * lineH);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
}
