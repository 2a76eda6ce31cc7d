/*
 * Keeps theme assets applied to components while the object is enabled. Each AssetUse names an
 * asset type, an ID and a target component. On enable the proxy registers with UITheme.Instance
 * and applies all its assignments. On each OnAssetsChanged it re-applies only those whose recorded
 * ThemeRev differs from the theme's current Rev. Disabling the object unregisters it, and
 * ResetAssignment adds, replaces or clears an assignment through an index the caller keeps.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;


namespace Plan.Common
{

  [Serializable]
  public struct AssetUse
  {
    public AssetType AssetType;
    public string AssetID;

    /// <summary>
    /// The theme revision last applied to this use; comparing it with UITheme.Rev avoids reapplying
    /// assets that have not changed.
    /// </summary>
    [NonSerialized] 
    public int ThemeRev;  // 0 means unassigned

    public void Clear()
    {
      AssetType = AssetType.Null;
      this.AssetID = null;
      this.Target = null;
      this.ThemeRev = 0;
    }

    /// <summary>
    /// A use counts as assigned only with a non-null type and a non-empty ID; unassigned slots are
    /// reused by ResetAssignment.
    /// </summary>
    public bool IsAssigned
    {
      get { return AssetType != AssetType.Null && AssetID != null && AssetID.Length > 0; }
    }

    public Component Target;
  }


  public class UIThemeProxy : MonoBehaviour, IAssetAgent
  {
    [SerializeField]
    AssetUse[]  _assignments;

    bool    _isRegistered;

    void OnEnable()
    {
      register( true );
    }

    void OnDisable()
    {
      unregister();
    }

    void register( bool pushChanges )
    {
      var theme = UITheme.Instance;

      // The guard makes repeated calls register only once, while each call can still push changes.
      if ( !_isRegistered )
      {
        theme.RegisterAgent( this );
        _isRegistered = true;
      }

      if ( pushChanges )
        OnAssetsChanged( theme );
    }

    bool unregister()
    {
      bool wasRegistered = _isRegistered;

      if ( _isRegistered )
      {
        UITheme.Instance.UnregisterAgent( this );
        _isRegistered = false;
      }

      return wasRegistered;
    } 


    // if creating a new assetUse (i.e. idx < 0), array len is expanded by 2
    public void ResetAssignment( ref int idx, AssetType assetType, string assetID, Component target )
    {
      AssetUse newUse = new AssetUse()
      {
        AssetID = assetID,
        AssetType = assetType,
        Target = target,
      };

      // A null type or an empty ID clears the slot the caller held and resets idx to -1.
      if ( !newUse.IsAssigned )
      {
        if ( idx >= 0 )
        {
          _assignments[idx].Clear();
          idx = -1;
        }

        return;
      }

      int curUseIdx = idx;

      // A negative idx means the caller has no slot yet. The first unassigned entry is reused,
      // otherwise the array grows by two, and the chosen index is written back to idx.
      if ( curUseIdx < 0 )
      {
        int curUseCount = _assignments == null ? 0 : _assignments.Length;

        // look for an existing use slot to stick this new assignment in
        if ( curUseCount > 0 )
        {
          for ( int i = 0; i < _assignments.Length; i++ )
          {
            if ( !_assignments[i].IsAssigned )
            {
              curUseIdx = i;
              break;
            }
          }
        }

        // if no already existing Use slot found, we need to enlarge our array to store it
        if ( curUseIdx < 0 )
        {
          var oldUses = _assignments;
          _assignments = new AssetUse[ curUseCount + 2 ];
          for ( int i = 0; i < curUseCount; i++ )
            _assignments[i] = oldUses[i];

          curUseIdx = curUseCount + 1;
        }

        idx = curUseIdx; // out to caller
      }

      _assignments[ curUseIdx ] = newUse;
      // A new assignment is applied at once rather than waiting for the next theme change.
      applyToTarget( UITheme.Instance, ref _assignments[ curUseIdx ] );
    }


    public void OnAssetsChanged( UITheme theme )
    {
      int useCount = _assignments.Length;

      for ( int i = 0; i < useCount; i++ )
      {
        ref var use = ref _assignments[i];
        if ( use.IsAssigned && use.ThemeRev != theme.Rev )
        {
          applyToTarget( theme, ref use );
        }
      }
    }

    void applyToTarget( UITheme theme, ref AssetUse use )
    {
      var dstComponent = use.Target;
      // A use with no target acts on components of the proxy's own object.
      if ( dstComponent == null )
        dstComponent = this;

      switch( use.AssetType )
      {
        case AssetType.Image:
        // The image keeps its natural size and is never activated or hidden from here.
        theme.ApplySprite( use.AssetID, dstComponent.GetComponent<Image>(), 0, false );
        break;

        case AssetType.TextLabelStyle:
        theme.ApplyFont( UIPropID.CellTitleStyle,  dstComponent.GetComponent<TextMeshProUGUI>() );
        break;

        case AssetType.TextInputStyle:
        // A text input gets the item-title style on its placeholder and text component only.
        theme.ApplyFont( UIPropID.CellTitleStyle, null, dstComponent.GetComponent<TMP_InputField>() );
        break;
      }

      use.ThemeRev = theme.Rev;
 
    }

  }


}
