// Stand-in for the Unity engine: Resources (views, ScriptableObject assets and text from the project's Resources
// folders) and TextAsset. Views are JSON files named *.prefab; ScriptableObject assets are JSON files named *.asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();
		static readonly string[] kTextExts = { ".json", ".txt", ".bytes", ".csv", ".xml", ".md", ".html" };
		/// <summary>Loaders for other asset kinds (e.g. images), by the type asked for: (file path without extension, type) → asset or null.</summary>
		public static readonly Dictionary<Type, Func<string, Type, Object>> Loaders = new Dictionary<Type, Func<string, Type, Object>>();

		static IEnumerable<string> roots() =>
			Directory.EnumerateDirectories(Path.Combine(Player.ProjectDir, "001_Assets"), "Resources", SearchOption.AllDirectories);

		static string find(string path, params string[] exts)
		{
			foreach (var root in roots())
				foreach (var ext in exts) {
					var file = Path.Combine(root, path + ext);
					if (File.Exists(file)) return file;
				}
			return null;
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			lock (_cache) {
				if (_cache.TryGetValue((path, type), out var cached) && cached) return cached;
				var asset = load(path, type);
				if (asset != null) _cache[(path, type)] = asset;
				return asset;
			}
		}

		static Object load(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				var file = find(path, ".prefab");
				if (file != null) {
					var root = Serialization.LoadView(File.ReadAllText(file), Path.GetFileName(path), loadRef);
					return type == typeof(Object) || type == typeof(GameObject) ? root : root.GetComponent(type);
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				var file = find(path, ".asset");
				if (file != null) return Serialization.LoadScriptable(File.ReadAllText(file), type, Path.GetFileName(path), loadRef);
			}
			if (type == typeof(Object) || type == typeof(TextAsset)) {
				var file = find(path, kTextExts);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			// Unlike Unity, other asset kinds load only through a registered loader whose type is
			// related to the one asked for, tried in each Resources folder in turn.
			foreach (var pair in Loaders)
				if (type.IsAssignableFrom(pair.Key) || pair.Key.IsAssignableFrom(type)) {
					foreach (var root in roots()) {
						var asset = pair.Value(Path.Combine(root, path), type);
						if (asset != null) return asset;
					}
				}
			return null;
		}

		static object loadRef(string path, Type type) => Load(path, type);

		/// <summary>Forgets the loaded assets (a fresh start loads them anew).</summary>
		internal static void clear() { lock (_cache) _cache.Clear(); }

		/// <summary>
		/// Unlike Unity, which also lists loaded assets such as textures and materials, this gives
		/// only live ScriptableObjects and components under the scene roots, inactive ones
		/// included.
		/// </summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			var found = new List<T>();
			lock (ScriptableObject._all) found.AddRange(ScriptableObject._all.OfType<T>().Where(o => o));
			foreach (var root in Player.Roots.ToArray()) found.AddRange(root.GetComponentsInChildren<T>(true));
			return found.ToArray();
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		internal TextAsset(byte[] bytes) { _bytes = bytes; }
		public string text => Encoding.UTF8.GetString(_bytes);
	}
}
