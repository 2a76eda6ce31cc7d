// Stand-in for the Unity engine: Material, Shader and Camera. Rendering is not rebuilt: they keep their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) => new Shader { name = name };
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public void SetColor(string name, Color value) => _props[name] = value;
		public void SetFloat(string name, float value) => _props[name] = value;
	}

	public enum CameraClearFlags { Skybox = 1 }

	public partial class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float depth;
	}
}
