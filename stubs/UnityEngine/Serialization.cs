// Stand-in for Unity's serializer: serialized fields (public or [SerializeField]) copied by Instantiate with
// references inside the copied tree remapped, and view files (JSON: a GameObject tree, its components by type
// name and their serialized fields by name) loaded as Unity loads a prefab or a scene's objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags kInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		static Type[] _allTypes;

		internal static object NewInstance(Type type) => Activator.CreateInstance(type, true);

		/// <summary>
		/// The field's type is not checked, so a public field of any type counts. Unity skips
		/// fields whose type it can't serialize, such as a Dictionary.
		/// </summary>
		static bool isSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
			(f.IsPublic || f.IsDefined(typeof(SerializeField)));

		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (_fields) {
				if (_fields.TryGetValue(type, out var list)) return list;
				var all = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					all.AddRange(t.GetFields(kInstance).Where(isSerialized));
				return _fields[type] = all.ToArray();
			}
		}

		static FieldInfo findField(Type type, string name)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType) {
				var f = t.GetField(name, kInstance);
				if (f != null && !f.IsStatic) return f;
			}
			return null;
		}

		// Instantiate

		internal static GameObject CloneTree(GameObject src, Transform parent, bool worldPositionStays)
		{
			var map = new Dictionary<Object, Object>();
			var clone = shell(src, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc) CopyFields(sc, pair.Value, map);
			if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
			return clone;
		}

		static GameObject shell(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform, false);
			go._activeSelf = src._activeSelf;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var c in src.components.Skip(1)) {
				var cc = (Component)NewInstance(c.GetType());
				cc._gameObject = go;
				if (c is Behaviour b) ((Behaviour)cc)._enabled = b._enabled;
				go.components.Add(cc);
				map[c] = cc;
			}
			copyTransform(src.transform, go.transform);
			foreach (var child in src.transform._children) {
				var cgo = shell(child.gameObject, map);
				Player.RemoveRoot(cgo);
				cgo.transform._parent = go.transform;
				go.transform._children.Add(cgo.transform);
			}
			return go;
		}

		static void copyTransform(Transform s, Transform d)
		{
			if (s is RectTransform sr && d is RectTransform dr) {
				dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
				dr.sizeDelta = sr.sizeDelta; dr.anchoredPosition3D = sr.anchoredPosition3D;
			} else d._localPosition = s._localPosition;
			d.localRotation = s.localRotation;
			d.localScale = s.localScale;
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, copyValue(f.GetValue(src), f.FieldType, map));
		}

		static bool isPlainData(Type t) =>
			t.IsSerializable && t.IsClass && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;

		static object copyValue(object v, Type type, Dictionary<Object, Object> map)
		{
			// A null value stays null in the copy. Unity's serializer has no null for a field of a
			// [Serializable] plain class (not an Object) and gives the clone a new instance there.
			if (v == null) return null;
			if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
			if (v is string || type.IsPrimitive || type.IsEnum) return v;
			if (v is Array a) {
				var et = a.GetType().GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(copyValue(a.GetValue(i), et, map), i);
				return na;
			}
			var vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
				var et = vt.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (var item in (IList)v) nl.Add(copyValue(item, et, map));
				return nl;
			}
			if (vt.IsValueType) {
				if (SerializedFields(vt).Length == 0) return v;
				var boxed = RuntimeHelpers.GetUninitializedObject(vt);
				CopyFields(v, boxed, map);
				return boxed;
			}
			if (isPlainData(vt)) {
				var n = NewInstance(vt);
				CopyFields(v, n, map);
				return n;
			}
			// Any other value, such as a Dictionary or an instance of a class without
			// [Serializable], is passed over as the same reference, so the clone shares it with
			// the original. Unity does not serialize such a field, and the clone keeps the value
			// its own constructor gave it.
			return v;
		}

		// views

		internal static GameObject LoadView(string json, string viewName, Func<string, Type, object> loadAsset)
		{
			using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			var objects = new Dictionary<string, GameObject>();
			var pending = new List<(object target, JsonElement spec)>();
			var root = buildObject(doc.RootElement, null, "", objects, pending);
			if (string.IsNullOrEmpty(root.name)) root.name = viewName;
			var ctx = new ViewCtx { Objects = objects, LoadAsset = loadAsset, ViewName = viewName };
			foreach (var (target, spec) in pending) applyFields(target, spec, ctx);
			return root;
		}

		/// <summary>A ScriptableObject asset file: its serialized fields by name.</summary>
		internal static ScriptableObject LoadScriptable(string json, Type type, string name, Func<string, Type, object> loadAsset)
		{
			using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			var so = (ScriptableObject)NewInstance(type);
			so.name = name;
			var ctx = new ViewCtx { Objects = new Dictionary<string, GameObject>(), LoadAsset = loadAsset, ViewName = name };
			applyFields(so, doc.RootElement, ctx);
			return so;
		}

		class ViewCtx
		{
			public Dictionary<string, GameObject> Objects;
			public Func<string, Type, object> LoadAsset;
			public string ViewName;
		}

		static GameObject buildObject(JsonElement spec, GameObject parent, string path, Dictionary<string, GameObject> objects, List<(object, JsonElement)> pending)
		{
			string name = spec.TryGetProperty("name", out var n) ? n.GetString() : "GameObject";
			var comps = spec.TryGetProperty("components", out var cs) ? cs.EnumerateArray().ToList() : new List<JsonElement>();
			bool rect = comps.Any(c => c.GetProperty("type").GetString() == "RectTransform") ||
				(parent != null && parent.transform is RectTransform && !comps.Any(c => c.GetProperty("type").GetString() == "Transform"));
			var go = new GameObject(name, rect, true);
			if (spec.TryGetProperty("active", out var a)) go._activeSelf = a.GetBoolean();
			if (spec.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
			if (parent != null) {
				go.transform._parent = parent.transform;
				parent.transform._children.Add(go.transform);
			}
			objects[path] = go;
			foreach (var c in comps) {
				string typeName = c.GetProperty("type").GetString();
				Component comp;
				if (typeName == "Transform" || typeName == "RectTransform") comp = go.transform;
				else {
					var type = FindType(typeName) ?? throw new InvalidOperationException("view: no component type " + typeName);
					foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
						foreach (var rtype in req.Types)
							if (go.GetComponent(rtype) == null && !comps.Any(x => FindType(x.GetProperty("type").GetString()) == rtype))
								addAssetComponent(go, rtype);
					comp = addAssetComponent(go, type);
				}
				pending.Add((comp, c));
			}
			if (spec.TryGetProperty("children", out var children))
				foreach (var child in children.EnumerateArray()) {
					string childName = child.TryGetProperty("name", out var cn) ? cn.GetString() : "GameObject";
					buildObject(child, go, path.Length == 0 ? childName : path + "/" + childName, objects, pending);
				}
			return go;
		}

		static Component addAssetComponent(GameObject go, Type type)
		{
			var comp = (Component)NewInstance(type);
			comp._gameObject = go;
			go.components.Add(comp);
			return comp;
		}

		internal static Type FindType(string name)
		{
			if (_allTypes == null)
				_allTypes = loadedAssemblies().SelectMany(a => {
					try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
				}).ToArray();
			var found = _allTypes.FirstOrDefault(t => t.FullName == name) ?? _allTypes.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
			if (found == null) { _allTypes = null; }
			return found;
		}

		// the loaded assemblies and the player's own beside them (the project's may not be loaded yet)
		static IEnumerable<Assembly> loadedAssemblies()
		{
			foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll")) {
				var name = System.IO.Path.GetFileNameWithoutExtension(dll);
				if (name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("Grpc") || name.StartsWith("Google") || name.StartsWith("xunit")) continue;
				try { Assembly.Load(new AssemblyName(name)); } catch (Exception) { }
			}
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
		}

		static void applyFields(object target, JsonElement spec, ViewCtx ctx)
		{
			foreach (var prop in spec.EnumerateObject()) {
				if (prop.Name == "type") continue;
				if (prop.Name == "enabled" && target is Behaviour b) { b._enabled = prop.Value.GetBoolean(); continue; }
				var type = target.GetType();
				// Any instance field of that name is set, serialized or not, and failing that a
				// public settable property. Unity's loader fills serialized fields only.
				var f = findField(type, prop.Name);
				if (f != null) { f.SetValue(target, convert(prop.Value, f.FieldType, ctx)); continue; }
				var p = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
				if (p != null && p.CanWrite) { p.SetValue(target, convert(prop.Value, p.PropertyType, ctx)); continue; }
				throw new InvalidOperationException($"view {ctx.ViewName}: {type.Name} has no field {prop.Name}");
			}
		}

		static float num(JsonElement e) => e.GetSingle();

		static object convert(JsonElement v, Type type, ViewCtx ctx)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("ref", out var r)) return resolveRef(r.GetString(), type, ctx);
			if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("asset", out var asset)) {
				var res = ctx.LoadAsset(asset.GetString(), type) ?? throw new InvalidOperationException($"view {ctx.ViewName}: no asset {asset.GetString()}");
				return res;
			}
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) {
				if (v.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, v.GetInt64());
				return Enum.Parse(type, v.GetString());
			}
			if (type.IsPrimitive) return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
			if (type == typeof(Color) && v.ValueKind == JsonValueKind.String) {
				if (!ColorUtility.TryParseHtmlString(v.GetString(), out var col)) throw new FormatException("bad colour " + v.GetString());
				return col;
			}
			if (v.ValueKind == JsonValueKind.Array) {
				var items = v.EnumerateArray().ToArray();
				if (type == typeof(Vector2)) return new Vector2(num(items[0]), num(items[1]));
				if (type == typeof(Vector3)) return new Vector3(num(items[0]), num(items[1]), num(items[2]));
				if (type == typeof(Vector4)) return new Vector4(num(items[0]), num(items[1]), num(items[2]), num(items[3]));
				if (type == typeof(Color)) return new Color(num(items[0]), num(items[1]), num(items[2]), items.Length > 3 ? num(items[3]) : 1f);
				if (type == typeof(Quaternion)) return items.Length == 3 ? Quaternion.Euler(num(items[0]), num(items[1]), num(items[2])) :
					new Quaternion(num(items[0]), num(items[1]), num(items[2]), num(items[3]));
				if (type.IsArray) {
					var et = type.GetElementType();
					var arr = Array.CreateInstance(et, items.Length);
					for (int i = 0; i < items.Length; i++) arr.SetValue(convert(items[i], et, ctx), i);
					return arr;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
					var et = type.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance(type);
					foreach (var item in items) list.Add(convert(item, et, ctx));
					return list;
				}
			}
			if (v.ValueKind == JsonValueKind.Object) {
				object obj = type.IsValueType ? Activator.CreateInstance(type) : NewInstance(type);
				applyFields(obj, v, ctx);
				return obj;
			}
			throw new InvalidOperationException($"view {ctx.ViewName}: can't set a {type.Name} from {v.GetRawText()}");
		}

		static object resolveRef(string path, Type type, ViewCtx ctx)
		{
			string key = path == "." ? "" : path.Trim('/');
			if (!ctx.Objects.TryGetValue(key, out var go)) throw new InvalidOperationException($"view {ctx.ViewName}: no object at {path}");
			if (type == typeof(GameObject) || type == typeof(Object)) return go;
			return go.GetComponent(type) ?? throw new InvalidOperationException($"view {ctx.ViewName}: {path} has no {type.Name}");
		}
	}
}
