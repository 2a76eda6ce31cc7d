/*
 * Recycles menu UI objects (menu levels, item cells and the typed sections inside cells) by
 * parking unused instances under hidden holder objects. Parked instances are handed out again
 * before any new prefab is instantiated. Awake builds one holder per prefab beneath an inactive
 * "Pools" child, so parked objects stop rendering without being deactivated one by one.
 * AcquireCell builds a cell from the sections named by its item's CellTypeID bits and links cell
 * and item both ways. The Reclaim overloads put objects back, and Reclaim(CellSection) relies on a
 * section's SectionID matching its prefab's array index.
 */
using System.Collections.Generic;

using Battlehub.UIControls;

using UnityEngine;

namespace Plan.Cmdr
{
  public class CellPool : MonoBehaviour
  {
    [SerializeField] CellSection[] _cellSectionPrefabs;
    /// <summary>
    /// Indexed by section type: slot i holds the holder for _cellSectionPrefabs[i], or null where
    /// that prefab slot is empty, so a bit position in CellTypeID maps straight to an entry.
    /// </summary>
    readonly List<Transform> _cellSectionPools = new List<Transform>( MAX_SECTION_TYPES );
    static readonly int MAX_SECTION_TYPES = 9;

    [SerializeField] ItemCell _itemCellPrefab;
    Transform _itemCellPool;

    [SerializeField] MenuLevel _menuLevelPrefab;
    Transform _menuLevelPool;


    void Awake()
    {
      var mirrorObj = new GameObject("Pools", typeof( RectTransform ) );
      var mirrorTransform = mirrorObj.transform;
      // Deactivating the parent before the holders are attached means everything parked beneath it
      // is hidden in one step.
      mirrorObj.SetActive(false);
      mirrorTransform.SetParent( transform, false );

      for ( int i = 0; i < _cellSectionPrefabs.Length; i++ )
      {
        var section = _cellSectionPrefabs[i];
        if ( section != null )
        {
          var sectionPool = new GameObject( section.gameObject.name, typeof(RectTransform) );
          sectionPool.transform.SetParent( mirrorTransform, false );
          _cellSectionPools.Add(sectionPool.transform);
        }
        else
        {
          // Keeps this list aligned with the prefab array, so later indexing by section type still
          // lands on the right holder.
          _cellSectionPools.Add(null);
        }
      }

      _itemCellPool = new GameObject( _itemCellPrefab.gameObject.name, typeof(RectTransform) ).transform;
      _itemCellPool.SetParent( mirrorTransform, false );

      _menuLevelPool = new GameObject( _menuLevelPrefab.gameObject.name, typeof(RectTransform) ).transform;
      _menuLevelPool.SetParent( mirrorTransform, false );
    }


    public MenuLevel AcquireMenuLevel( Transform placeInto )
    {
      MenuLevel level;

      {
        // Reuses the last parked child when one exists, otherwise instantiates; either way the
        // level ends up parented under placeInto.
        int cachedLevels = _menuLevelPool.childCount;
        if ( cachedLevels > 0 )
        {
          level = _menuLevelPool.GetChild( cachedLevels - 1 ).gameObject.GetComponent< MenuLevel>();
          level.transform.SetParent( placeInto, false );
        }
        else
        {
          level = GameObject.Instantiate<MenuLevel>( _menuLevelPrefab, placeInto, false );
        }
      }
      return level;
    }


    public ItemCell AcquireCell( CmdrItem forItem, Transform placeInto )
    {
      ItemCell newCell;

      {
        int cachedCells = _itemCellPool.childCount;
        if ( cachedCells > 0 )
        {
          newCell = _itemCellPool.GetChild( cachedCells - 1 ).gameObject.GetComponent< ItemCell>();
          newCell.transform.SetParent( placeInto, false );
        }
        else
        {
          newCell = GameObject.Instantiate<ItemCell>( _itemCellPrefab, placeInto, false );
        }
      }

      {
        var cellTypeID = forItem.CellTypeID;

        // Tests each of the first MAX_SECTION_TYPES bits. For example, a CellTypeID of 5 sets bits
        // 0 and 2, so the cell gets sections built from prefabs 0 and 2, added in that order.
        for ( byte ty = 0; ty < MAX_SECTION_TYPES; ty++ )
        {
          var tyMask = (CellTypeID) (1 << ty);
          if ( (tyMask & cellTypeID) != 0 )
          {
            CellSection newSection;

            // Each section comes from its own type's holder or a fresh instance, is stretched to
            // fill the cell's rect and is pointed at the item.
            var secPool = _cellSectionPools[ty];
            int sections = secPool.childCount;
            if ( sections > 0 )
            {
              newSection = secPool.GetChild( sections-1 ).GetComponent<CellSection>();
              newSection.transform.SetParent( newCell.transform, false );
            }
            else
            {
              newSection = GameObject.Instantiate( _cellSectionPrefabs[ty], newCell.transform, false );
            }

            (newSection.transform as RectTransform).Stretch();
            newSection.Item = forItem; 

            newCell.Sections.Add( newSection );
          }
        }

        // A recycled cell is marked NeedsItemReload with height 0, so data and size from its
        // previous item are not carried over.
        newCell.CellTypeID = cellTypeID;
        newCell.CellStatus = CellStatus.NeedsItemReload;
        newCell.CellHeight = 0;
      }

      // The two-way link lets the item find its cell and the cell its item.
      newCell.Item = forItem;
      forItem.Cell = newCell;

      return newCell;
    }


    public void Reclaim( ItemCell cell )
    {
      // The cell is deactivated first, then OnReclaim is called with this pool as its argument,
      // and only then is it reparented into the hidden holder.
      cell.gameObject.SetActive(false);

      cell.OnReclaim( this );

      cell.RectTransform.SetParent( _itemCellPool, false );
    }

    public void Reclaim( MenuLevel level )
    {
      level.OnReclaim();

      var trans = level.transform;
      int iEnd = trans.childCount - 1;
      // Walks the children from last to first, because each Reclaim reparents a child away and
      // would shift the indices of a forward loop. Every child is assumed to carry an ItemCell.
      for ( int i = iEnd; i >= 0; i-- )
      {
        var child = trans.GetChild(i);
        this.Reclaim( child.GetComponent<ItemCell>() );
      }

      trans.SetParent( _menuLevelPool, false );
    }

    public void Reclaim( CellSection section )
    {
      // SectionID is used directly as the pool index, so it must equal the section's position in
      // _cellSectionPrefabs. Clearing Item drops the link to the old item.
      int ty = (int) section.SectionID;
      section.Item = null;
      section.transform.SetParent( _cellSectionPools[ty], false );
    }


  }

}
