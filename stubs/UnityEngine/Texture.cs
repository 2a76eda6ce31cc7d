// Stand-in for the Unity engine: Texture, Texture2D (keeps real pixels, so generated textures can be read back) and Sprite.
using System;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int mipmapCount { get; protected set; } = 1;
	}

	public class Texture2D : Texture
	{
		Color32[] _pixels;

		/// <summary>
		/// The mipChain argument is ignored, so mipmapCount stays 1; Unity gives a texture made
		/// with a mip chain its full chain of levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
		{
			Reinitialize(width, height, textureFormat, mipChain);
		}
		public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, false)
		{
			mipmapCount = Math.Max(1, mipCount);
		}

		public TextureFormat format { get; private set; }

		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			_pixels = new Color32[width * height];
			return true;
		}

		public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
			Array.Copy(colors, _pixels, colors.Length);
		}
		/// <summary>
		/// Empty here; in Unity, Apply uploads the pixels set on the CPU to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
			SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default, bool generateFallbackPhysicsShape = false)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name };
		}
	}
}
