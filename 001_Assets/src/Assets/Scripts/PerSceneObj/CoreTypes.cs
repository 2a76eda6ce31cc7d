/*
 * Gizmo value sets, bit flags and the contract by which a target receives gizmo events and exposes
 * the Transform the gizmo acts on.
 */
namespace DrabeTo.Gizmo
{
	using DrabeTo;
	using System;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using Google.Protobuf;
	using Google.Protobuf.Collections;
	using Google.Protobuf.Reflection;

	public enum GizmoEvent
	{
		GizmoRemoved,
		GizmoAttached,
		GizmoDisabled,
		GizmoEnabled,
		DragStart,
		DragEnd,
	}
	public enum GizmoCapType
	{
		Cone,
		Box,
		Sphere,
	}
	public enum GizmoMatID
	{
		None,
		Solid,
		Torus,
	}
	public enum GizmoDragChannel
	{
		None,
		Offset,
		Rotate,
		Scale,
	}
	[Flags]
	public enum GizmoFlags
	{
		None = 0,
		CanMove = 1 << 0,
		CanRotate = 1 << 1,
		CanScale = 1 << 2,
		CanDistort = 1 << 3,
		/// <summary>
		/// Default is 7: the move, rotate and scale bits are set and CanDistort (8) is left clear.
		/// </summary>
		Default = CanMove | CanRotate | CanScale,
	}
	[Flags]
	public enum BVHNodeFlags
	{
		None = 0,
		Root = 1 << 0,
		Terminal = 1 << 1,
	}

	public interface IGizmoTarget
	{
		/// <summary>
		/// Receives the gizmo raising the event along with the event's kind.
		/// </summary>
		void OnGizmoEvent(Gizmo gizmo, GizmoEvent gizmoEvent);
		Transform GizmoTargetTransform { get; }
	}
}
