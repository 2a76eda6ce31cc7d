namespace DrabeTo
{
	/* 	An interface for a target subscribing to screen touches.
	 */
	public interface IInputTarget
	{

		bool OnPointerDown(InputRect inputRect, UnityEngine.Vector2 screenPos);

		bool OnCaptureUpdate(TouchState state);

		/// <summary>
		/// Has a public setter, so code outside the implementer can mark or clear capture.
		/// </summary>
		bool InputIsCaptured { get; set; }

	}


}
