using UnityEngine;
using UnityEngine.EventSystems;

namespace Plan
{
/// <summary>
/// Base class for the main content area, which only DockPanel owns.
/// DockPanel targets at most one instance inside at a time.
/// </summary>
public class ContentRect : MonoBehaviour
{
	public RectTransform RectTransform
	{
		// Null when the transform is not a RectTransform.
		get { return transform as RectTransform; }
	}

	public DockPanel ParentPanel
	{
		get { return _panel; }
		set { _panel = value; }
	}

	/// <summary>
	/// Overridable hooks. The base implementations do nothing.
	/// </summary>
	public virtual void OnAddedToPanel()
	{
	}

	public virtual void OnRemovingFromPanel()
	{
	}

	private DockPanel _panel;
}

} // end namespace
