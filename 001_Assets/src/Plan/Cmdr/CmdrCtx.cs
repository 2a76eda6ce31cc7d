/*
 * Runs one pooled menu context: a stack of CmdrItem menus shown through a CmdrScroller, with a
 * tab, a reticle and fade-and-scale animations. PushMenu with ReplaceState installs a new root and
 * starts the animate-in. A plain PushMenu or a PopMenu walks the stack and fires lifecycle events
 * on the menus, and CloseCtx hands the context to its parent CmdrStack to close. TimeStep and
 * UpdatePosition advance animation and movement per call. State and Status together decide alpha,
 * scale, raycast blocking and interactivity, and messages from the parent actor can close the
 * context.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Plan.Cmdr
{
  public class CmdrCtx : DrabeTo.Poolable, ICmdrCtx
  {
    /// <summary>
    /// Index 0 holds the root menu; the last entry is the menu currently shown.
    /// </summary>
    List<CmdrItem> _menuStack = new List<CmdrItem>();

    CmdrScroller _cmdrScroller;
    CmdrStack _parentStack;
    RectTransform _ctxTransform;
    CanvasGroup _ctxGroup, _contentGroup;

    [NonSerialized] public CmdrCtxTab CtxTab;
    public Reticle Reticle;
    bool _dragInProgress;

    public event Action<CmdrCtx> OnCtxStatusChanged;
    CmdrCtxStatus _status;
    ActiveState _state;
    float _animationElapsed;
    float _animationDuration;
    /// <summary>
    /// Holds the flags of the last ReplaceState push until the next UpdatePosition consumes them.
    /// That call snaps to the destination instead of easing there.
    /// </summary>
    CmdrFlags _activateFlags;

    public DrabeTo.SmoothFloat Dimmer;
    [NonSerialized] public Vector3 Velocity;

    Vector2 _prevSize;
    Rect _ctxTabRect;

    void Awake()
    {
      CtxTab = this.GetComponentInChildren<CmdrCtxTab>();
      _cmdrScroller = this.GetComponentInChildren<CmdrScroller>();
      _contentGroup = _cmdrScroller.GetComponent<CanvasGroup>();
      _ctxTransform = this.transform as RectTransform;
      _ctxGroup = this.GetComponent<CanvasGroup>();
    }


    /// <summary>
    /// Switching to Inactive first resets the dimmer and the input flags, then menus are detached
    /// and cells reclaimed.
    /// </summary>
    protected override void OnReclaim()
    {
      State = ActiveState.Inactive;
      detachMenuAndRelaimCells();
      _parentStack = null;
      base.OnReclaim();
    }


    public CmdrStack ParentStack
    {
      get { return _parentStack; } 
      set { _parentStack = value; }
    }


    public RectTransform RectTransform
    {
      get { return _ctxTransform; }
    }

    /// <summary>
    /// Starting a drag calls Wakeup on the parent stack, if there is one; ending a drag does not.
    /// </summary>
    public bool DragInProgress
    {
      get { return _dragInProgress; }
      set
      {
        _dragInProgress = value;
        if ( value )
          _parentStack?.Wakeup();
      }
    }


    public bool IsForeground
    {
      get
      {
        return _status == CmdrCtxStatus.ActiveForeground;
      }
    }

    public bool IsCtxActive
    {
      get { return _state == ActiveState.AnimateIn || _state == ActiveState.Active; }
    }

    public CmdrCtxStatus Status
    {
      get { return _status; }
      set
      {
        // Only a real change refreshes input state and notifies listeners, so setting the same
        // status twice fires nothing.
        if ( _status != value )
        {
          _status = value;
          updateContentState();
          if ( OnCtxStatusChanged != null )
            OnCtxStatusChanged( this );
        }
      }
    }


    void updateContentState()
    {
      var isCtxActive = IsCtxActive;
      _ctxGroup.blocksRaycasts = isCtxActive; 
      _ctxGroup.interactable = isCtxActive;

      // The frame takes input whenever the context is animating in or active, but its menu content
      // only when the context is also in the foreground.
      var interactable = isCtxActive && IsForeground;
      _contentGroup.blocksRaycasts = interactable; 
      _contentGroup.interactable = interactable;
    }

    public ActiveState State
    {
      get { return _state; }
      set
      {
        // Entering any state resets the animation clock. AnimateIn starts invisible with the
        // dimmer at 0.25 heading to 1, and both animated states last 0.35 seconds.
        if ( _state != value )
        {
          _state = value;
          _animationElapsed = 0;
          switch ( _state )
          {
            case ActiveState.Inactive:
            Dimmer.Reset(0);
            break;

            case ActiveState.Active:
            _ctxGroup.alpha = 1;
            _ctxTransform.localScale = Vector3.one;
            _animationDuration = 0;
            break;

            case ActiveState.AnimateIn:
            _ctxGroup.alpha = 0;
            this.Dimmer.Reset(0.25f);
            this.Dimmer.Target = 1;
            this.Velocity = Vector3.zero;
            this.DragInProgress = false;
            _animationDuration = 0.35f;
            break;

            case ActiveState.AnimateOut:
            this.DragInProgress = false;
            _animationDuration = 0.35f;
            break;
          }
          this.Reticle.OnCtxStateChanged( this );

          updateContentState();
        }
      }
    }


    public void OnCtxAttemptClose()
    {
      this.CloseCtx();
    }

    public void BringToFront( bool animate = true )
    {
      _parentStack?.BringToFront( this, animate );
    }

    public bool TimeStep( float deltaTime )
    {
      // Returns true while something is still changing, either the dimmer or an animation in
      // progress.
      bool stillActive = Dimmer.TimeStep( deltaTime );

      float alpha = 1.0f;

      var curState = State;
      if ( curState == ActiveState.AnimateIn || curState == ActiveState.AnimateOut )
      {
        stillActive = true;
        _animationElapsed += deltaTime;
        if ( _animationElapsed >= _animationDuration )
        {
          // Once the duration has elapsed, AnimateIn lands on Active and AnimateOut on Inactive.
          State = curState == ActiveState.AnimateIn ? ActiveState.Active : ActiveState.Inactive;
        }
        else
        {
          // This is the fraction of the animation done. AnimateIn scales from 0.8 up to 1.0.
          // AnimateOut reverses the fraction, so alpha falls from 1 to 0 while scale grows from
          // 1.0 to 1.1; halfway out gives alpha 0.5 and scale 1.05.
          float crossover = _animationElapsed / _animationDuration;
          float scale;
          if ( curState == ActiveState.AnimateOut )
          {
            crossover = 1.0f - crossover;
            alpha = crossover;
            scale = 1.0f * crossover + 1.1f * ( 1-crossover );
          }
          else
            scale = 0.8f * ( 1-crossover) + 1.0f * crossover;

          _ctxTransform.localScale = new Vector3( scale, scale, scale );
        }
      }

      if ( stillActive )
      {                   
        alpha *= Dimmer.Current;
        _ctxGroup.alpha = alpha;
        // Content fades faster than the frame: at a frame alpha of 0.5 the content alpha is about
        // 0.18.
        _contentGroup.alpha = alpha >= 1 ? 1.0f : Mathf.Pow( alpha, 2.5f );
        this.Reticle.Alpha = alpha;
      }

      return stillActive;
    }


    public bool UpdatePosition( Vector3 dstWorldPos, float dt )
    {
      bool wasMoved = false;

      // After a ReplaceState push, the first call jumps straight to the destination. With
      // DontAnimate it also skips the animate-in by going straight to Active.
      if ( _activateFlags != 0 )
      {
        this._ctxTransform.position = dstWorldPos;

        if ( (_activateFlags & CmdrFlags.DontAnimate) != 0 )
          this.State = ActiveState.Active;
        
        _activateFlags = 0;

        wasMoved = true;
      }
      else
      {
        var curWorldPos = _ctxTransform.position;
        // Moves only when farther than about 0.014 units away (a squared distance of 0.0002). It
        // eases toward the target with SmoothDamp over CmdrStack.kAnimationTime, carrying speed in
        // Velocity.
        if ( (dstWorldPos - curWorldPos).sqrMagnitude > 0.0002f )
        {
          wasMoved = true;
          Vector3 nextPos = Vector3.SmoothDamp( curWorldPos, dstWorldPos, ref this.Velocity, CmdrStack.kAnimationTime, Mathf.Infinity, dt );
          this._ctxTransform.position = nextPos;
        }
      }

      return wasMoved;
    }


    /// <summary>
    /// A context with no parent actor yields kCompelYield. When the actor does claim the invoked
    /// actor, stack index 0 adds 500 and any other index n adds 100 − n, for example +97 at index
    /// 3. That branch needs _parentStack to be set.
    /// </summary>
    public void CheckActorAffinity( IActor invokedActor, out float affinity )
    {
      IActor actor = this.ParentActor;

      if ( actor == null ) // no actor? do not evoke an event for this context
      {
        affinity = CmdrDispatch.kCompelYield ;
        return;
      }

      affinity = actor.GetAffinity( invokedActor );
      if ( affinity > CmdrDispatch.kNoAffinity )
      {
        var stackNdx = _parentStack.IndexOfCtx( this);
        // Give a bit of boost to the temporally front most context that has affinity
        affinity += stackNdx == 0 ? 500 : 100 - stackNdx;
      }
    }        

    /// <summary>
    /// Resizes with the current anchors, then shifts anchoredPosition by the change in offsetMin.x
    /// so the left edge stays where it was. The vertical offset is left to the anchors.
    /// </summary>
    public void OnCtxResized( Vector2 ctxSz )
    {
      var rt = this.RectTransform;
      var oldOfs = rt.offsetMin;
      rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, ctxSz.x );
      rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, ctxSz.y );
      var chOfs = oldOfs - rt.offsetMin;
      rt.anchoredPosition += new Vector2( chOfs.x, 0 );

      UpdateReticle();
      this._cmdrScroller.OnResized( false );
    }

    public void DoLayout()
    {
      this.CtxTab.DoLayout();
      _ctxTabRect = this.CtxTab.RectTransform.rect;

      // The scroller gets whatever height the tab leaves, measured down from the top edge.
      var panelHeight = this.RectTransform.rect.height - _ctxTabRect.height;

      _cmdrScroller.RectTransform.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Top, 0, panelHeight );
    }

    public MonoBehaviour HostBehaviour
    {
      get { return this; }
    }


    CmdrRoot _rootMenu;

    public CmdrRoot RootMenu
    {
      get { return _rootMenu; }
    }

    public IActor ParentActor
    {
      get { return _rootMenu?.ParentActor; }
    }


    public void OnParentActorMsg( ActorMsg msg )
    {
      switch( msg.MsgID )
      {

        case ActorMsgID.VisStateChanged:
        _parentStack?.Wakeup();
        this.UpdateReticle();
        break;

        case ActorMsgID.ActorClosingAnimate:
        CloseCtx( true );
        break;

        case ActorMsgID.ActorClosingNoAnimate:
        CloseCtx( false );
        break;


      }
    }

    public void UpdateReticle()
    {
      this.Reticle.QueueUpdate();
    }


    public void CloseCtx( bool animate = true )
    {
      // Fires WillPopMenu from the top menu downward but stops before index 0, so the root never
      // receives it.
      for ( int i = _menuStack.Count-1; i > 0; i-- )
        _menuStack[i].Invoke( CmdrEventID.WillPopMenu );

      _parentStack?.CloseCtx( this, animate );
    }


    public CmdrItem GetMenu( int stackIndex = 0 ) 
    {
      // stackIndex counts down from the top. With three menus, 0 returns the top and 2 the root,
      // while 3 or any negative index returns null.
      int ndx = _menuStack.Count - stackIndex - 1;
      if ( stackIndex < 0 || ndx < 0 )
        return null;

      return _menuStack[ndx];
    }


    /// <summary>
    /// Sends OnCtxClosing only to the current top menu, breaks the root's link to this context and
    /// empties the stack. The scroller's cells are reclaimed even when no root was set.
    /// </summary>
    public void detachMenuAndRelaimCells()
    {
      if ( _rootMenu != null )
      {
        var curMenu = GetMenu();
        if ( curMenu != null )
          curMenu.Invoke( CmdrEventID.OnCtxClosing );
        
        _rootMenu.Ctx = null;
        _rootMenu = null;
        _menuStack.Clear();
      }

      _cmdrScroller.ReclaimAll();
    }


    public void PushMenu( CmdrItem oncomingMenu, CmdrFlags flags = 0 )
    {
      // ReplaceState expects a CmdrRoot, and the old stack is torn down first. Without that flag
      // the stack must already hold a menu, which is told it is being suspended.
      if ( (flags & CmdrFlags.ReplaceState) != 0 )
      {
        // Mode change, so we need to clear out menu stack and make this the new root menu
        detachMenuAndRelaimCells();

        _rootMenu = oncomingMenu as CmdrRoot;
        _rootMenu.Ctx = this;
      }
      else
      {
        var curMenu = GetMenu();
        curMenu.Invoke( CmdrEventID.WillSuspendMenu );
      }

      bool multiUse = false;
      // Menus flagged RegenOnPresent are regenerated as multi-use, the rest with Regen(false). The
      // order is then WillPushMenu, the push onto the stack, and WillResumeMenu, all before the
      // scroller is told.
      if ( oncomingMenu.HasFlags( CmdrItemFlags.RegenOnPresent ) )
      {
        multiUse = true;
      }
      oncomingMenu.Regen( multiUse );

      oncomingMenu.Invoke( CmdrEventID.WillPushMenu );
      _menuStack.Add( oncomingMenu );

      oncomingMenu.Invoke( CmdrEventID.WillResumeMenu );

      bool animate = ( flags & CmdrFlags.DontAnimate ) == 0;
      _cmdrScroller.OnMenuPushed( this, animate );

      // Only a root replacement stores flags for UpdatePosition and starts the animate-in.
      if ( ( flags & CmdrFlags.ReplaceState ) != 0 )
      {
        _activateFlags = flags;
        this.State = ActiveState.AnimateIn;
      }

      this.CtxTab.OnMenuChanged();
      this.DoLayout();
    }


    public void QueueRegen( bool animate = true )
    {
      _cmdrScroller?.RegenCurrent( animate );
    }


    public void PopMenu( bool animate )
    {
      var flags = animate ? (CmdrFlags) 0 : CmdrFlags.DontAnimate;
      this.PopMenu( flags );
    }

    public void PopMenu( CmdrFlags flags = 0 )
    {
      var bindex = _menuStack.Count;
      var animate = (flags & CmdrFlags.DontAnimate) == 0;

      // Popping the last remaining menu closes the whole context instead.
      if ( bindex <= 1 )
      {
        this.CloseCtx();
        return;
      }

      var outgoingMenu = _menuStack[ bindex-1 ];
      var oncomingMenu = _menuStack[ bindex-2 ];

      outgoingMenu.Invoke( CmdrEventID.WillPopMenu ); 

      // RegenOnPresent menus on either side are emptied and marked for regeneration, so the Regen
      // call below rebuilds the oncoming one.
      if ( outgoingMenu.HasFlags( CmdrItemFlags.RegenOnPresent ) )
      {
        outgoingMenu.RemoveAll();
        outgoingMenu.NeedsRegen = true;
      }

      if ( oncomingMenu.HasFlags( CmdrItemFlags.RegenOnPresent ) )
      {
        oncomingMenu.RemoveAll();
        oncomingMenu.NeedsRegen = true;
      }

      oncomingMenu.Invoke( CmdrEventID.WillResumeMenu );
      oncomingMenu.Regen();

      // The outgoing menu is removed only after the oncoming one has resumed and regenerated.
      _menuStack.RemoveAt( bindex-1 );

      _cmdrScroller.OnMenuPopped( this, animate );
      this.CtxTab.OnMenuChanged();
      this.DoLayout();
    }



  }

}
