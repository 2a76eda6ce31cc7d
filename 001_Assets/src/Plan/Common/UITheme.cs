namespace Plan.Common
{
	/// <summary>
	/// The app's UI theme: the layers of sprites, fonts and colours that the UI's agents apply.
	/// </summary>
	public class UITheme
	{
	}
}
