// Stand-in for the Unity engine: UnityEngine.Rendering's pipeline events and render-state enums. Nothing is drawn;
// endCameraRendering is raised once a frame for each active camera (in depth order), after LateUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public struct ScriptableRenderContext { }

	public enum CompareFunction { Always = 8 }
	public enum CullMode { Off = 0, Back = 2 }

	public static class RenderPipelineManager
	{
		public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

		static RenderPipelineManager()
		{
			Player.BeforeRender += renderCameras;
		}

		static void renderCameras()
		{
			if (endCameraRendering == null) return;
			var cameras = new List<Camera>();
			foreach (var c in Object.FindObjectsOfType<Camera>())
				if (c.isActiveAndEnabled) cameras.Add(c);
			cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
			foreach (var c in cameras) {
				try { endCameraRendering?.Invoke(new ScriptableRenderContext(), c); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
