using System.Collections.Generic;
using UnityEngine;

namespace Plan
{

public class ContainerMgr : MonoBehaviour
{
	public Container _ContainerPrefab;

	public NavTracker _NavTrackerPrefab;

	public DotMatrix.DotPlane _DotPlanePrefab;

	/// <summary>
	/// Each Container instance will be realloced to some space at a unique position along an imaginary Y axis equal to this period
	/// </summary>
	public const float CONTAINER_INTERVAL = 6500;

	/// <summary>
	/// Only one container is shown at a time via this getter/setter. The container that's not active (not being seen
	/// by the user) is put in RenderToTex mode so that it comes to life when seen.
	/// </summary>
	public Container LiveContainer
	{
		get { return _liveContainer; }
		set
		{
			// Reassigning the current live container does not demote it.
			if (_liveContainer != null && _liveContainer != value) {
				_liveContainer.Status = ContainerStatus.RenderToTex;
			}
			_liveContainer = value;
		}
	}

	public static ContainerMgr Instance;

	/// <summary>
	/// The collection of Container keyed by their Y axis space index.
	/// </summary>
	private SortedList<int, Container> _containers = new SortedList<int, Container>();

	private Container _liveContainer;

	private void Awake()
	{
		Instance = this;
	}

	public Container InstantiateContainer()
	{
		return GameObject.Instantiate<Container>(_ContainerPrefab, transform, false);
	}

	public void OnContainerRealloc(Container container)
	{
		// Find first open Y-index going out from 0
		int idx = 0;
		bool found = false;
		for (int i = 0; !found; i++) {
			for (int sign = -1; sign <= 1 && !found; sign += 2) {
				idx = sign * i;
				if (! _containers.ContainsKey(idx)) {
					// Add to collection
					_containers.Add(idx, container);
					// Set y axis position in world space
					Vector3 pos = default(Vector3);
					pos.y = idx * CONTAINER_INTERVAL;
					container.transform.position = pos;
					found = true;
				}
			}
		}
	}

	public void ReleaseContainer(Container container)
	{
		// A container not found in the list is still destroyed, and its slot becomes free for the
		// next Realloc.
		int index = _containers.IndexOfValue(container);
		if (index >= 0) {
			_containers.RemoveAt(index);
		}
		GameObject.Destroy(container.gameObject);
	}

	/// <summary>
	/// Sets the settings for the containers owned by this mgr such that the passed container is in RenderLive mode,
	/// and all other containers are in RenderToTex mode.
	/// </summary>
	public void MakeFullscreen(Container container)
	{
		foreach (Transform t in transform) {
			// Every direct child of the manager is treated as a Container.
			Container c     = t.GetComponent<Container>();
			if (c == container) {
				c.Status = ContainerStatus.RenderLive;
			}
			else {
				c.Status = ContainerStatus.RenderToTex;
			}
		}
	}
}

} // namespace
