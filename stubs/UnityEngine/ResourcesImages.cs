// Stand-in for the Unity engine: images (*.png) in the project's Resources folders, served by Resources.Load as
// Texture2D or Sprite. Art is a blank placeholder: the texture has the PNG's size and blank pixels.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class ResourcesImages
	{
		[ModuleInitializer]
		internal static void Register()
		{
			Resources.Loaders[typeof(Texture2D)] = load;
			Resources.Loaders[typeof(Sprite)] = load;
		}

		static Object load(string path, Type type)
		{
			if (!File.Exists(path + ".png")) return null;
			var b = File.ReadAllBytes(path + ".png");
			int w = b.Length >= 24 ? (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19] : 1;
			int h = b.Length >= 24 ? (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23] : 1;
			var tex = new Texture2D(w, h) { name = Path.GetFileName(path) };
			return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)) : tex;
		}
	}
}
