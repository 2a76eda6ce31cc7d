namespace Plan.Cmdr
{
// ===========================================================================================================================
//		interface ICmdrPicker
// ===========================================================================================================================
/// <summary>
/// Interface for a CmdrItem that is a picker.
/// </summary>
public interface ICmdrPicker
{
  /// <summary>
  /// itemCount bounds the idx given to the two methods below; e.g. 3 items give indices 0 to 2.
  /// </summary>
  void GetPickerInfo(out int itemCount);
  void SelectPickerItem(int idx);						// select the picker menu item at idx
  void SetupPickerItem(int idx, CmdrItem subItem);		// fill CmdrSubItem from picker data item at idx
}

}  // ns Plan.Cmdr
