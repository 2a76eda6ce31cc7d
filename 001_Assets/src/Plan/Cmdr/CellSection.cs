using System;
using UnityEngine;

namespace Plan.Cmdr
{
    /// <summary>
    /// One vertical slice of an ItemCell. Sections stack top to bottom, and each adds its own
    /// height to the running cell height in DoLayout.
    /// </summary>
    public abstract class CellSection : MonoBehaviour
    {
        public abstract CellSectionID SectionID { get; }

        /// <summary>
        /// Amount of width padding to use on the left and right may override
        /// this to adjust padding between any given section e.g. if it is an
        /// image this may need more padding.
        /// </summary>
        public float SpacerScale = 1;

        /// <summary>
        /// Starting at -1 makes the first ReloadItem call ApplyTheme unless IN.ThemeRev is also -1.
        /// </summary>
        [NonSerialized]
        public int ThemeRev = -1;

        [NonSerialized]
        public CmdrItem Item;

        public abstract void ApplyTheme(LayoutInfoIN IN);
        public abstract void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN);
        /// <summary>
        /// This is given the y at which the section starts and must leave ioCellHeight just below
        /// the section's bottom edge.
        /// </summary>
        public abstract void DoLayout(LayoutInfoIN IN, ref float ioCellHeight);

        /// <summary>
        /// Express as user-useful content
        /// </summary>
        public virtual void ExportContent(CellContent content)
        { }

        /// <summary>
        /// Free resources, return poolables to the pool, etc.
        /// </summary>
        public virtual void Reclaim(CellPool pool)
        { }
    }
}
