using System;

using UnityEngine;
using Plan;

namespace Plan
{
/// <summary>
/// Animation state of a UI element.
/// </summary>
public enum ActiveState
{ 	Inactive,
	/// <summary>
	/// Plan.Cmdr declares its own ActiveState with the same members, and code inside that namespace
	/// resolves the unqualified name to that one instead.
	/// </summary>
	AnimateIn,
	Active,
	AnimateOut,
}

// ===========================================================================================================================
//		enum CameraMode, TetherMode
// ===========================================================================================================================
/// <summary>
/// Nav panel camera/tether mode.
/// </summary>
public enum CameraMode
 { FromBehind,									// tethered to anchor by elastics from behind
   FirstPerson,									// aim from anchor
   BirdsEye,										// top-down over anchor
   Ortho
 }

/// <summary>
/// How the view is anchored.
/// </summary>
public enum TetherMode
 {	Auto,
	AnchoredAtWorldPosition,
	AnchoredAtViewportPosition
 }

/// <summary>
/// Surface layers.
/// </summary>
public enum SurfaceLayers : byte
 {	All,
	Nav,
	Aux,
	/// <summary>
	/// Count marks the number of layers rather than being a layer; keep it last so it stays equal
	/// to the number of values above it.
	/// </summary>
	Count
 }

/// <summary>
/// Status shown on a tab.
/// </summary>
public enum TabStatus
 {	None,
	Disabled,
	Fault,
	Warning,
	StartingUp,
	Idle,
	Activity
 }

// ===========================================================================================================================
//		struct CamState
// ===========================================================================================================================
/// <summary>
/// Exported camera state.
/// </summary>
[Serializable]
public struct CamState
{	public float px;
	public float py;
	public float pz;
	public float d;
	public float rx;
	public float ry;
	public float rz;
	/// <summary>
	/// Field of view is stored as a whole number, so a fractional value loses its fraction here.
	/// </summary>
	public int fov;
	public float alt;
	public bool ortho;
	public string mode;
	public int vers;
}

// ===========================================================================================================================
//		struct NavViewState (save state)
// ===========================================================================================================================
/// <summary>
/// Save settings params for a particular point of view. Only used in checkpointing exploration.
/// </summary>
public struct NavViewState
{	public float camDist;
	public Vector3 viewAngles;
	public Vector3 viewAnchor;
}

// ===========================================================================================================================
//		interface IPanelDependency
// ===========================================================================================================================
/// <summary>
/// Implemented by the hosting class for Nav.
/// </summary>
public interface IPanelDependency
{
	/// <summary>
	/// Answers through the callback rather than a return value, so the reply can arrive later, for
	/// example after an animation.
	/// </summary>
	void OnAttemptClose(DockPanel panel, Action<bool> readyToClose);	// is animation over?
	void OnPanelClosing(DockPanel panel);
}

}
