using System;

namespace Plan
{

/// <summary>
/// Options for <c>ICamControl.CamControlOpts</c>
/// </summary>
public enum CamControlOpts
{	NoFlags				= 0x00,
	
	/// <summary>
	/// Values are bit masks, so new options need distinct powers of two; NoFlags is zero.
	/// </summary>
	HideAltitudeUnits	= 0x01
}

/// <summary>
/// Delegate of a camera control.
/// </summary>
public interface ICamControlDelegate
{
	void OnAltChanged(float inAltitude);
	CameraMode CameraMode { get; set; }
	float GroundAltitudeAtPos();
	string ExportCameraState();
	bool ImportCameraState(string camState, bool animate);
}
}
