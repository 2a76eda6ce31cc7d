/*
 * Base class for scene objects that can present a command menu context and send actor events to a
 * dispatch. When GetRootMenu is set, the actor pushes that root onto a CmdrCtx and subscribes the
 * context to its messages. Closing the actor, on destroy or on reclaim to its pool, then emits a
 * closing message that makes the context close. OnCtxClosing undoes both subscriptions. Affinity
 * values tell a dispatch how strongly this actor claims an event, and pooled reuse resets them to
 * defaults.
 */
using System;

using UnityEngine;

namespace Plan.Cmdr
{
  public class CmdrActor : DrabeTo.Poolable, IActor
  {
    static public readonly float sDefaultCreateCtxThreshold = CmdrDispatch.kNoAffinity;
    static public readonly float sDefaultSelfAffinity = CmdrDispatch.kNoAffinity;

    [NonSerialized] public float SelfAffinity = sDefaultSelfAffinity;
    float _CreateCtxThreshold = sDefaultCreateCtxThreshold;

    public event Action<ActorMsg> ActorMsgListeners;
    void OnDestroy()
    {
      OnScopeClosing();
    }

    public void OnScopeClosing( bool animate = true )
    {
      // Maps the animate flag onto the two closing messages, which CmdrCtx.OnParentActorMsg turns
      // into CloseCtx(true) or CloseCtx(false).
      EmitMsg( animate ? ActorMsgID.ActorClosingAnimate : ActorMsgID.ActorClosingNoAnimate );
    }

    public void EmitMsg( ActorMsgID msgID )
    {
      if ( ActorMsgListeners != null )
        ActorMsgListeners( new ActorMsg { MsgID = msgID, Actor = this } );
    }


    protected override void OnAcquire()
    {
      CreateCtxThreshold = sDefaultCreateCtxThreshold;
      SelfAffinity = sDefaultSelfAffinity;
      base.OnAcquire();
    }

    protected override void OnReclaim()
    {
      // Listeners hear the closing message before the identity and root-menu fields are cleared.
      OnScopeClosing();

      ActorAssetID = null;
      GetRootMenu = null;

      base.OnReclaim();
    }

    // used to establish identity with a possibly remote agent 
    public string ActorAssetID { get; set; }
    public byte[] Fingerprint { get; set; }

    // If set, this is the root CmdrItem to push if this actor wishes to be invoked or present a command ctx
    public Func<CmdrRoot> GetRootMenu { get; set; }


    public float CreateCtxThreshold
    {
      set { _CreateCtxThreshold = value; }
      // Without a root menu the actor cannot present a context, so it reports negative affinity
      // whatever value was stored.
      get { return GetRootMenu == null ? CmdrDispatch.kNegativeAffinity : _CreateCtxThreshold; }
    }

    public virtual IActorDispatch HomeDispatch
    {
      get { return null; }
    }

    public virtual float GetAffinity( IActor actor )
    {
      // Claims only events about itself; any other actor gets kNoAffinity.
      if ( (object) this != (object) actor )
        return CmdrDispatch.kNoAffinity;

      return SelfAffinity;
    }

    public virtual void GetVisorPt( Visor visor, out VisorPt visorPt )
    {
      Vector3 scale = transform.lossyScale;
      // The radius is a quarter of the x world scale plus a quarter of the y; for example, a lossy
      // scale of (2, 2) gives radius 1.
      visorPt = new VisorPt() { center = transform.position, radius = 0.25f * scale.x + 0.25f * scale.y };
    }

    protected virtual void onCtxStatusChanged( CmdrCtx ctx )
    {}


    public void PushMenuOnCtx( CmdrCtx ctx )
    {
      // Paired with OnCtxClosing, which removes both subscriptions. GetRootMenu must be non-null
      // here.
      ActorMsgListeners += ctx.OnParentActorMsg;
      ctx.OnCtxStatusChanged += this.onCtxStatusChanged;

      var rootMenu = GetRootMenu();
      rootMenu.ParentActor = this;

      ctx.PushMenu( rootMenu, CmdrFlags.ReplaceState );
    }

    public void OnCtxClosing( CmdrCtx ctx )
    {
      ActorMsgListeners -= ctx.OnParentActorMsg;
      ctx.OnCtxStatusChanged -= this.onCtxStatusChanged;
    }


    public bool HandleActorEvent( ActorEventID evtID )
    {
      ActorEvent evt = new ActorEvent() { Actor = this, EventID = evtID };
      return HandleActorEvent( ref evt );
    }

    public bool HandleActorEvent( ref ActorEvent evt )
    {
      var dispatch = HomeDispatch;
      // Falls back to the first visor's home dispatch when this actor supplies none of its own.
      if ( dispatch == null )
        dispatch = AppSession.Visors[0].HomeDispatch;

      return dispatch.HandleActorEvent( ref evt );
    }

    public virtual bool InvokeActor()
    {
      return HandleActorEvent( ActorEventID.ActorInvoked );
    }

  }

}
