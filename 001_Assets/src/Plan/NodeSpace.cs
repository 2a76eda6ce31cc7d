/*
 * Keeps one SpaceNode per node keypath, acquired from a prefab when the node store first reports a
 * change for that keypath and reclaimed when it reports removal. New locations placed from a world
 * hit point become Nodes and go through finishCreate into the same update path. Update drains
 * queued regens in batches, or redoes every node when a full regen is flagged. NodeRaycast scores
 * nodes against a viewport touch point. PlaceNewLocation and CommitNode use NodeStore, which
 * exists only between StartSync and CancelSync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DrabeTo;
using DrabeTo.Repo;


namespace Plan {

public class NodeSpace : MonoBehaviour, DrabeTo.Repo.INodeProtocol
{
	public readonly static string kNewLocationGlyph = "space/glyph/new-location";
	[NonSerialized]
	public CASpace CASpace;
	[SerializeField] SpaceNode _spNodePrefab;

	Dictionary<string, SpaceNode> _nodes = new Dictionary<string, SpaceNode>(64);

	NodeStore NodeStore;
	Transform _activeNodes;

	/// <summary>
	/// Drained by Update at most _maxUpdateBatch entries per frame; RegenAllNodes empties it.
	/// </summary>
	Queue<SpaceNode> _regenQueue = new Queue<SpaceNode>(64); // prealloc
	int _maxUpdateBatch = 20;
	/// <summary>
	/// Static, so the numbering is shared by every NodeSpace and cycles through 1 to 999.
	/// </summary>
	static int _locationNum;
	// support list for NodeRaycast(), to prevent allocs. single-threaded assumption...
	static readonly SpaceNode [] _raycastHits = new SpaceNode[8];
	static readonly float []     _hitScore    = new float    [8];
	bool _regensPending;
	bool _regenAll;

	public void Awake()
	{
		_activeNodes = transform;
	}

	#region INodeProtocol

	public KeypathScope NodeScope { get { return KeypathScope.Shallow; } }	// we only sync this level

	/// Any unprocessed events are passed on to the node source object's parent container, normally a controller type.
	public virtual bool OnNodeEvent(NodeEvent nodeEvent)
	{
		return false;
	}

	public void OnNodeChanged(NodeStore sender, Node node)
	{
		if(node.IsTypeOf("plan/node/1")) {

            UpdateSpaceNodeForNode(node);

		}
        else {
			Debug.LogWarning("unrecognized node type: "+node.TypeID);
		}
	}

	public bool OnNodeRemoved(string nodeKeypath, bool removeAll)
	{
		RemoveNode(nodeKeypath);
		return !removeAll; // stop on first removal, or not
	}

	#endregion
	// INodeProtocol

	/// Triggers a full load of targeted nodes, under its repo.
	public void StartSync(INodeParent nodeParent, string nodeSpaceKeypath)
	{
		// registers this NodeSpace with SyncEngine
		NodeStore = new NodeStore(this);
		NodeStore.StartSync(nodeParent, nodeSpaceKeypath);
	}

	public void CancelSync()
	{
		if(NodeStore != null) {
			NodeStore.CancelSync();
			NodeStore = null;
		}
	}

	public void RemoveNode(string relKeypath)
	{
		if(_nodes.TryGetValue(relKeypath, out SpaceNode spNode)) {
			_nodes.Remove(relKeypath);
			spNode.Reclaim();
		}
	}

	public SpaceNode UpdateSpaceNodeForNode(Node node, bool updateNow=false)
	{
	    SpaceNode spNode = null;
	    Util.Assert(node.Op == NodeOp.DidChange);
	    // On a miss spNode stays null, so a pooled instance is acquired and registered under the
	    // keypath before being reset from the node.
	    _nodes.TryGetValue(node.Keypath, out spNode);
	    if(spNode == null) {
	        spNode = _spNodePrefab.Acquire<SpaceNode>(_activeNodes, activate:true, keepWorldPos:true);
	        _nodes[node.Keypath] = spNode;
	    }
	    spNode.ResetWithNode(this, node);
	    return spNode;
	}

    public void CommitNode(Node node)
    {
	    this.NodeStore.PutNode(node, null);
	}

	public SpaceNode PlaceNewLocation(Vector3 worldPos, Vector3 scale, Vector3 worldNormal)
	{
		// Position is stored in the local space of the node parent, with X1 taking x, X2 taking z
		// and X3 taking y; scale and rotation below use the same order and leave any component
		// within 1e-7 of its default unset.
		Vector3 localPos = _activeNodes.InverseTransformPoint(worldPos);
	    var node = new Node {
	        TypeID = "plan/node/1",
		    AssetURI = DrabeTo.App.Settings.GetStr(kNewLocationGlyph),
		    X1 = localPos.x, X2 = localPos.z, X3 = localPos.y
	    };
	    node.SetKeypath(NodeStore.NodeURI.Keypath, Util.NewGuidBase64u());
	    if(Mathf.Abs(scale.x - 1) > 1e-07f) node.Scale1 = scale.x;
	    if(Mathf.Abs(scale.z - 1) > 1e-07f) node.Scale2 = scale.z;
	    if(Mathf.Abs(scale.y - 1) > 1e-07f) node.Scale3 = scale.y;

	    Vector3 localNormal = _activeNodes.InverseTransformDirection(worldNormal); // aka up
		// Rotation turns local up onto the hit surface normal, so a node placed on a wall stands
		// out from it.
		var rot = Quaternion.FromToRotation(Vector3.up, localNormal);
		var euler = rot.eulerAngles;
	    if(Mathf.Abs(euler.x) > 1e-07f) node.Rotate1 = euler.x;
	    if(Mathf.Abs(euler.z) > 1e-07f) node.Rotate2 = euler.z;
	    if(Mathf.Abs(euler.y) > 1e-07f) node.Rotate3 = euler.y;

	    var spNode = finishCreate(node, updateNow:true);
		spNode.IsVolatile = true;
	    return spNode;
	}

	public SpaceNode finishCreate(Node node, bool updateNow)
	{
	    if(node.Text.Length == 0) {
	        // Examples: 0 gives 1, 998 gives 999, 999 wraps to 1.
	        _locationNum = 1 + (_locationNum % 999);
	        node.Text = String.Format("Location {0}", _locationNum);
	    }
	    return UpdateSpaceNodeForNode(node, updateNow);
	}

	// Processes pending regens in batches; prevents ugly parent relayouts
	void Update()
	{
	    if(_regensPending) {
	        if(_regenAll) {
	            RegenAllNodes();
	            _regensPending = false;
	            _regenAll = false;
	        }
			else {
				// With 45 queued and a batch of 20, three frames process 20, 20 and 5, and the
				// pending flag clears on the third.
				int batchSize = _regenQueue.Count;
				if(batchSize > 0) {
					if(batchSize > _maxUpdateBatch) batchSize = _maxUpdateBatch;
		            while(batchSize-- > 0) {
		                _regenQueue.Dequeue().RecalcViewportScaleAndPosition(this.CASpace, true);
		            }
				}
	            if(_regenQueue.Count == 0) {
	                // no longer any regens pending
	                _regensPending = false;
	            }
	        }
	    }
	}

	// Checks if any nodes are within walk-up radius
	public bool NodeRaycast(Vector2 viewportUV, float mmPerPixel, SpaceNode prevHit, out SpaceNode hitNode)
	{
		RectTransform rt = CASpace.Viewport.RectTransform;
		Rect rtRect = rt.rect;
		Vector2 touchPos = rt.TransformPoint(rtRect.x + viewportUV.x*rtRect.width,
											 rtRect.y + viewportUV.y*rtRect.height, 0);
		int maxHitList = _hitScore.Length;
		int hitCount = 0;
		float uiScale = rt.lossyScale.x;
		// Touch radius is 3 mm converted to pixels and scaled by the viewport scale; at 0.1 mm per
		// pixel and scale 1 that is 30.
		float touchDistance = 3 * uiScale / mmPerPixel;
		foreach(var kvp in _nodes) {
			SpaceNode spNode = kvp.Value;
			float score = spNode.RaycastScore(touchPos, touchDistance);
			if(score > 0) {
				int slot = 0;
				// The first eight positive scores fill slots in order; after that the weakest kept
				// slot is found and replaced only by a strictly higher score.
				if(hitCount < maxHitList) {
					slot = hitCount;
					hitCount++;
				}
				else {
					for(int i=1; i < hitCount; i++) {
						if(_hitScore[slot] > _hitScore[i]) slot = i;
					}
					if(_hitScore[slot] >= score) continue;		// weaker than every hit kept
				}
				_hitScore[slot] = score;
				_raycastHits[slot] = spNode;
			}
		}
		int idx = 0;
		// With a prevHit given, idx stays 0 and the first kept hit is returned instead of the
		// highest scoring one.
		if(!prevHit) {
			for(int i=1; i < hitCount; i++) {
				if(_hitScore[i] > _hitScore[idx]) idx = i;
			}
		}
		hitNode = hitCount > 0 ? _raycastHits[idx] : null;
		// Clearing the used slots keeps the static array from holding SpaceNode references between
		// calls; scores are simply overwritten next time.
		for(int i=0; i < hitCount; i++) {
			_raycastHits[i] = null;
		}
		return hitCount > 0;
	}

    public void RegenAllNodes()
    {
        // Queued entries are dropped because every node is recalculated right below.
        _regenQueue.Clear();
        foreach(var spNode in _nodes.Values) {
            spNode.RecalcViewportScaleAndPosition(this.CASpace, false);
        }
		this.CASpace?.ParentPanel.UpdateReticles();
    }
}

}
