using Plan;

using UnityEngine;

namespace Plan.Glyph
{
// ======================================================================================================================================
// 		interface IRandom
// ======================================================================================================================================
/// <summary>
/// Interface to an external random source for use by a <c>GlyphRenderer</c>
/// </summary>
public interface IRandom
{
	/// <summary>
	/// The seed is a byte array so it can be stored and replayed. The same bytes are expected to
	/// give the same sequence, which keeps glyph output deterministic.
	/// </summary>
	void ResetSeed(byte[] inEntropy);								// seed random source; <c>GlyphRenderer</c>s often store the seed used and export state
	/// <summary>
	/// Each call advances the sequence, so repeated output needs the same number and order of draws
	/// after each reset.
	/// </summary>
	uint NextUInt32();												// next pseudo-random int
}

// ======================================================================================================================================
// 		interface IGlyphRenderer
// ======================================================================================================================================
/// <summary>
/// Generates a deterministic sequence of structured text <c>Vector3</c>s for use by a <c>IGlyphRasterizer</c>.
/// </summary>
public interface IGlyphRenderer
{
/// <summary>
/// <c>GlyphGen</c> calls once at startup to let the <c>GlyphRenderer</c> instance know it
/// needs to allocate resources and load its appearance parameters. Each call to generateGlyphTex()
/// will cause other initialization activity.
///
/// The optional initial random seed SHOULD be set by the GlyphGen to uniquely set the
/// artistic style for the entire site, asset bundle, app session, or whatever you please. All
/// glyph renderings generated with this instance will then be consistent with each other.
/// </summary>
	void SetupRenderer(IRandom rng, in byte[] setupSeed = null, string[] args = null);

/// <summary>
/// Set a new random seed (entropy) for the next glyph. Usually a very large array of bytes.
/// </summary>
	void ResetSeed(in byte[] glyphSeed);
	

/// <summary>
/// For each render parameter, compute new render vertices for nominal time. The
/// Text renderer SHOULD set the z vertex to particle sizes suitable for rendering as a bump map,
/// if the variable is available (used for glyph encode/decode but not rendering).
/// 
/// We now generate a MetaPoint array with vector "width" information so we can emulate offline brush
/// effects (i.e "ink bleed"). The first three components are still the position.
/// </summary>
	void ExportGlyph(float t, IGlyphPts pts);
				
}
}
