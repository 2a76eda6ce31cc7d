/*
 * Base class that turns glyph points into an RGBA texture. Callers call ResetViewport to size the
 * pixel buffer and sampling grid, fill the points returned by ResetGlyphPts, and then call
 * RasterizeToTex. RasterizeToTex bakes the points once per reset before the subclass fills the
 * pixels.
 */
using UnityEngine;

namespace Plan.Glyph
{
public abstract class GlyphRasterizer : IGlyphRasterizer
{
  protected GlyphPts _glyphPts = new GlyphPts();
  protected bool _baked = false;

  protected Color32[] _pixels;
  protected Vector2   _vpStart;
  protected Vector2   _vpStep;
  protected Vector2Int _vpSz;

  protected abstract void rasterizeToTex();
  protected abstract void bakeGlyphPoints(GlyphPts pts);

  public void ResetViewport(GlyphViewport vp)
  {
    vp.PrepareToStep(out _vpStart, out _vpStep, out _vpSz);
    int numPx = _vpSz.x * _vpSz.y;

    // The buffer is reallocated only when the pixel count changes.
    if( _pixels == null || _pixels.Length != numPx ) {
      _pixels = new Color32[numPx];
    }
  }

  public IGlyphPts ResetGlyphPts()
  {
    _glyphPts.Count = 0;
    _baked = false;
    return _glyphPts;
  }

  public Texture2D RasterizeToTex(Texture2D reuseTex = null)
  {
    if( !_baked ) {
      bakeGlyphPoints(_glyphPts);
      _baked = true;
    }
    rasterizeToTex();

    Texture2D tex = null;
    // A supplied texture is reused when it can be reinitialized to the viewport size; otherwise a
    // new texture is created.
    if( reuseTex != null && reuseTex.Reinitialize(_vpSz.x,_vpSz.y,TextureFormat.RGBA32,false) ) {
      tex = reuseTex;
    }
    if( tex == null ) {
      tex = new Texture2D(_vpSz.x,_vpSz.y,TextureFormat.RGBA32,false);
    }
    tex.SetPixels32(_pixels);
    tex.wrapMode = TextureWrapMode.Clamp;
    tex.filterMode = FilterMode.Bilinear;
    tex.Apply();

    return tex;
  }
}
}
