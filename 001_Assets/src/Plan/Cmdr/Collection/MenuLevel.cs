using System;
using UnityEngine;

using Plan.Common;

namespace Plan.Cmdr
{
/// <summary>
/// Layout a <see cref="CmdrItem"/> tree into a <see cref="RectTransform"/>.
/// </summary>
public class MenuLevel : MonoBehaviour
{	float						_updateStepPeriod = 1.155f;		// sec period between cell generations when animating
	
	[NonSerialized] public Vector2				ViewPos;		// current pos if animating; final pos if not animating
	[NonSerialized] public Vector2				ViewSz;			// width (x) and height (y) of option holder
	
	MenuItemEnumerator			_layoutQueue = new MenuItemEnumerator();
	/// <summary>
	/// Null while off service. This is what IsOnService checks.
	/// </summary>
	[NonSerialized] LayoutInfoIN 			_LI;
	float						_updateStepCountdown;
	bool						ResizeRemainingCells;
	bool						RepositionRemainingCells;
	bool						Animate;
		
	RectTransform				_menuView;
	CanvasGroup			 		_group;

	public RectTransform RectTransform								=> _menuView;

	/// <summary>
	/// <c>true</c> when regen is in progress.
	/// </summary>
	public bool	IsOnService											=> _LI != null;

	
	// callbacks
	//
	void Awake()
	 { _menuView = GetComponent<RectTransform>();
	   _group = GetComponent<CanvasGroup>();
	 }
			
	public void OnReclaim()											// CmdrCtx calls when done with this MenuLevel
	 { TakeOffService();
	   // A width of 0 will mismatch the next cell width, so the first regen resizes every cell.
	   ViewSz.x = 0;
	 }


	/// <summary>
	/// The menu that this MenuLevel is to display
	/// </summary>
	public CmdrItem Menu
	 {	set { _layoutQueue.Menu = value;	_LI = null; }
		get => _layoutQueue.Menu;
	 }

	/// <summary>
	/// The transparency ramp value this MenuLevel should write to its CanvasGroup.
	/// </summary>
	public float Alpha
	 { set => _group.alpha = value;
	 }

	/// <summary>
	/// When <c>_updateStepCountdown</c> > 0, run UpdateStep() until menu is generated.
	/// </summary>
	void Update()
	 { if(_updateStepCountdown > 0)
	    { _updateStepCountdown -= Time.deltaTime;
		  // UpdateStep runs on every frame while the countdown is positive. When animating, each
		  // step resets the countdown, so one cell is laid out per frame until the queue ends.
		  UpdateStep();
	    }
	 }
		
	/// <summary>
	/// <para>CmdrCtx calls this when: CmdrMenuItem INeedsRegen = true, user navigates to a differnet
	/// part of the CmdrMenu, the menu layout direction changes, or when the menu size changes significantly.</para>
	/// 
	/// <para>The animate flag is false when the menu size changes significantly, to make for a less
	/// drastic transition.</para>
	/// </summary>
	public void RegenAsNeeded(bool animate)
	{ if(IsOnService)
	   { if(MetricCompare(ViewSz.x, _LI.CellWidth) != 0)	// if we're changing cell width, reposition/resize remaining cells
		  { ViewSz.x = _LI.CellWidth;
		    // A width change forces a width reset on every cell in this pass, not only the cells
		    // flagged for it.
		    ResizeRemainingCells = true;
		  }
			
		 Animate = animate;
		 _layoutQueue.Reset();
		 // Height is rebuilt from zero as the cells are laid out again.
		 ViewSz.y = 0;
		 // A small positive value so the next Update runs the pass. A non-animated pass finishes
		 // within that single call.
		 _updateStepCountdown = 0.001f;				// stay on this MenuLevel until all cells are generated
	   }
	}

	/// <summary>
	/// <para>Call to mark a particular cell to be reloaded and regenerated. Use this when data changes
	/// so the visual components on the cell will be updated to display the changes.</para>
	///
	/// <para>The menu is then regenerated without animation.</para>
	/// </summary>
	public void UpdateCell(ItemCell cell, CellStatus updatedStatus = CellStatus.NeedsItemReload)
	{	cell.CellStatus = updatedStatus;
		RegenAsNeeded(animate:false);
	}

	/// <summary>
	/// Called when this MenuLevel object is brought into service to display a menu. <see cref="LayoutInfoIN"/> contains layout constraints.
	/// </summary>
	public void PlaceOnService(LayoutInfoIN LI)
	{	_LI = LI;
		// The level starts transparent and its owner raises Alpha.
		Alpha = 0;
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Layout the next visible CmdrItem in the CmdrMenu and recycle/allocate required cells from <see cref="CellPool"/>.
	/// When animating, control is relinquished after each cell so the computing load of creating a large collection of cells is
	/// distributed among several frames.
	/// </summary>
	public void UpdateStep()
	{	CmdrItem item = _layoutQueue.Current;
		if(item == null)
			return;

		while(item != null)
		{ bool addedCell = false;											// <true> if we added a new cell this time through (so height provided by item is inital, not delta)
		  ItemCell cell = item.Cell;
		  CellStatus status = CellStatus.NeedsItemReload;

			// make sure we have a cell object corresponding to this item section
				//
		  if(cell != null)
			status = cell.CellStatus;
			
		  if(status == CellStatus.NeedsItemReload)
		   { int replacedSibIdx = -1;

			 if(cell != null)
			  { if(cell.CellTypeID != item.CellTypeID)							// if cell doesn't work correctly with this item, replace with a new one while preserving sib index
				 { replacedSibIdx = cell.transform.GetSiblingIndex();
				   _LI.CellPool.Reclaim(cell);
				   cell = null;
				 }
			  }

			 if(cell == null)
			  { cell = _LI.CellPool.AcquireCell(item, _menuView);
				addedCell = true;
			  }

			 if(replacedSibIdx >= 0)
				cell.transform.SetSiblingIndex(replacedSibIdx);
			
		   	 cell.ReloadItem(_LI);											// ... gives cell chance to read data from CmdrItem
			 status = CellStatus.NeedsWidthReset;
		   }
			
		 if(status == CellStatus.NeedsWidthReset || ResizeRemainingCells)
		  { cell.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, _LI.CellWidth);	// set cell width to match CellPool options for this page
			status = CellStatus.NeedsLayout;
		  }

		 float cellHeight = cell.CellHeight;
		 if(status == CellStatus.NeedsLayout)
		  { cell.DoLayout(_LI, out cellHeight);
			
			if(MetricCompare(cellHeight, cell.CellHeight) != 0)							// if cell height changed since last time, will need to reposition remaining cells
			 { cell.CellHeight = cellHeight;
			   // Once any height changes, every following cell in this pass is repositioned as
			   // well.
			   RepositionRemainingCells = true;
			 }
			cell.CellStatus = CellStatus.LayoutComplete;
		  }

		 if(RepositionRemainingCells)
		  { cell.CellYPos = ViewSz.y;
		    cell.RectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, cell.CellYPos, cellHeight);
		    cell.transform.SetAsLastSibling();										// cells stand in their items' order (a new cell was added last)
		  }
		
		// A new cell stays hidden until it has been sized and positioned.
		if(addedCell)		// show this cell, now that it's in order
		   cell.gameObject.SetActive(true);

		ViewSz.y += cellHeight;
		
		_layoutQueue.MoveNext();
		
		if(Animate)										// when animating, generate one cell per step
 		 { _updateStepCountdown = _updateStepPeriod;	//  (secs) amount of time between cell generations; smooths uneven rendering of several cells
		   return;
		 }

		item = _layoutQueue.Current;
	  }

	// reload has finished
	//
		if(item == null)
		 { RepositionRemainingCells = false;
		   ResizeRemainingCells = false;
		 }
	}

	/// <summary>
	/// Take this MenuLevel out of service and hide it.
	///
	/// This function is called when we have transitioned to another page in a CmdrMenu and don't need this
	/// MenuLevel object any more.
	/// </summary>
	public void TakeOffService()										// no longer need to display cells
	{	_LI = null;
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Compare floating point metrics m1 and m2 with an epsilon so compares tolerant of small
	/// numerical inaccuracies.
	/// </summary>
	public static int MetricCompare(float m1, float m2)
	{ float d = m1 - m2;
	  // Example: 10.03 against 10 compares equal, while 10.1 against 10 gives 1.
	  const float kEps = 0.05f;

	  if(d > kEps)
	   return 1;

	  if(d < -kEps)
	   return -1;
	
	  return 0;
	}
	
}




}  // ns Plan.Cmdr
