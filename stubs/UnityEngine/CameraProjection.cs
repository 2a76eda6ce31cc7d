// Stand-in for the Unity engine: Camera projection (view and projection matrices, screen/viewport/world conversions and rays), computed for real.
namespace UnityEngine
{
	public partial class Camera
	{
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelWidth / (float)pixelHeight;

		// camera space looks down -z (OpenGL convention); the transform's scale is not part of the view
		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		public Matrix4x4 projectionMatrix => orthographic ?
			Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) :
			Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

		/// <summary>Viewport x,y in 0..1; z is the distance in front of the camera along its forward axis.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector4 clip = projectionMatrix * (worldToCameraMatrix * new Vector4(position.x, position.y, position.z, 1f));
			float z = Vector3.Dot(position - transform.position, transform.forward);
			if (clip.w == 0f) return new Vector3(0.5f, 0.5f, z);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

		/// <summary>The ray from the near plane through the viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 near = inv.MultiplyPoint(new Vector3(x, y, -1f));
			Vector3 far = inv.MultiplyPoint(new Vector3(x, y, 1f));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
