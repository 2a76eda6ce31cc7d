using UnityEngine;

namespace Plan.DotMatrix
{
// ======================================================================================================================================
// 		struct Dot
// ======================================================================================================================================
/// <summary>
/// A single dot placed in a 'DotRing'.
/// </summary>
public struct Dot
{
	public float x;
	public float y;
	public float alphaScale;
	/// <summary>
	/// ushort, so at most 65536 distinct index values can be referenced.
	/// </summary>
	public ushort defIndex;
}

// ======================================================================================================================================
// 		struct DotType
// ======================================================================================================================================
/// <summary>
/// Properties of the 'vertices' in a 'DotRing'.
/// </summary>
public struct DotType
{	
	public float scale;												// raw scale of dot, not adjusted for def or order
    public float alpha;												// transparency
}

// ======================================================================================================================================
// 		interface IDotMesh
// ======================================================================================================================================
/// <summary>
/// Receives dots generated for a 'DotRing'.
/// </summary>
public interface IDotMesh
{
	void AddHint(int N);
	void AddDots(float dx, float dy, Dot[] dots);
}

// ======================================================================================================================================
// 		interface IDotRingGenerator
// ======================================================================================================================================
/// <summary>
/// Generates the dots of each 'DotRing'.
/// </summary>
public interface IDotRingGenerator
{
	/// <summary>
	/// Implementations must assign dotTypes before returning, as required for an out parameter; any
	/// array the caller held is replaced.
	/// </summary>
	void Init(Color primary, Color secondary, out DotType[] dotTypes);
	/// <summary>
	/// Results arrive through dotMesh rather than a return value.
	/// </summary>
	void GenerateDotRing(int ring, IDotMesh dotMesh);
	float GetOrderFactor();
}


}  // ns Plan.DotMatrix
