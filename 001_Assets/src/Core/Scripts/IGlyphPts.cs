using UnityEngine;

namespace Plan.Glyph
{
	
// ==========================================================================================================================
//		interface IGlyphPts
// ==========================================================================================================================
/// <summary>
/// A set of GlyphPts (a "Glyph") that a <c>GlyphRasterizer</c> can draw to a texture.
/// </summary>
public interface IGlyphPts
{
	/// <summary>
	/// Order matters: assigning Count resets the points to defaults, so assigning it after SetPoint
	/// calls would wipe what was written.
	/// </summary>
	int Count { get; set; }											// client (GlyphRenderer) is responsible for setting the count. Don't initialized until you are ready to write points (sets default values)
	void SetPoint(int idx, ref GlyphPt pt);							// add the specified point to an array of GlyphPts
}
}
