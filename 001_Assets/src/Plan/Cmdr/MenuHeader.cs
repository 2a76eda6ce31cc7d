/*
 * Shows a navigation title at the top of a menu, indented by the theme's left inset on both sides.
 * Only items with a parent get a title. Without one, the label is hidden and the section adds a
 * single spacer of height.
 */
using UnityEngine;
using TMPro;
using Plan.Common;

namespace Plan.Cmdr
{
    public class MenuHeader : CellSection
    {
        [SerializeField] TextMeshProUGUI _title;

        private bool _hasTitle;
        private float _titleInset;

        public override CellSectionID SectionID => CellSectionID.MenuHeader;

        public override void ApplyTheme(LayoutInfoIN IN)
        {
            IN.Theme.ApplyFont(UIPropID.NavTitleStyle, _title);
            _titleInset = IN.Inset.L;
        }

        public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
        {
            string str = (item.ParentItem != null) ? item.Title : null; // title: "Next Header" -> title for the header on the next ctx
            _hasTitle = (str != null && str.Length > 0);
            _title.gameObject.SetActive(_hasTitle);
            if (_hasTitle)
            {
                _title.text = str;
            }
        }

        public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
        {
            // The width is the cell width minus the left inset taken on each side.
            _title.rectTransform.SetInsetAndSizeFromParentEdge(
                   RectTransform.Edge.Left, _titleInset, IN.CellWidth - 2 * _titleInset);

            // For example, with spacer 6 and a 24-high title the section adds 36; with no title it
            // adds 6.
            float y = ioCellHeight + IN.Spacer;

            if (_hasTitle)
            {
                // Uses the preferred height of the text set in ApplyItemToCell.
                float hgt = _title.preferredHeight;
                _title.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, y, hgt);

                y += hgt + IN.Spacer;
            }

            ioCellHeight = y;
        }
    }
}
