using UnityEngine;

namespace DrabeTo
{
    public static class Vector3Ex
    {
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static class PlaneEx
    {
        /// The plane that holds the axis through the origin and faces the camera as squarely as it can.
        public static Plane GetCameraFacingAxisSlicePlane(Vector3 origin, Vector3 axis, Camera camera)
        {
            Vector3 look = camera.orthographic ? camera.transform.forward : (origin - camera.transform.position).normalized;
            Vector3 normal = Vector3.ProjectOnPlane(look, axis);
            if (normal.sqrMagnitude < 1e-8f)    // looking down the axis
                normal = Vector3.ProjectOnPlane(camera.transform.up, axis);
            return new Plane(normal.normalized, origin);
        }
    }

    public static class PlanMath
    {
        public const float k2PI = 2f * Mathf.PI;
    }

    public static class ColorEx
    {
        public static Color FromByteValues(byte r, byte g, byte b, byte a) => new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public static partial class CameraEx
    {
        const float kPixelsPerZoomUnit = 10f;   // a gizmo size unit covers this many screen pixels

        /// World size, at the point's distance from the camera, of what covers kPixelsPerZoomUnit screen pixels.
        public static float EstimateZoomFactor(Camera camera, Vector3 point)
        {
            float viewHeight;
            if (camera.orthographic)
                viewHeight = 2f * camera.orthographicSize;
            else
            {
                float depth = Mathf.Max(Vector3.Dot(point - camera.transform.position, camera.transform.forward), camera.nearClipPlane);
                viewHeight = 2f * depth * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad);
            }
            return viewHeight * kPixelsPerZoomUnit / camera.pixelHeight;
        }

        /// Whether a surface point with the given outward normal faces the camera.
        public static bool IsPointFacingCamera(Camera camera, Vector3 point, Vector3 normal)
        {
            Vector3 look = camera.orthographic ? camera.transform.forward : point - camera.transform.position;
            return Vector3.Dot(normal, look) < 0f;
        }
    }
}
