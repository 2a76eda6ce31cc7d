namespace DrabeTo.Gizmo
{
	using DrabeTo;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using System.Runtime.InteropServices;

	public enum Shape3DRaycastMode
	{
		Solid,   	/* 	a ray projects forward into space and when it intersects
					 * 	the volume of the shape it returns a hit. */	
		Wire,       /* 	a ray hits the shape surface only if it "hits" the
					 * 	wire mesh surface on any of the three principle
					 * 	geometric planes (xy, yz, zx) */
	}
	/*	This protocol class indexes the corners of a solid cube with origin at it's center.
	 */
	public enum BoxCorner
	{
		/// <summary>
		/// Explicit values 0 to 7 allow use as array indices; the back four repeat the front four's
		/// corner order, so corner + 4 is the matching back corner.
		/// </summary>
		FrontTopLeft = 0,
		FrontTopRight = 1,
		FrontBottomRight = 2,
		FrontBottomLeft = 3,
		BackTopLeft = 4,
		BackTopRight = 5,
		BackBottomRight = 6,
		BackBottomLeft = 7,
	};

	/*	This protocol class indexes the planar faces of a solid cube with origin at it's center.
	 */
	public enum BoxFace
	{
		Front,
		Back,
		Left,
		Right,
		Bottom,
		Top,
	}

	/*	This protocol class indexes the 2D edges on the enclosing rectangle of a
	 * 	circular arc.  
	 */
	public enum CircleExtent
	{
		Up = 0,
		Right = 1,
		Bottom = 2,
		Left = 3,
	}

	/*	This protocol class indexes the points of a right-angle triangle.
	 */
	public enum RightAngTriPoint
	{
		RightAngleCorner = 0,
		Up = 1,
		Right = 2,
	}
	/*	This protocol class indexes the extents of a cone's base.
	 */
	public enum ConeBaseExtent
	{
		Right = 0,
		Back = 1,
		Left = 2,
		Forward = 3,
	}

	/*	This protocol class indexes the extents of a cylinder's circular base and
	 * 	top plane.
	 */
	public enum CylinderExtent
	{
		Right = 0,
		Back = 1,
		Left = 2,
		Forward = 3,
	}
	public enum TorusExtent
	{
		/// <summary>
		/// This order differs from ConeBaseExtent and CylinderExtent (Right, Back, Left, Forward),
		/// so casting between them by value changes the direction.
		/// </summary>
		Left = 0,	/* AKA West 	(-X Axis) 	*/
		Forward = 1,	/* AKA North 	(+Z Axis) 	*/
		Right = 2,	/* AKA East 	(+X Axis) 	*/
		Back = 3,	/* AKA South 	(-Z Axis) 	*/
	}
	public enum EqTriangleEdge
	{
		LeftTop,		/* 	edge from pointDir 1 to pointDir 2 	*/
		TopRight,		/* 	edge from pointDir 2 to pointDir 3 	*/
		RightLeft,		/* 	edge from pointDir 3 to pointDir 1 	*/
	};

	/*	This protocol class indexes the three points of an equilateral triangle.
	 */
	public enum EqTrianglePoint
	{
		Left = 0,
		Top = 1,
		Right = 2,
	};

	/*	This protocol class indexes the 2D planar quadrants created when the XY,YZ,
	 * 	and ZX planes are overlaid on a central 3D model-space local frame origin.
	 */
	public enum PlaneQuadrantId
	{
		First = 0,
		Second = 1,
		Third = 2,
		Fourth = 3,
	};

	/*	This enumeration describes the sign convention of a local frame axis.
	 */
	public enum AxisSign
	{
		/// <summary>
		/// Positive is 0, so an unassigned AxisSign defaults to positive.
		/// </summary>
		Positive = 0,
		Negative = 1
	}

	/*	This protocol class indexes the kinds of face area of a box.
	 */
	public enum BoxFaceAreaType
	{
		/// <summary>
		/// Invalid is value 0, so an unassigned BoxFaceAreaType reads as Invalid.
		/// </summary>
		Invalid,
		Quad,
		Line,
	};

	/*	Describes a planar face of a box: which face, its plane and its center.
	 */
	[StructLayout(LayoutKind.Sequential)]
	public struct BoxFaceDesc
	{
		public BoxFace Face;
		public Plane Plane;
		public Vector3 Center;
	};
	/*	This protocol class indexes the corners of a quad.
	 */
	public enum QuadCorner
	{
		/// <summary>
		/// Same corner order as each face in BoxCorner, so a front corner's index maps directly to
		/// a QuadCorner.
		/// </summary>
		TopLeft = 0,
		TopRight = 1,
		BottomRight = 2,
		BottomLeft = 3,
	}
	/*	This protocol class indexes the geometric features of a sphere wire quadrant.
	 */
	public enum SphereRightUpExtent
	{
		Left = 0,      	/* 	AKA West 	(-X Axis) 	*/
		Up = 1,  	/* 	AKA North 	(+Y Axis) 	*/
		Right = 2,    	/* 	AKA East	(+X Axis) 	*/
		Down = 3,     	/* 	AKA South 	(-Y Axis) 	*/
	}

}
