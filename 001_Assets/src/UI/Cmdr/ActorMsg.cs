namespace Plan.Cmdr
{
/// <summary>
/// Minor notification messages concerning interactions with an <c>IActor</c>
/// </summary>
public enum ActorMsgID
{	Null,

	VisStateChanged,
	ActorClosingAnimate,
	ActorClosingNoAnimate,
}

// ===========================================================================================================================
//		interface IActor
// ===========================================================================================================================

/// <summary>
/// An object in the world that can host a <c>CmdrCtx</c>.
/// </summary>
public interface IActor
{
	string ActorAssetID { get; }
	/// <summary>
	/// Passed by ref, so changes the handler makes to the event are visible to the caller.
	/// </summary>
	bool HandleActorEvent(ref ActorEvent evt);
	IActorDispatch HomeDispatch { get; }
	float GetAffinity(IActor actor);
	float CreateCtxThreshold { get; }
	void PushMenuOnCtx(CmdrCtx ctx);
	void OnCtxClosing(CmdrCtx ctx);
	byte[] Fingerprint { get; }
	/// <summary>
	/// Reticle reads IsVisible, center and radius from the result, so implementations need to fill
	/// all three.
	/// </summary>
	void GetVisorPt(Visor visor, out VisorPt visorPt);
}

/// <summary>
/// Routes and invokes events (<c>HandleActorEvent()</c>) for the CmdrStack model
/// </summary>
public interface IActorDispatch
{
    bool HandleActorEvent(ref ActorEvent evt);					// handle event in actor portal frame
}

/// <summary>
/// Event structure for an <c>IActor</c>.
/// </summary>
public struct ActorEvent
{
	public ActorEventID		EventID;
	public IActor			Actor;
}

/// <summary>
/// Message structure for minor notifications interacting with an <c>IActor</c>.
/// </summary>
public struct ActorMsg
{
	public ActorMsgID		MsgID;
	public IActor			Actor;
}



}  // ns Plan.Cmdr
