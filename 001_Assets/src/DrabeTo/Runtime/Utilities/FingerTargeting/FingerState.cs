namespace DrabeTo
{
	/*	
	 * 	Enumerates the set of possible actions respond to when tracking finger state.
	 */
	public enum FingerVerb
	{
		/// <summary>
		/// Keep None first: as value 0 it is the default, so an unassigned layout slot means no
		/// action.
		/// </summary>
		None,       /* null action - do nothing; include this in the action layout to have no action on that state */
		Tap,        /* user places finger(s) on control surface and then removes them */
		Swipe,      /* user swipes a finger fast on the control surface */
		LongPress,  /* user places the finger(s) down on the target and holds for ~1s */
		Dragging,   /* user presses on the target area and continuously moves their finger in 2D space */
		DragEnded,  /* user releases a press that was classified as a drag */
	}



}
