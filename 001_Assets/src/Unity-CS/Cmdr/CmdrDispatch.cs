using System.Collections.Generic;
using UnityEngine;
using Plan.Common;
using DrabeTo.Repo;
using Debug = UnityEngine.Debug;

namespace Plan.Cmdr
{
public class CmdrDispatch : MonoBehaviour
{
	public static readonly float kInterchangable	=  100000.0f; // Actor is in the designated CmdrStack
	
	public static readonly float kCompelYield	=  9000.0f;
	public static readonly float kRecommendYield	=  5000.0f;
	public static readonly float kMehYield		=  1000.0f;
	public static readonly float kNoAffinity	=  0.0f;
	
	public static readonly float kNegativeAffinity	= -9000.0f; // for a ctx closely associated with the given actor, but no already in a CmdrStack

	public static CmdrDispatch Instance;

	private CellPool				_cellPool;
	[SerializeField] private CmdrCtx	_CmdrCtxPrefab;
	private CmdrCtxEnumerator		_ctxEnumerator	= new CmdrCtxEnumerator();

	public CellPool CellPool					{ get { return _cellPool; } }

	void Awake()
	{
		Instance		= this;
		_cellPool		= GetComponent<CellPool>();
	}

	// Routes an actor to a foreground ctx that handles it, otherwise to the ctx with the best affinity or a new ctx
	public bool OnActorInvoked(IActor actor, List<CmdrStack> activeStacks)
	{
		bool		handled		= false;

		// Only the foreground ctx of each stack is offered the actor, via its menu 0; the first
		// one that reports a handler ends the search.
		for (CmdrCtx ctx = _ctxEnumerator.Reset(activeStacks, true); ctx != null; ctx = _ctxEnumerator.Next()) {
			handled		= ctx.GetMenu(0).Invoke(CmdrEventID.ActorInvoked, actor);
			if (handled) {
				break;
			}
		}

		if (!handled) {
			CmdrCtx		bestCtx			= null;
			float		bestAffinity	= kNoAffinity;

			// This Reset keeps the stacks loaded above and walks every ctx. The bestCtx == null
			// test makes the first ctx win even when its affinity is negative.
			for (CmdrCtx ctx = _ctxEnumerator.Reset(false); ctx != null; ctx = _ctxEnumerator.Next()) {
				float		affinity;
				ctx.CheckActorAffinity(actor, out affinity);
				if (affinity > bestAffinity || bestCtx == null) {
					bestAffinity	= affinity;
					bestCtx			= ctx;
				}
			}

			// This spawns on activeStacks[0], so the list must not be empty. An affinity between
			// the threshold and kInterchangable leaves the actor unhandled.
			if (bestAffinity <= actor.CreateCtxThreshold) {
				handled		= true;
				activeStacks[0].SpawnNewCtx(_CmdrCtxPrefab, actor);
			} else if (bestAffinity >= kInterchangable) {
				handled		= true;
				bestCtx.BringToFront(true);
			}
		}

		return handled;
	}
};
}
