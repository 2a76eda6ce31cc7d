using UnityEngine;
using Plan;

namespace Plan
{public interface INavCurves
 {
	/// <summary>
	/// Passed by ref, so the implementation writes its results into the caller's struct.
	/// </summary>
	void UpdateCameraParamsForAltitude(ref NavCameraParams camParams);
 }

/// <summary>
/// Camera parameters that depend on altitude.
/// </summary>
public struct NavCameraParams
 {	public float altitudeMax;
	public float altitudeMin;
	public float altitude;
	public float xTrail;
	public float xLookAt;
	public bool magicInterp;
 }
}
