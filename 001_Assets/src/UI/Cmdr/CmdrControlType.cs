namespace Plan.Cmdr
{
/// <summary>
/// When the user manipulates a subwidget in a particular cell...
/// </summary>
public enum CmdrControlType
 { PickerMenu,
 	/// <summary>
 	/// Values count up from 0, so inserting a member renumbers those after it.
 	/// </summary>
 	ColorPicker,
 	ToggleSwitch,
 	NumberSlider,
 	StringEditor,
 	ParagraphEditor
 }

}  // ns Plan.Cmdr
