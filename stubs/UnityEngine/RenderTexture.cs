// Stand-in for the Unity engine: RenderTexture (a camera's render target: its size and settings; nothing is rendered
// into it), the Camera's render-target fields, and AudioListener (no sound here).
namespace UnityEngine
{
	public enum RenderTextureFormat { ARGB32 = 0 }

	public struct RenderTextureDescriptor
	{
		public int width { get; set; }
		public int height { get; set; }
		public RenderTextureFormat colorFormat { get; set; }
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat)
		{
			this.width = width; this.height = height; this.colorFormat = colorFormat;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(RenderTextureDescriptor desc)
		{
			width = desc.width;
			height = desc.height;
		}
		public bool autoGenerateMips { get; set; } = true;
	}

	public partial class Camera
	{
		public RenderTexture targetTexture;
		public bool forceIntoRenderTexture;
	}

	public sealed class AudioListener : Behaviour { }
}
