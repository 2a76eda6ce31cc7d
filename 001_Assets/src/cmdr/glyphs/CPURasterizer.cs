/*
 * Rasterizes on the CPU, drawing each baked point as a soft disc. Points are blended in ascending
 * z so that higher points cover lower ones, and each pixel samples the viewport grid set up by the
 * base class.
 */
using UnityEngine;
using DrabeTo;

namespace Plan.Glyph
{
public class CPURasterizer : GlyphRasterizer
{
  GlyphPt[] _pts;
  int _N = 0;

  protected override void bakeGlyphPoints(GlyphPts pts)
  {
    int n = pts.Count;
    if( n - _N != 0 ) {
      _N = n;
    }

    _pts = pts.Pts;
    for( int i = 0; i < n; i++ ) { _pts[i].Bake(); }
    // Sorting only the first n points by z fixes the back-to-front order the blend relies on.
    System.Array.Sort(_pts, 0, n, System.Collections.Generic.Comparer<GlyphPt>.Create((a,b) => a.z > b.z ? 1 : (a.z < b.z ? -1 : 0)) );
  }

  protected override void rasterizeToTex()
  {
    var vpSize = _vpSz;
    for( int j = 0; j < vpSize.y; j++ )
    {
      float y = _vpStart.y + _vpStep.y * j;
      int offset = j * vpSize.x;                          // offset into line of pixels
      for( int i = 0; i < vpSize.x; i++ )
      {
        float x = _vpStart.x + _vpStep.x * i;
        int ptsUsed = 0;
        float r = 0f, g = 0f, b = 0f, alpha = 0f;

        // Loop over each point, look for any inside the ellipse
        for( int k = 0; k < _N; k++ ) { ref GlyphPt pt = ref _pts[k];
          float dx = x - pt.x;
          float dy = y - pt.y;
          // distSqr is positive only inside the point's radius; its scaled value is squared and
          // weighted by the point's alpha, then blended over the running color. Example: weights
          // of 0.5 for a red point and then a blue point leave r = 0.25 and b = 0.5.
          float distSqr = pt.radiusSqr - dx*dx - dy*dy;
          if( distSqr > 0f ) {
            ptsUsed |= 1;
            float v = distSqr * pt.radiusInvSqr;
            v = v*v;
            v *= pt.color.a;
            float invV = 1f - v;
            alpha = alpha * invV + v;
            r = r * invV + v * pt.color.r;
            g = g * invV + v * pt.color.g;
            b = b * invV + v * pt.color.b;
          }
        }

        // Channels are scaled by 255.4 and truncated to bytes, the stored alpha is always 255, and
        // row j starts at j × width.
        _pixels[offset + i] = new Color32((byte)(r * 255.4f), (byte)(g * 255.4f), (byte)(b * 255.4f), 255);
      }
    }
  }
}
}
