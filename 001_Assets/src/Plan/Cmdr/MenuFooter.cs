/*
 * Empty cell section for a menu's footer: it applies no theme, binds nothing from the item and
 * adds no height during layout.
 */
using UnityEngine;

namespace Plan.Cmdr
{
    public class MenuFooter : CellSection
    {
        public override CellSectionID SectionID => CellSectionID.MenuFooter;

        public override void ApplyTheme(LayoutInfoIN IN)
        {
        }

        public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
        {
        }

        public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
        {
        }
    }
}
