// Stand-in for the Unity engine: AssetBundle, read from a bundle file that is a zip of views (*.prefab, as Resources
// serves them), images and text. An asset is found by its path in the zip or its file name, without extension, in
// any case. Art is a blank placeholder: an image gives a blank Texture2D/Sprite of its PNG size; a Material is plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, (string ext, byte[] bytes)> _entries = new Dictionary<string, (string, byte[])>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

		/// <summary>The bundle in the file, or null (with an error logged) if it can't be read.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			try {
				var bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
				using (var zip = ZipFile.OpenRead(path))
					foreach (var e in zip.Entries) {
						if (e.FullName.EndsWith("/")) continue;
						using var ms = new MemoryStream();
						using (var s = e.Open()) s.CopyTo(ms);
						var entry = (Path.GetExtension(e.Name).ToLowerInvariant(), ms.ToArray());
						string full = e.FullName.Substring(0, e.FullName.Length - Path.GetExtension(e.FullName).Length);
						bundle._entries[full] = entry;
						bundle._entries.TryAdd(Path.GetFileName(full), entry);
					}
				return bundle;
			} catch (Exception e) {
				Debug.LogError("AssetBundle " + path + ": " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// The bundle is read at once and the request completed before returning, whereas Unity's
		/// request finishes on a later frame.
		/// </summary>
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var req = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			req.complete();
			return req;
		}

		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public Object LoadAsset(string name, Type type)
		{
			if (name == null || !_entries.TryGetValue(name, out var entry)) return null;
			if (_loaded.TryGetValue((name, type), out var done) && done) return done;
			var asset = load(Path.GetFileName(name), entry.ext, entry.bytes, type);
			if (asset != null) _loaded[(name, type)] = asset;
			return asset;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
		public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
		/// <summary>
		/// Also done at once, unlike Unity's asset request, which completes later.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var req = new AssetBundleRequest { asset = LoadAsset(name, type) };
			req.complete();
			return req;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// Only GameObjects are destroyed here; Unity's Unload(true) destroys every object
			// loaded from the bundle, textures and materials too.
			if (unloadAllLoadedObjects)
				foreach (var o in _loaded.Values) if (o is GameObject go) Destroy(go);
			_loaded.Clear();
			_entries.Clear();
		}

		Object load(string name, string ext, byte[] bytes, Type type)
		{
			if (ext == ".prefab" && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) {
				var root = Serialization.LoadView(Encoding.UTF8.GetString(bytes), name, (path, t) => (object)LoadAsset(path, t) ?? Resources.Load(path, t));
				return typeof(Component).IsAssignableFrom(type) ? root.GetComponent(type) : root;
			}
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") {
				int w = 1, h = 1;
				if (ext == ".png" && bytes.Length >= 24) { w = bigEndian(bytes, 16); h = bigEndian(bytes, 20); }
				var tex = new Texture2D(w, h) { name = name };
				if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
				if (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type)) return tex;
			}
			if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
			if (type == typeof(Object) || type == typeof(TextAsset)) return new TextAsset(bytes) { name = name };
			return null;
		}

		static int bigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
