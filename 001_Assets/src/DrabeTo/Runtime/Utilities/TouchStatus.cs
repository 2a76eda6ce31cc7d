namespace DrabeTo
{
	using UnityEngine;

	public enum TouchGesture
	{
		Indeterminate,
		Pan,
		Pinch,
		Dolly,
	}
	/// <summary>
	/// Tap..Dragging are bounded by value, so a new press state must be numbered between Tap and
	/// Dragging to fall inside FirstPress..LastPress.
	/// </summary>
	public enum TouchStatus
	{
		Idle = 0,
		Starting = 1,
		Tap = 2,
		Swipe = 3,
		LongPress = 4,
		Dragging = 5,
		Ending = 6,     /* Ending is a context state used internally -- when act for this frame, touch is terminate.  Not a valid state for client. */	
		Canceled = 7,   /* Canceled is a context state used internally -- when act for this frame, touch is terminate.  Not a valid state for client. */

		FirstPress = Tap,       /* Tap..Dragging: a press under way (after Starting, before Ending) */
		LastPress = Dragging,

	}
}
