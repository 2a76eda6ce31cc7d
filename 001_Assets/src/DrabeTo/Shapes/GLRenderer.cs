/*
 * Sends vertex lists to GL as lines, line strips or triangles, each between GL.Begin and GL.End,
 * with whatever material pass the caller has set; DrawSphereBorder works out a sphere's silhouette
 * circle and draws it as a closed strip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DrabeTo
{
    /// Immediate-mode drawing through GL with the material pass that is bound.
    public static class GLRenderer
    {
        public static void DrawLines(IList<Vector3> pointPairs) => draw(GL.LINES, pointPairs);
        public static void DrawLineStrip(IList<Vector3> points) => draw(GL.LINE_STRIP, points);
        public static void DrawTriangles(IList<Vector3> points) => draw(GL.TRIANGLES, points);

        static void draw(int mode, IList<Vector3> points)
        {
            GL.Begin(mode);
            for (int i = 0; i < points.Count; i++)
                GL.Vertex(points[i]);
            GL.End();
        }

        /// Draws the outline a sphere shows the camera: the circle where the camera's sight lines graze it.
        public static void DrawSphereBorder(Camera camera, Vector3 center, float radius, int numPoints)
        {
            Vector3 look = camera.transform.forward;
            Vector3 borderCenter = center;
            float borderRadius = radius;
            if (!camera.orthographic)
            {
                Vector3 toCenter = center - camera.transform.position;
                float dist = toCenter.magnitude;
                if (dist <= radius)
                    return;     // the camera is inside the sphere
                look = toCenter / dist;
                // The grazing circle lies toward the camera, r²/d from the center, with radius
                // r·√(1−r²/d²): for r = 1 and d = 2 it sits 0.5 nearer and has a radius of about
                // 0.866.
                borderCenter = center - look * (radius * radius / dist);
                borderRadius = radius * Mathf.Sqrt(1f - radius * radius / (dist * dist));
            }

            // right and up are perpendicular unit vectors across the line of sight, so the circle
            // is drawn square to it.
            Vector3 right = Vector3.Cross(look, camera.transform.up).normalized;
            Vector3 up = Vector3.Cross(right, look);
            // One extra point repeats angle 0 at 2π so the strip closes: numPoints = 4 draws a
            // square.
            var points = new Vector3[numPoints + 1];
            for (int i = 0; i <= numPoints; i++)
            {
                float ang = i * 2f * Mathf.PI / numPoints;
                points[i] = borderCenter + (right * Mathf.Cos(ang) + up * Mathf.Sin(ang)) * borderRadius;
            }
            DrawLineStrip(points);
        }
    }
}
