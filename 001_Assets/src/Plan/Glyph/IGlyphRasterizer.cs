using UnityEngine;

namespace Plan.Glyph
{
/// <summary>
/// Rasterizes the points of a <c>Glyph</c> to a texture.
/// </summary>
public interface IGlyphRasterizer
{
/// <summary>
/// <para>Reset has several important functions and should be performed in the following
/// order before each new glyph generation: </para>
///   <para>1. Clear previously generated glyphs (from <c>RasterizeToTex()</c>).</para>
///   <para>2. Resize target textures if needed using underlying vector viewable size property (cf Unity).</para>
///   <para>3. Set viewport and view angle all in one go, for this render session (primitives invert Y if <c>yUp == true</c>).</para>
///		<para>This avoids the jitter you can get when juggling camera changes, and gives you absolute)</para>
///		  <para>control over the viewport, e.g if you want to try generating multiple glyphs per texture.</para>
/// </summary>
	void ResetViewport(GlyphViewport vp);

/// <summary>
/// Reset text points array and return object for <c>GlyphRenderer</c> to write its points into.
///
/// This call is recommended over "renderGlyphToTex()", as the Rasterizer can maintain a single Vector
/// array and avoid having garbage collection problems with each new image.
/// </summary>
	IGlyphPts ResetGlyphPts();

/// <summary>
/// Render glyph text points to a <c>UnityEngine.Texture2D</c> and return the texture.
/// The optional parameter is an already sized <c>Texture2D</c> that we re-use for efficiency.
/// </summary>
	Texture2D RasterizeToTex(Texture2D reuseTex = null);
}
		
	
}
