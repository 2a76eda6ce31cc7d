/*
 * Lays out one centered button in a cell: a title label over a background image, both in a single
 * band whose height follows the themed title font size. ApplyTheme must run before DoLayout,
 * because DoLayout uses the band height that ApplyTheme sets. ApplyItemToCell fills in the text
 * and icon. A press of the enter button is passed to the item as an invoke event tagged with the
 * enter-button property.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Plan.Common;

namespace Plan.Cmdr
{
    public class ButtonSection : CellSection
    {
        [SerializeField] TextMeshProUGUI _title;
        [SerializeField] Image _buttonImg;

        private float _buttonHeight;

        public override CellSectionID SectionID => CellSectionID.Button;

        public void OnEnterButton()
        {
            Item.Invoke(CmdrEventID.ItemInvoked, null, UIPropID.EnterButton);
        }

        public override void ApplyTheme(LayoutInfoIN IN)
        {
            IN.Theme.ApplyFont(UIPropID.CellTitleStyle, _title);
            float titleSz = _title.fontSize;
            // The band is 1.9 times the font size, so a 20-point title gives a band 38 units tall.
            _buttonHeight = 1.9f * titleSz;
        }


        public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
        {
            _title.text = item.Title;
            _buttonImg.sprite = IN.Theme.FetchSprite(item.IconID);
        }

        public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
        {
            float y = ioCellHeight;

            _title.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Top, y, _buttonHeight);

            _buttonImg.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Top, y, _buttonHeight);
            y += _buttonHeight;
            ioCellHeight = y;

            // Width 0 measures the title without wrapping, and the title is centered by its own
            // width. The image is then widened by eight spacers. For example, with cell width 300,
            // title width 100 and spacer 4, the title sits at x 100 and the image is 132 wide at x
            // 84.
            Vector2 size = _title.GetPreferredValues(0, _buttonHeight);
            _title.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Left, 0.5f * (IN.CellWidth - size.x), size.x);

            size.x += 8 * IN.Spacer;
            _buttonImg.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Left, 0.5f * (IN.CellWidth - size.x), size.x);
        }
    }
}
