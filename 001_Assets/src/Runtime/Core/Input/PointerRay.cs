using UnityEngine;

namespace DrabeTo {

/// A 3D ray from screen space to world space, geared for mouse pointer or a finger press
public struct PointerRay
{
    public Vector2      ViewportPos;
    public bool         InsideViewport; 
    public TouchStatus  Status;
    public Ray          Ray;

    public void UpdatePosition(Vector2 vpPt, Camera camera)
    {
        Ray = camera.ViewportPointToRay(vpPt);
        ViewportPos = vpPt;
        InsideViewport = vpPt.x >= 0 && vpPt.x <= 1.0f && vpPt.y >= 0 && vpPt.y <= 1.0f;
    }
};

} // DrabeTo
