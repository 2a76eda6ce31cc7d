/*
 * Holds world-space solids for gizmos that draw themselves through GLRenderer and answer ray hits.
 * Subclasses give an origin, a bounding radius and a signed distance in their local frame, and the
 * base Raycast uses these three: it moves the ray into the local frame, clips it to the bounding
 * sphere, then steps along it by the distance until it reaches the surface. Most solids are
 * surfaces of revolution: renderRevolved sweeps a (radius, height) profile around local Y and
 * emits triangles or line pairs. The box builds its faces from corners, and the arc tests its own
 * plane and sweep.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DrabeTo.Gizmo
{
    /// A solid in world space with a position and rotation: it renders through GL and answers ray hits.
    /// Raycasts trace the ray through the shape's signed distance (negative inside) in its local frame.
    public abstract class Shape3D
    {
        /// <summary>
        /// Applied about Origin, both when mapping local points out through toWorld and when
        /// mapping rays in through Raycast.
        /// </summary>
        public Quaternion Rotation = Quaternion.identity;

        protected abstract Vector3 Origin { get; }
        protected abstract float BoundingRadius { get; }    // about Origin
        protected abstract float LocalDistance(Vector3 p);   // signed distance from a point in the local frame

        public abstract void RenderSolid();
        public abstract void RenderWire();

        /// Casts a ray at the shape; hitDist is the distance along the ray to the surface (0 when starting inside).
        public virtual bool Raycast(Ray ray, out float hitDist)
        {
            hitDist = 0f;
            float radius = BoundingRadius;
            // Written as a negated compare so a NaN radius also gives no hit, as do zero and
            // negative radii.
            if (!(radius > 0f))
                return false;

            // Rotating leaves lengths unchanged, and Unity's Ray keeps a unit direction, so each t
            // below is a distance in world units.
            Quaternion toLocal = Quaternion.Inverse(Rotation);
            Vector3 o = toLocal * (ray.origin - Origin);
            Vector3 d = toLocal * ray.direction;

            // Solves the ray against the bounding sphere with a unit direction. For example, o =
            // (0,0,-5), d = (0,0,1) and radius 1 give b = -5 and disc = 25 - 24 = 1, so the ray
            // enters at t = 4 and leaves at tExit = 6.
            float b = Vector3.Dot(o, d);
            float disc = b * b - (o.sqrMagnitude - radius * radius);
            if (disc < 0f)
                return false;
            float sq = Mathf.Sqrt(disc);
            // Clamping to 0 starts a ray that begins inside the bounding sphere at its own origin;
            // if the sphere lies wholly behind the ray, tExit < 0 and the loop never runs.
            float t = Mathf.Max(0f, -b - sq), tExit = -b + sq;
            // The hit tolerance scales with the shape, so small and large gizmos need a similar
            // number of steps.
            float eps = 1e-4f * radius;

            // Sphere tracing: a step of the signed distance cannot pass the surface. The walk
            // gives up after 256 steps or once it leaves the bounding sphere, and a negative
            // distance (starting inside) is a hit at once.
            for (int i = 0; i < 256 && t <= tExit; i++)
            {
                float dist = LocalDistance(o + d * t);
                if (dist < eps)
                {
                    hitDist = t;
                    return true;
                }
                t += dist;
            }
            return false;
        }

        protected Vector3 toWorld(Vector3 localPt) => Origin + Rotation * localPt;

        /// A local point as (distance from the local Y axis, height): shapes of revolution measure distance in this plane.
        protected static Vector2 revolvedPt(Vector3 p) => new Vector2(Mathf.Sqrt(p.x * p.x + p.z * p.z), p.y);

        /// <summary>
        /// Distance from p to the closed segment ab: t is clamped to the segment's ends, and the
        /// max keeps a zero-length segment from dividing by zero (then t is 0 and the distance is
        /// to a).
        /// </summary>
        protected static float segmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 1e-12f));
            return (p - (a + ab * t)).magnitude;
        }

        /// Signed distance to an axis-aligned 2D or 3D box of the given half size (centered at the origin).
        protected static float boxDistance(Vector3 p, Vector3 halfSize)
        {
            // q is each axis's distance past the face. With half size (1,1,1), p = (2,0,0) gives q
            // = (1,-1,-1) and distance 1, while p = (0.5,0,0) gives q = (-0.5,-1,-1) and distance
            // -0.5.
            Vector3 q = new Vector3(Mathf.Abs(p.x) - halfSize.x, Mathf.Abs(p.y) - halfSize.y, Mathf.Abs(p.z) - halfSize.z);
            Vector3 outside = Vector3.Max(q, Vector3.zero);
            return outside.magnitude + Mathf.Min(Mathf.Max(q.x, Mathf.Max(q.y, q.z)), 0f);
        }

        /// Renders a surface of revolution about the local Y axis from its (radius, height) profile.
        protected void renderRevolved(IList<Vector2> profile, int slices, bool closedProfile, bool solid)
        {
            // rings[i, j] is profile point i turned to slice j: the profile's x becomes the radius
            // in the local XZ plane and y stays the height.
            int n = profile.Count;
            var rings = new Vector3[n, slices];
            for (int j = 0; j < slices; j++)
            {
                float ang = j * 2f * Mathf.PI / slices;
                float c = Mathf.Cos(ang), s = Mathf.Sin(ang);
                for (int i = 0; i < n; i++)
                    rings[i, j] = toWorld(new Vector3(c * profile[i].x, profile[i].y, s * profile[i].x));
            }

            var pts = new List<Vector3>();
            // A closed profile also joins its last point back to its first.
            int nSegs = closedProfile ? n : n - 1;
            for (int i = 0; i < n; i++)
            {
                int i1 = (i + 1) % n;
                for (int j = 0; j < slices; j++)
                {
                    int j1 = (j + 1) % slices;
                    // Solid: each quad between profile points i and i1 and slices j and j1 becomes
                    // two triangles. Wire: every profile point draws its ring, and each profile
                    // segment draws a line along every slice. A single point with an open profile
                    // therefore draws only one circle.
                    if (solid && i < nSegs)
                        pts.AddRange(new[] { rings[i, j], rings[i1, j], rings[i1, j1], rings[i, j], rings[i1, j1], rings[i, j1] });
                    else if (!solid)
                    {
                        pts.AddRange(new[] { rings[i, j], rings[i, j1] });
                        if (i < nSegs)
                            pts.AddRange(new[] { rings[i, j], rings[i1, j] });
                    }
                }
            }
            if (solid)
                GLRenderer.DrawTriangles(pts);
            else
                GLRenderer.DrawLines(pts);
        }

        /// <summary>
        /// Points evenly spaced counterclockwise around center, the first at angle 0, i.e. center +
        /// (radius, 0).
        /// </summary>
        protected static Vector2[] circleProfile(Vector2 center, float radius, int numPoints)
        {
            var pts = new Vector2[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                float ang = i * 2f * Mathf.PI / numPoints;
                pts[i] = center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius;
            }
            return pts;
        }
    }

    public class SphereShape3D : Shape3D
    {
        public Vector3 Center;
        public float Radius;

        protected override Vector3 Origin => Center;
        protected override float BoundingRadius => Radius;
        protected override float LocalDistance(Vector3 p) => p.magnitude - Radius;

        public override void RenderSolid() => renderRevolved(profile(), 24, false, true);
        public override void RenderWire() => renderRevolved(profile(), 24, false, false);

        Vector2[] profile()
        {
            var pts = new Vector2[13];
            for (int i = 0; i < pts.Length; i++)
            {
                // Runs from -90° to +90° in 15° steps, pole to pole, so the open profile's ends
                // lie on the axis.
                float ang = Mathf.PI * (i / 12f - 0.5f);
                pts[i] = new Vector2(Mathf.Cos(ang) * Radius, Mathf.Sin(ang) * Radius);
            }
            return pts;
        }
    }

    public class BoxShape3D : Shape3D
    {
        public Vector3 Center;
        public Vector3 Size;

        protected override Vector3 Origin => Center;
        /// <summary>
        /// Half the box's diagonal, e.g. Size (2,2,2) gives about 1.732.
        /// </summary>
        protected override float BoundingRadius => Size.magnitude * 0.5f;
        protected override float LocalDistance(Vector3 p) => boxDistance(p, Size * 0.5f);

        Vector3 corner(BoxCorner c)
        {
            // Corners 0 to 3 go around the -z face and 4 to 7 around the +z face in the same
            // order, with 0 and 1 on +y, and 0 and 3 on -x.
            int i = (int) c;
            Vector3 h = Size * 0.5f;
            return toWorld(new Vector3(
                (i == 0 || i == 3 || i == 4 || i == 7) ? -h.x : h.x,
                (i % 4 < 2) ? h.y : -h.y,
                i < 4 ? -h.z : h.z));
        }

        /// <summary>
        /// Six quads of four corner indices each; RenderSolid splits each into the triangles
        /// (a,b,c) and (a,c,d).
        /// </summary>
        static readonly int[] kFaces = { 0, 1, 2, 3, 5, 4, 7, 6, 4, 0, 3, 7, 1, 5, 6, 2, 4, 5, 1, 0, 3, 2, 6, 7 };

        public override void RenderSolid()
        {
            var pts = new List<Vector3>();
            for (int f = 0; f < kFaces.Length; f += 4)
            {
                Vector3 a = corner((BoxCorner) kFaces[f]), b = corner((BoxCorner) kFaces[f + 1]);
                Vector3 c = corner((BoxCorner) kFaces[f + 2]), d = corner((BoxCorner) kFaces[f + 3]);
                pts.AddRange(new[] { a, b, c, a, c, d });
            }
            GLRenderer.DrawTriangles(pts);
        }

        public override void RenderWire()
        {
            var pts = new List<Vector3>();
            // Each pass adds one edge of the -z face, the matching edge of the +z face and the
            // edge joining them: 12 edges in all.
            for (int i = 0; i < 4; i++)
            {
                pts.AddRange(new[] { corner((BoxCorner) i), corner((BoxCorner) ((i + 1) % 4)) });
                pts.AddRange(new[] { corner((BoxCorner) (i + 4)), corner((BoxCorner) ((i + 1) % 4 + 4)) });
                pts.AddRange(new[] { corner((BoxCorner) i), corner((BoxCorner) (i + 4)) });
            }
            GLRenderer.DrawLines(pts);
        }
    }

    /// A cylinder standing on its base center along its central axis (local Y).
    public class CylinderShape3D : Shape3D
    {
        public Vector3 BaseCenter;
        public float Radius;
        public float Height;
        public float RadiusEps;     // added to the radius when hit testing

        public void AlignCentralAxis(Vector3 axis)
        {
            Rotation = Quaternion.FromToRotation(Vector3.up, axis);
        }

        protected override Vector3 Origin => BaseCenter;
        /// <summary>
        /// The farthest point from the base center is on the top rim, e.g. Radius 1, RadiusEps 0,
        /// Height 1 gives about 1.414.
        /// </summary>
        protected override float BoundingRadius => new Vector2(Radius + RadiusEps, Height).magnitude;
        protected override float LocalDistance(Vector3 p)
        {
            Vector2 q = revolvedPt(p);
            // Measures in the (radial, height) plane as a 2D box centered at half height; z is
            // held at 0 inside a half size of 1, so it adds nothing to the outside length.
            return boxDistance(new Vector3(q.x, q.y - Height * 0.5f, 0f), new Vector3(Radius + RadiusEps, Height * 0.5f, 1f));
        }

        Vector2[] profile() => new[] { Vector2.zero, new Vector2(Radius, 0f), new Vector2(Radius, Height), new Vector2(0f, Height) };

        public override void RenderSolid() => renderRevolved(profile(), 16, false, true);
        public override void RenderWire() => renderRevolved(profile(), 16, false, false);
    }

    /// A cone on its base center, its tip Height along local Y.
    public class ConeShape3D : Shape3D
    {
        public Vector3 BaseCenter;
        public float BaseRadius;
        public float Height;

        protected override Vector3 Origin => BaseCenter;
        /// <summary>
        /// A cone lies within the hull of its base rim and its tip, so no point of it is farther
        /// from the base center than the larger of the two.
        /// </summary>
        protected override float BoundingRadius => Mathf.Max(BaseRadius, Height);
        protected override float LocalDistance(Vector3 p)
        {
            Vector2 q = revolvedPt(p);
            Vector2 rim = new Vector2(BaseRadius, 0f), tip = new Vector2(0f, Height);
            float slant = segmentDistance(q, rim, tip);
            // Tests being below the slant line, x ≤ BaseRadius·(Height−y)/Height, multiplied
            // through by Height. With BaseRadius 1 and Height 2, (0.5, 1) gives 1 ≤ 1, on the
            // surface.
            bool inside = q.y >= 0f && q.y <= Height && q.x * Height <= BaseRadius * (Height - q.y);
            if (inside)
                return -Mathf.Min(q.y, slant);
            return Mathf.Min(Mathf.Min(slant, segmentDistance(q, Vector2.zero, rim)), segmentDistance(q, Vector2.zero, tip));
        }

        /// <summary>
        /// Open profile: base center, rim, tip, which gives the base disk and the slanted side.
        /// </summary>
        Vector2[] profile() => new[] { Vector2.zero, new Vector2(BaseRadius, 0f), new Vector2(0f, Height) };

        public override void RenderSolid() => renderRevolved(profile(), 16, false, true);
        public override void RenderWire() => renderRevolved(profile(), 16, false, false);
    }

    public class TorusWireRenderDesc
    {
        public int NumSlices = 64;      // rings around the core circle
        public int NumTubeSlices = 8;   // lines along the tube
    }

    /// A torus about its center's local Y axis: a tube of TubeRadius around a core circle of CoreRadius.
    public class TorusShape3D : Shape3D
    {
        public Vector3 Center;
        public float CoreRadius;
        public float TubeRadius;
        public float TubeRadiusEps;     // added to the tube radius when hit testing
        public TorusWireRenderDesc WireRenderDesc = new TorusWireRenderDesc();

        protected override Vector3 Origin => Center;
        protected override float BoundingRadius => CoreRadius + TubeRadius + TubeRadiusEps;
        protected override float LocalDistance(Vector3 p)
        {
            Vector2 q = revolvedPt(p);
            // TubeRadiusEps thickens the tube only for hit testing; rendering uses TubeRadius.
            return new Vector2(q.x - CoreRadius, q.y).magnitude - (TubeRadius + TubeRadiusEps);
        }

        public override void RenderSolid() => renderRevolved(circleProfile(new Vector2(CoreRadius, 0f), TubeRadius, 12), WireRenderDesc.NumSlices, true, true);

        public override void RenderWire()
        {
            // A one-point open profile draws only the core circle.
            renderRevolved(new[] { new Vector2(CoreRadius, 0f) }, WireRenderDesc.NumSlices, false, false);
            if (WireRenderDesc.NumTubeSlices > 0)
                renderRevolved(circleProfile(new Vector2(CoreRadius, 0f), TubeRadius, WireRenderDesc.NumTubeSlices), WireRenderDesc.NumSlices, true, false);
        }
    }

    /// A circular sector on a plane: from a start point around the center by DegreeAngleFromStart (about the plane's normal).
    public class ArcShape3D : Shape3D
    {
        public Vector3 Center;
        public Vector3 Normal = Vector3.up;
        public Vector3 StartDir = Vector3.right;
        public float Radius;
        public float DegreeAngleFromStart;

        public void SetArcData(Plane plane, Vector3 center, Vector3 startPt, float radius)
        {
            Normal = plane.normal;
            Center = plane.ClosestPointOnPlane(center);
            // The center and start point are both projected onto the plane so StartDir lies in it;
            // the sweep restarts at 0.
            StartDir = Vector3.ProjectOnPlane(plane.ClosestPointOnPlane(startPt) - Center, Normal).normalized;
            Radius = radius;
            DegreeAngleFromStart = 0f;
        }

        protected override Vector3 Origin => Center;
        protected override float BoundingRadius => Radius;
        protected override float LocalDistance(Vector3 p) => p.magnitude - Radius;

        public override bool Raycast(Ray ray, out float hitDist)
        {
            // Plane.Raycast fails for rays parallel to the plane or meeting it behind their
            // origin; after that the hit must lie within the disk and within the sweep.
            if (!new Plane(Normal, Center).Raycast(ray, out hitDist))
                return false;
            Vector3 v = ray.GetPoint(hitDist) - Center;
            if (v.magnitude > Radius)
                return false;
            float ang = Vector3.SignedAngle(StartDir, v, Normal);
            float sweep = DegreeAngleFromStart;
            // SignedAngle gives (-180, 180]; the angle is wrapped to the sweep's side before
            // comparing. With a sweep of 270, an angle of -90 becomes 270 and counts as a hit.
            return sweep >= 0f ? (ang >= 0f ? ang : ang + 360f) <= sweep : (ang <= 0f ? ang : ang - 360f) >= sweep;
        }

        /// <summary>
        /// t runs from 0 at StartDir to 1 at the sweep's end, turning about Normal; Rotation plays
        /// no part here.
        /// </summary>
        Vector3 arcPoint(float t) => Center + Quaternion.AngleAxis(t * DegreeAngleFromStart, Normal) * StartDir * Radius;

        public override void RenderSolid()
        {
            var pts = new List<Vector3>();
            // A fan of 32 triangles from the center.
            for (int i = 0; i < 32; i++)
                pts.AddRange(new[] { Center, arcPoint(i / 32f), arcPoint((i + 1) / 32f) });
            GLRenderer.DrawTriangles(pts);
        }

        public override void RenderWire()
        {
            // The outline of the sector: center, 33 points along the arc, then back to center.
            var pts = new List<Vector3> { Center };
            for (int i = 0; i <= 32; i++)
                pts.Add(arcPoint(i / 32f));
            pts.Add(Center);
            GLRenderer.DrawLineStrip(pts);
        }
    }
}
