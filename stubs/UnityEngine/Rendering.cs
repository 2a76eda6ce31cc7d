// Stand-in for the Unity engine: Material, Shader and Camera. Rendering is not rebuilt: they keep their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name) => name.GetHashCode();
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; foreach (var p in source._props) _props[p.Key] = p.Value; }
		public Shader shader { get; set; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) => _props[name] = value;
		public Color GetColor(string name) => _props.TryGetValue(name, out var v) ? (Color)v : Color.white;
		public void SetFloat(string name, float value) => _props[name] = value;
		public float GetFloat(string name) => _props.TryGetValue(name, out var v) ? (float)v : 0f;
		public bool HasProperty(string name) => _props.ContainsKey(name);
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial class Camera : Behaviour
	{
		public static Camera main { get { foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera")) return c; return null; } }
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;
		public int cullingMask = -1;
		public float depth;
	}
}
