using System;
using System.Runtime.CompilerServices;
using DrabeTo;
using DrabeTo.Crates;
using DrabeTo.Gizmo;
using DrabeTo.Repo;
using UnityEngine;

namespace Plan
{
  using Plan.Cmdr;

  /// <summary>
  /// Provides in-place rendering and an interactive command-capable in-place UI element.
  /// </summary>
  public class SpaceNode : Plan.Cmdr.CmdrActor, IGizmoTarget
  {
    /// <summary>
    /// Duplicates node state to provide a current view model that can be directly edited by UI rendering data bindings
    /// </summary>
    [NonSerialized]
    public Node Node;

    /// <summary>
    /// When in edit mode, indicates a that a SpaceNode is volatile/transient and updates are not being persisted in the chRoot.
    /// </summary>
    [NonSerialized]
    public bool IsVolatile;

    /// <summary>
    /// SpaceNode.ParentSpace 
    /// </summary>
    public NodeSpace ParentSpace
    {
      // The search starts at the parent, so a NodeSpace on this object itself is never returned.
      get { return transform.parent?.GetComponentInParent<NodeSpace>(); }
    }

    /// <summary>
    /// Convenience method that returns this SpaceNode's GizmoCtx
    /// </summary>
    public GizmoCtx GizmoCtx
    {
      get { return ParentSpace.CASpace.Container.GetGizmoCtx(); }
    }

    /// <summary>
    /// Returns this node's active TRS Gizmo (or null if not present in GizmoCtx)
    /// </summary>
    public Gizmo TRSGizmo
    {
      get
      {
        if (_trsGizmoID == 0)
        {
          return null;
        }
        return GizmoCtx.GetGizmoByID(_trsGizmoID);
      }
    }
    int _trsGizmoID = 0;

    /// <summary>
    /// Counts number of TRS edits made since the last ApplyNodeTRS() call (which clears it).
    /// </summary>
    int                 _trsEditCount;        

    #region CmdrActor

    protected override void OnAcquire()
    {
      ActorAssetID = "sys/node";
      GetRootMenu  = GetNodeMenu;
      IsVolatile   = false;
      // A pooled actor starts hidden with unit bounds and unit scale until ResetWithNode and its
      // asset load run.
      _visorPt.IsVisible = false;
      _assetBounds       = new Bounds( Vector3.zero, Vector3.one );   // prevents crash in case asset is flubbed or late loaded
      _autoScale         = 1.0f;
      base.OnAcquire();
    }

    protected override void OnReclaim()
    {
      ClearAsset();
      base.OnReclaim();
    }

    #endregion

    #region TRS 

    /// <summary>
    /// The contained asset, if any, may be null
    /// </summary>
    public Transform     Asset { get; private set; }

    /// <summary>
    /// The crate metadata of contained asset, will be null if Asset is null
    /// </summary>
    public CrateAsset CrateAsset { get; private set; }

    public void ClearAsset()
    {
      if (Asset != null)
      {
        GameObject.Destroy( Asset.gameObject );
        Asset = null;
      }
    }

    void _ResetAsset( Transform asset, ref CrateAsset crateAsset )
    {
      // Any earlier asset is destroyed before the new one is adopted, so only one asset child is
      // kept.
      ClearAsset();
      Asset = asset;
      CrateAsset = crateAsset;
      _assetBounds = crateAsset.Bounds;
      // Extents this close to zero would break the normalizer and viewport math, so a
      // unit-half-size box (size 2) is used in their place.
      if (_assetBounds.extents.sqrMagnitude < 1e-8f)
      {
        UnityEngine.Debug.LogWarning("asset " + asset?.name + " has a zero asset extents set");
        _assetBounds.extents = Vector3.one;
      }

      if (AutoScaleMode)
      {
        Vector3 size = _assetBounds.size;
        float maxSize = Mathf.Max(size.x, size.y, size.z);
        size = new Vector3(size.x > 0 ? size.x : maxSize, size.y > 0 ? size.y : maxSize, size.z > 0 ? size.z : maxSize);   // a flat asset's missing side counts as its longest
        // Sqrt of the longest side over the volume. A flat 2x2x0 asset counts as 2x2x2, giving
        // sqrt(2/8) = 0.5. The 1e-5 keeps the divisor above zero.
        _autoScaleNormalizer = Mathf.Sqrt(maxSize / (size.x * size.y * size.z + 1e-5f));
        resetScale();
      }

      // Walkable surfaces change navigation, so the container is told whenever such an asset is
      // bound.
      if (CrateAsset.Flags.HasFlag(AssetFlags.IsSurface))
      {
        ParentSpace.CASpace.Container.OnNavSurfacesChanged();
      }
    }

    /// <summary>
    /// Binds a SpaceNode to a Node and fetches its associated asset.  Also known as SpaceNode setup.
    /// </summary>
    /// <param name="node"></param>
    public void ResetWithNode( NodeSpace parentSpace, Node node )
    {
      // Scaling factors go back to 1 before ApplyNodeTRS, so TRS is applied unnormalized until the
      // asset arrives.
      _autoScale = 1.0f;
      _autoScaleNormalizer = 1.0f;
      Node = node;
      ApplyNodeTRS();

      string assetURI = node.AssetURI;
      // An empty asset URI falls back to the link subtype, if the node has one.
      if (assetURI.Length == 0)
      {
        string linkURI = node.SubTypeOf(Node.kPlanLinkType);
        if (linkURI != null && linkURI.Length > 0)
        {
          assetURI = linkURI;
        }
      }

      if (assetURI.Length > 0)
      {
        // The callback also runs when no prefab is returned. The viewport is still recomputed from
        // the unit bounds set in OnAcquire.
        CrateDepot.Instance.LoadPrefab(assetURI, (Transform onPrefab, AssetReq req) =>
        {
          if (onPrefab != null)
          {
            Transform asset = GameObject.Instantiate(onPrefab, transform, false);
            _ResetAsset(asset, ref req.CrateAsset);
          }

          // Assigns _visorPt.center and .radius to the viewport position of the contained asset (or the contained asset's bounds)
          RecalcViewportScaleAndPosition(parentSpace.CASpace);

          return;
        });
      }
    }

    public bool AutoScaleMode
    {
      get
      {
        return (Node.ScaleMode == NodeScaleMode.AutoScale);
      }
    }

    /// <summary>
    /// Updates configuration according to current state and the parentSpace's Camera configuration.
    /// Should be called whenever the cameraified status is changed (set),
    /// whenever configuration mode (in editor) is entered or exited,
    /// and whenever media is loaded/assigned.
    /// </summary>
    public void RecalcViewportScaleAndPosition(CASpace parentSpace, bool emitChangedMsg = true)
    {
      bool wasVisible = _visorPt.IsVisible;
      _RecalcViewportScaleAndPosition(parentSpace, AutoScaleMode);
      if (emitChangedMsg)
      {
        // A message is sent only if the node was or is now visible, so nodes that stay off screen
        // stay quiet.
        if (wasVisible || _visorPt.IsVisible)
        {
          EmitMsg(ActorMsgID.VisStateChanged);
        }
      }
    }

    void _RecalcViewportScaleAndPosition(CASpace parentSpace, bool autoScaleMode)
    {
      _visorPt.radius = -1;

      Vector3 assetLocation = transform.TransformPoint(_assetBounds.center);

      Camera camera = parentSpace.Container.Camera;
      Vector3 viewportPos = camera.WorldToViewportPoint(assetLocation);
      // Points behind the camera, or more than 5% past any viewport edge, keep radius -1.
      // RaycastScore then scores the node -1e8, and auto scale is not updated for that pass.
      if (viewportPos.z < 0 || viewportPos.x < -0.05f || viewportPos.x > 1.05f || viewportPos.y < -0.05f || viewportPos.y > 1.05f)
      {
        return;
      }

      if (autoScaleMode)
      {
        // Note: the following is the essence of Auto Scaling > simply need to scale w/ distance to achieve a stable SpaceNode size.
        float distFactor = Mathf.Pow(parentSpace.Container.CameraDistFactorAtPosition( assetLocation ), 0.85f);
        // The exponent 0.85 makes growth slightly slower than distance, and the clamp keeps the
        // scale from dropping below the multiple. A factor of 4 gives 4^0.85 ≈ 3.25, times 2.2 ≈
        // 7.15. Any factor of 1 or less gives exactly 2.2.
        _autoScale = distFactor = _autoScaleMultiple * Mathf.Max(distFactor, 1f);   // clients could allow downscaling
        transform.localScale = _nodeScale * distFactor;
        // The bounds center moves with the new scale, so the anchor and its viewport position are
        // taken again.
        assetLocation = transform.TransformPoint(_assetBounds.center);
        viewportPos = camera.WorldToViewportPoint(assetLocation);
      }

      Vector3 extents = _assetBounds.extents;
      Vector3 xe      = transform.TransformVector(extents);

      RectTransform viewportXform = parentSpace.Viewport.RectTransform;
      var viewportRect            = viewportXform.rect;

      // we first find the most oblique angles to the perimeter of the SpaceNode.  
      // This allows us to then encompass the full screen rendering of the SpaceNode
      Vector3 pu = camera.WorldToViewportPoint(assetLocation + new Vector3(xe.x, 0, 0));
      Vector2 px = new Vector2(viewportRect.width * (viewportPos.x - pu.x), viewportRect.height * (viewportPos.y - pu.y));
      float vxLen2 = px.sqrMagnitude;

      Vector3 pv = camera.WorldToViewportPoint(assetLocation + new Vector3(0, xe.y, 0));
      Vector2 py = new Vector2(viewportRect.width * (viewportPos.x - pv.x), viewportRect.height * (viewportPos.y - pv.y));
      float vyLen2 = py.sqrMagnitude;

      Vector3 pw = camera.WorldToViewportPoint(assetLocation + new Vector3(0, 0, xe.z));
      Vector2 pz = new Vector2(viewportRect.width * (viewportPos.x - pw.x), viewportRect.height * (viewportPos.y - pw.y));
      float vzLen2 = pz.sqrMagnitude;

      float pLen2Max = vxLen2;
      if (vyLen2 > pLen2Max)
      { pLen2Max = vyLen2; }
      if (vzLen2 > pLen2Max)
      { pLen2Max = vzLen2; }

      // ... times 2^(1/2) to form a bounding square (if outermost axis is edge on), then x1.05 as hover() "fudge factor"
      float vpPel = 2.1f * Mathf.Sqrt(pLen2Max);
      // Glyphs wider than kGlyphMaxWidth (288) are capped at it. If the projection is at least as
      // wide as the viewport, the width drops to 0, leaving only the 1 pel radius below.
      float visPel = vpPel;
      if (visPel > kGlyphMaxWidth) 
        visPel = (visPel < viewportRect.width) ? kGlyphMaxWidth : 0;

      // Viewport fractions are mapped into the rect and then into world space. The radius gets the
      // same local-to-world scale, so center and radius share units.
      _visorPt.center = viewportXform.TransformPoint(viewportRect.x + viewportPos.x * viewportRect.width, viewportRect.y + viewportPos.y * viewportRect.height, 0);
      _visorPt.radius = 0.5f * visPel + 1f;   // +1 to avoid zero-area click bounds
      _visorPt.radius *= parentSpace.Viewport.LocalToWorldScale;
    }

    /// <summary>
    /// ln 0.6 / ln 0.002, about -0.511 / -6.215, so roughly 0.082.
    /// </summary>
    static readonly float kRebaseExp = Mathf.Log( kFarRebaseScale ) / Mathf.Log( kFarProjScale );

    const float kFarProjScale  = 0.002f;
    const float kFarRebaseScale = 0.6f;    // for objects that use automatic scaling, this is the 

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float RaycastScore( UnityEngine.Vector2 visorUV, float radiusExpansion )
    {
      float visRadius = _visorPt.radius;

      // Need this to be +'ve and peaked at the glyph for deciding which Node to present
      if (visRadius < 0.01f )
        return -1e8f;
      
      visRadius += radiusExpansion;

      float dx = (_visorPt.center.x - visorUV.x);
      float dy = (_visorPt.center.y - visorUV.y);

      float r2 = (dx * dx + dy * dy);
      // A negative result means a miss and grows with distance outside the circle.
      float intersection = visRadius * visRadius - r2;
      if (intersection < 0)
      {
        return intersection;
      }
      
      // Any hit scores near 1000, and smaller circles score higher so they win where circles
      // overlap. Radius 20 gives 980, while radius 50 gives 950.
      return 1000 - visRadius;
    }

    /// <summary>
    /// Resets this SpaceNode to match the node's TRS values.  Also clears asset/node scaling factors.
    /// </summary>
    public void ApplyNodeTRS()
    {
      // Node axis 3 is altitude, shown as "alt" in Details, so it maps to Unity's y. Axis 2 maps
      // to z. Rotation and scale follow the same swap, and commitTRS swaps back.
      transform.localPosition = new Vector3((float)Node.X1, (float)Node.X3, (float)Node.X2);
      Vector3 nodeRot = new Vector3(Node.Rotate1, Node.Rotate3, Node.Rotate2);

      transform.localEulerAngles = nodeRot;
      resetScale();

      // Also make sure editing state is appropriately cleared (as ApplyTRS tends to follow a commit node)
      _trsEditCount = 0;
      TRSGizmo?.OnTargetTransformChanged();
    }

    void resetScale()
    {
      Vector3 nodeScale = new Vector3(Node.Scale1, Node.Scale3, Node.Scale2);

      /// UI shortcut: allow zero scale just along a given axis as equivalent to 1:1
      if (nodeScale.x == 0)
        nodeScale.x = 1;
      if (nodeScale.y == 0)
        nodeScale.y = nodeScale.x;
      if (nodeScale.z == 0)
        nodeScale.z = nodeScale.x;

      resetScale(nodeScale);
    }

    void resetScale(Vector3 nodeScale)
    {
      // this becomes the scale basis of this SpaceNode w/o any autoScaling effects (which does not affect node)
      _nodeScale = nodeScale * _autoScaleNormalizer;
      transform.localScale = _nodeScale * _autoScale;

      if (TRSGizmo != null)
      {
        _trsEditCount += 1;
        TRSGizmo?.OnTargetTransformChanged();
      }
    }

    public void OnGizmoEvent(Gizmo gizmo, GizmoEvent gizmoEvent)
    {
      switch (gizmoEvent)
      {
        case GizmoEvent.GizmoRemoved:
          _trsGizmoID = 0;
          break;

        case GizmoEvent.GizmoAttached:
          _trsGizmoID = gizmo.InstanceID;
          break;

        case GizmoEvent.DragEnd:
          _trsEditCount += 1;

          // When any editing via a gizmo (TRS) is done, we auto-update _nodeScale so subsequent AutoScaleMode is seamless
          _nodeScale = transform.localScale * (1.0f / _autoScale);

          RecalcViewportScaleAndPosition(ParentSpace.CASpace);
          break;
      }
    }

    public Transform GizmoTargetTransform 
    { 
      get { return transform; } 
    }


    /// <summary>
    /// Provides handling tied to this item's blipverse application state.
    /// </summary>
    protected override void onCtxStatusChanged( CmdrCtx ctx )
    {
      bool isFocal = ctx.Status == CmdrCtxStatus.ActiveForeground;

      Gizmo trsGizmo = TRSGizmo;
      if (trsGizmo != null)
      {
        // TRS gizmos respond only while this context is in the active foreground.
        trsGizmo.IsEnabled = isFocal;
      }
    }

    /// <summary>
    /// SpaceNode.HomeDispatch  
    /// Returns the DockPanel containing this node's CASpace, or null if the SpaceNode is not hooked up to a parent space.
    /// </summary>
    public override Cmdr.IActorDispatch HomeDispatch
    {
      get { return ParentSpace?.CASpace?.GetComponentInParent<DockPanel>(); }
    }

    /// <summary>
    /// Returns the scaled screen space position and Euclidean radius within a 1:1 rect aspect.
    /// </summary>
    public override void GetVisorPt( Visor visor, out VisorPt visorPt )
    {
      visorPt = _visorPt;
    }

    #endregion 
    #region CmdrItem handlers


    // Segments parses Node.Text into a short node name and long description according to!
    void GetNameAndDesc( out string name, out string desc )
    {
      string text = Node.Text;
      // The first line is the name and the rest is the description. Text without a newline has an
      // empty description.
      var nl = text.IndexOf('\n');
      if ( nl >= 0 )
      {
        name = text.Substring(0, nl);
        desc = text.Substring(nl + 1);
      } else
      {
        name = text;
        desc = "";
      }
    }



    void selectAsset( Cmdr.CmdrItem selectMenu, bool closeOnSuccess )
    {
      AssetFilter assetFilter = new AssetFilter
      {
        RequireFlags   = AssetFlags.IsPlaceable,
        OnAssetSelected = (AssetNode asset) =>
        {
          CommitRev(( rev ) => 
          {
            rev.AssetURI  = asset.AssetURI;
            bool isAutoScale = asset.Flags.HasFlag( AssetFlags.AutoScale );
            // The chosen asset's AutoScale flag decides the scale mode.
            rev.ScaleMode = isAutoScale ? NodeScaleMode.AutoScale : NodeScaleMode.SelfScale;
            if (closeOnSuccess) 
            {
              selectMenu.Ctx.CloseCtx( true );
            }
          });
        }
      };

      assetFilter.SelectAsset(selectMenu);
    }

    CmdrRoot GetNodeMenu()
    {
      var root = new CmdrRoot();

      string nodeName;
      string nodeDesc;
      GetNameAndDesc(out nodeName, out nodeDesc);
      if ( nodeName.Length > 0 )
      {
        root.Title = nodeName;
      }
      if (nodeDesc.Length > 0)
      {
        var descCell = root.AddItem("", null, CellTypeID.StdCell);
        descCell.Subtitle = nodeDesc;
      }


      // Cancel, delete, or ensure node node is gone to ensure volatile state is not ever stored to blipverse
      root.BindHandler( CmdrEventID.OnCtxClosing, (ref CmdrEvent evt) =>
      {
        if (IsVolatile)
        {
          ParentSpace?.RemoveNode( Node.Keypath );           // should cause this node instance to be reclaimed.
        }
      }, -1 );

      string linkURI = null;
      string subType = Node.SubTypeOf(Node.kPlanLinkType);
      if (subType != null)
      {
        linkURI = Node.Str;
        // Web links open as given, and anything else is turned into an app link. The subtitle
        // shows at most 70 characters plus "...".
        bool isWWW = (subType == "www/url") || linkURI.StartsWith("http");
        if (!isWWW)
        {
          linkURI = App.FormAppLink(linkURI);
        }

        string menuURI = isWWW ? linkURI : null;
        if (menuURI != null && menuURI.Length > 70)
        {
          menuURI = menuURI.Substring(0, 70) + "...";
        }

        var item = root.AddItem(isWWW ? "Open Link" : "Open Channel", subType, CellTypeID.StdCell, menuURI);
        item.BindInvoke((ref CmdrEvent evt) =>
        {
          AppSession.OpenURL(linkURI);
        }, 0 );
      }

      // NEW NODE
      if ( IsVolatile )
      {
        root.AddItem( "Place Node", "node/create", CellTypeID.StdCell ).BindInvoke(( ref CmdrEvent evt ) =>
        {
          CommitRev( (Node rev) =>
          {
            rev.AssetURI = "/plan-systems.org/core.app.ui/atom-electric";
            rev.ScaleMode = NodeScaleMode.AutoScale;
          });

          root.Ctx.CloseCtx( true );
        }, 0 );

        root.AddMenu( "Place Glyph", "sys/glyph", ( ref CmdrEvent selectGlyphRegen ) => 
        {
          selectAsset( selectGlyphRegen.Item, true );
        });

        populateAttachMenus( root, "Place New " );

      } else // EDITABLE NODE
      { 
        if ( IsVolatile == false && this.Node.TypeID == "plan/node/1" )
        {
          populateAttachMenus( root, "Add New " );
        }

        root.AddMenu( "Edit", "sys/edit", CmdrItemFlags.RegenOnPresent, ( ref CmdrEvent evt ) =>
        {
          var editMenu = evt.Item;

          GetNameAndDesc(out nodeName, out nodeDesc);
          var tmpStore = new StrStore();

          tmpStore.PutStr( "node-name", nodeName );
          var nameAction = CmdrTextEdit.AddToMenu( editMenu, "Name", "node-name", tmpStore );
          nameAction.IconID = "sys/title";
          nameAction.OnSubmitContent = ( content ) =>
          {
            string curDesc;
            // The other half is read again at submit time, so a separate edit of it is kept.
            GetNameAndDesc(out _, out curDesc);
            nodeName = content.str;
            CommitRev(( rev ) => 
            {
              rev.Text = nodeName + "\n" + curDesc;
            });
            root.Title = nodeName;
            editMenu.NeedsRegen = true;
          };

          tmpStore.PutStr( "node-desc", nodeDesc );
          var descAction = CmdrTextEdit.AddToMenu( editMenu, "Description", "node-desc", tmpStore );
          descAction.IconID = "sys/title";
          descAction.OnSubmitContent = ( content ) =>
          {
            string curName;
            GetNameAndDesc(out curName, out _);
            nodeDesc = content.str;
            CommitRev(( rev ) => 
            {
              rev.Text = curName + "\n" + nodeDesc;
            });
            editMenu.NeedsRegen = true;
          };


          editMenu.AddMenu( "Change Glyph", "sys/glyph", ( ref CmdrEvent selectGlyphRegen ) => 
          {
            selectAsset( selectGlyphRegen.Item, false );
          })
          .Subtitle = DrabeTo.Paths.GetLeafName(Node.AssetURI);

          editMenu.AddMenu( "Reposition", "node/reposition", ( ref CmdrEvent setupGizmoEvt ) => 
          {
            var repoMenu = setupGizmoEvt.Item;
            // Reposition enables the gizmo on entry. Leaving it removes the gizmo, and unsaved
            // edits then revert through enableTRSGizmo.
            repoMenu.BindHandler( CmdrEventID.WillResumeMenu, ( ref CmdrEvent enterEvt ) =>
            {
              enableTRSGizmo(GizmoFlags.Default);
            }, 0 );
            repoMenu.BindHandler( CmdrEventID.WillPopMenu, ( ref CmdrEvent enterEvt ) =>
            {
              enableTRSGizmo(GizmoFlags.None, true);
            }, 0 );

            repoMenu.AddItem("Move, Rotate, Scale", "node/reposition", CellTypeID.StdCell)
              .BindInvoke(( ref CmdrEvent itemEvt ) =>
            {
              enableTRSGizmo(GizmoFlags.Default);
            }, 0 );
            repoMenu.AddItem("Rotate", "node/rotate", CellTypeID.StdCell)
              .BindInvoke( (ref CmdrEvent itemEvt ) =>
              {
                enableTRSGizmo(GizmoFlags.CanRotate);
              }, 0 );
            repoMenu.AddItem("Stretch", "node/resize", CellTypeID.StdCell)
              .BindInvoke( (ref CmdrEvent itemEvt ) =>
              {
                enableTRSGizmo(GizmoFlags.CanScale | GizmoFlags.CanDistort);
              }, 0 );
            repoMenu.AddItem( "Reset Scale", "node/resize", CellTypeID.StdCell).BindInvoke((ref CmdrEvent itemEvt) =>
            {
              resetScale(Vector3.one);
              RecalcViewportScaleAndPosition(ParentSpace.CASpace);
            }, 0 );
            repoMenu.AddItem( "Revert", "button/cancel", CellTypeID.ButtonCell).BindInvoke((ref CmdrEvent itemEvt) =>
            {
              ApplyNodeTRS();
              RecalcViewportScaleAndPosition(ParentSpace.CASpace);
            }, 0 );
            repoMenu.AddItem( "Save", "button/enter", CellTypeID.ButtonCell).BindInvoke((ref CmdrEvent itemEvt) =>
            {
              // commitTRS zeroes the edit count, so the pop that follows does not revert the saved
              // placement.
              commitTRS();
              itemEvt.Ctx.PopMenu();
            }, 0 );
          });


          tmpStore.PutStr( "auto-scale", AutoScaleMode ? "True" : "False" );
          var autoScaleAction = CmdrToggle.AddToMenu( editMenu, "Auto Scale Glyph", "auto-scale", tmpStore );
          autoScaleAction.IconID = "sys/setting";
          autoScaleAction.OnToggled = (bool autoScale ) =>
          {
            CommitRev(( rev ) =>
            {
              rev.ScaleMode = autoScale ? NodeScaleMode.AutoScale : NodeScaleMode.SelfScale;
            });
          };


          editMenu.AddMenu( "Details", "node/details", CmdrItemFlags.RegenOnPresent, (ref CmdrEvent detailsEvt) =>
          {
            var detailsMenu = detailsEvt.Item;
            detailsMenu.AddItem( String.Format( "x: {0:0.0000}\ny: {1:0.0000}", Node.X1, Node.X2 ), "sys/location", CellTypeID.StdCell );
            detailsMenu.AddItem( String.Format( "alt: {0:0.###}m", Node.X3 ), "sys/height", CellTypeID.StdCell );

            tmpStore.PutStr("node-str", Node.Str);
            var strAction = CmdrTextEdit.AddToMenu(detailsMenu, "Data", "node-str", tmpStore);
            strAction.IconID = "sys/internals";
            strAction.OnSubmitContent = (content) =>
            {
              CommitRev((rev) =>
              {
                rev.Str = content.str;
              });
            };

            tmpStore.PutStr("node-typeID", Node.TypeID);
            var typeAction = CmdrTextEdit.AddToMenu(detailsMenu, "TypeID", "node-typeID", tmpStore);
            typeAction.IconID = "sys/internals";
            typeAction.OnSubmitContent = (content) =>
            {
              CommitRev((rev) =>
              {
                rev.TypeID = content.str;
              });
            };

            detailsMenu.AddItem( "Keypath", "sys/internals", CellTypeID.StdCell, Node.Keypath );
          });



          editMenu.AddMenu( "Confirm Delete", "sys/delete", ( ref CmdrEvent deleteEvt ) =>
          {
            var deleteMenu = deleteEvt.Item;
            var label = deleteMenu.AddItem("", null, CellTypeID.StdCell);

            string delName;
            string delDesc;
            GetNameAndDesc(out delName, out delDesc);
            label.Subtitle = String.IsNullOrEmpty(delName) ? "Permanently delete this node?" : "Permanently delete '" + delName + "'?";
            deleteMenu.AddItem( "Delete", "button/proceed", CellTypeID.ButtonCell ).BindInvoke( (ref CmdrEvent confirmEvt) =>
            {
              var nodeRemoval = Node.RemoveNodeRev(Node, true);
              ParentSpace?.CommitNode( nodeRemoval );
            }, 0 );
          }).Title = "Delete";

        });
      }
      return root;
    }


    void populateAttachMenus( CmdrRoot root, string prefixVerb = "" )
    {
      root.AddMenu( prefixVerb + "Channel", "sys/channel", ( ref CmdrEvent evtNew ) =>
      {
        foreach ( var chAdapter in AppSession.CARegistry.AdaptersByName)
        {
          var item     = evtNew.Item.AddItem(chAdapter.Name, chAdapter.ChType.TypeID, CellTypeID.StdCell, chAdapter.ChType.ShortDesc);
          item.PushesSubMenu = true;
        }
        evtNew.Item.BindInvoke( ( ref CmdrEvent evtCh ) =>
        {
          // The channel type ID travels in the chosen item's IconID, set when the adapter items
          // were added.
          string chTypeID = evtCh.Item.IconID;

          var selfSubMenu = new CmdrItem
          {
            ParentItem = evtCh.Item,
            IconID = "node/create",
            Title = "Create New",
            IsMenu = true
          };

          selfSubMenu.AddItem( "Create Channel", "button/create-new", CellTypeID.ButtonCell ).BindInvoke( (ref CmdrEvent evt) =>
            {
              var ctx     = evt.Ctx;
              var parentRoot = ParentSpace.CASpace.ChRoot;
              var createReq = ChRoot.CreateChannelGenesisReq(new ChInfo
              {
                Domain = parentRoot.NodeURI.DomainName,
                ChTypeID = chTypeID,
              });

              parentRoot.RepoSess.IssueReq(createReq, (genesisResp) =>
              {
                // On completion, an error is only logged, while success links this node to
                // domain/chID. The context closes either way.
                if (genesisResp.IsComplete(out ReqErr err))
                {
                  if (err != null)
                  {
                    UnityEngine.Debug.Log(String.Format("OpenLocalChannel() failed: {0}", err));
                  }
                  else
                  {
                    string             chID = genesisResp.Str;

                    CommitRev(( rev ) => 
                    {
                      rev.TypeID = Node.FormLinkTypeID(chTypeID);
                      rev.Str = parentRoot.NodeURI.DomainName + "/" + chID;
                    });
                  }

                  ctx.CloseCtx( true );
                }
              });
            }, 0 );
            evtCh.Ctx.PushMenu( selfSubMenu );
        }, 1 );
      });


      Cmdr.CmdrTextEdit linkAction = Cmdr.CmdrTextEdit.AddToMenu( root, prefixVerb + "Link", null, null );
      linkAction.IconID = "url";

      linkAction.OnSubmitContent = (content) =>
      {
        string url = content.str;
        if (!content.str.Contains("://"))
        {
          url = "https://" + url;
        }

        CommitRev(( rev ) => 
        {
          rev.TypeID = Node.FormLinkTypeID("url");
          rev.Str = url;
        });

        root.Ctx.CloseCtx( true );
      };
    }

    void CommitRev( Action<Node> nodeHandler )
    {
      var rev = Node.NewRev(Node);
      if ( IsVolatile )
      {
        rev.Text = "";
        rev.AssetURI = "";
        IsVolatile = false;
      }

      nodeHandler(rev);

      ParentSpace.CommitNode(rev);
    }

    void enableTRSGizmo( GizmoFlags gizmoFlags, bool autoRemove = false )
    {
      bool enableGizmo = (gizmoFlags != GizmoFlags.None);

      // Disabling with no gizmo attached is a no-op.
      if ( _trsGizmoID == 0 && enableGizmo == false )
      {
        return;
      }

      bool commitChange = false;
      var gizmoCtx = GizmoCtx;
      if ( enableGizmo && _trsGizmoID == 0 )
      {
        _trsGizmoID = gizmoCtx.CreateTRSGizmo( this ).InstanceID;
        _trsEditCount = 0;
        commitChange = true;
      }

      Gizmo gizmo = gizmoCtx.GetGizmoByID(_trsGizmoID);
      if ( gizmo != null)
      {
        gizmo.IsEnabled = enableGizmo;

        if ( !enableGizmo && autoRemove )
        {
          gizmoCtx.RemoveGizmo( gizmo );
          _trsGizmoID = 0;
          // Removing after unsaved edits restores the stored node TRS, and commitChange triggers a
          // recompute.
          if ( _trsEditCount > 0 )
          {
            commitChange = true;
            ApplyNodeTRS();
          }
        }
        else
        {
          // The wire box follows the current asset bounds each time flags change.
          gizmo.Flags = gizmoFlags;
          (gizmo as TRSGizmo).SetWireBox( _assetBounds );
        }
      }

      if ( commitChange )
      {
        RecalcViewportScaleAndPosition( ParentSpace.CASpace );
      }
    }

    void commitTRS()
    {
      var xform = transform;
      var pos = xform.localPosition;

      Node node = new Node();
      node.X1 = pos.x;
      node.X2 = pos.z;
      node.X3 = pos.y;

      // Dividing out auto scale and normalizer recovers the node scale as used in resetScale.
      Vector3 scl = xform.localScale * (1.0f/(_autoScale * _autoScaleNormalizer));
      // Values within 1e-7 of 1 (scale) or 0 (rotation) are stored as exactly 1 or 0.
      node.Scale1 = (Mathf.Abs(scl.x - 1) > 1e-7f) ? scl.x : 1;
      node.Scale2 = (Mathf.Abs(scl.z - 1) > 1e-7f) ? scl.z : 1;
      node.Scale3 = (Mathf.Abs(scl.y - 1) > 1e-7f) ? scl.y : 1;

      _nodeScale = scl * _autoScaleNormalizer;

      var rot = xform.localEulerAngles;
      node.Rotate1 = (Mathf.Abs(rot.x) > 1e-7f) ? rot.x : 0;
      node.Rotate2 = (Mathf.Abs(rot.z) > 1e-7f) ? rot.z : 0;
      node.Rotate3 = (Mathf.Abs(rot.y) > 1e-7f) ? rot.y : 0;

      _trsEditCount = 0;

      CommitRev( (rev) =>
      {
        rev.CopyPlacement( node );
      });
    }

    #endregion

    #region SpaceNode State

    float                _autoScale;           // when in uiScaleMode, this is the applied scalar value. 

    float _autoScaleMultiple = 2.2f;
    Vector3              _nodeScale;           // SpaceNode.nodeScale - when editing SpaceNode in-place, 
    float                _autoScaleNormalizer;   // the SpaceNode's Transform.localScale isn't used as other features need a normalizing value for displaying scale or otherwise managing modes/states
      
    Bounds               _assetBounds;               // Mesh.GetBounds() bounds aligned to -node.Flags.RotX
    VisorPt              _visorPt;               // current viewable meshbounds in parentSpace.Viewport space (and zdist when viewable)
    const float          kGlyphWidthBasis   = 48;      // glyph is 96 wide, .5 proj scale
    const float          kGlyphMaxWidth     = 64 * 4.5f;


    #endregion
  }

} // Plan
