/*
 * Lays out a row header: a thumbnail on the left, a title and optional subtitle in the middle, and
 * up to three icons (info and two accessories) stacked inward from the right edge. ApplyItemToCell
 * picks the sprites, works out the left and right reserves _L and _R, and places the right-side
 * icons horizontally. DoLayout then sizes the text column between the reserves and places
 * everything vertically, centering the text and icons on the thumbnail when it is taller.
 * ApplyTheme sets the fonts and thumbnail width, and Reclaim drops the accessory listener and
 * hides the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Plan.Common;

namespace Plan.Cmdr
{
    public class ItemHeader : CellSection
    {
        [SerializeField] Image _thumbnail;
        [SerializeField] TextMeshProUGUI _title;
        [SerializeField] TextMeshProUGUI _subtitle;
        [SerializeField] Image _acc1;
        [SerializeField] Image _acc2;
        [SerializeField] Image _info;

        private bool _hasTitle;
        private bool _hasSubtitle;

        /// <summary>
        /// Sizes returned by ApplySprite are kept between binds, so a slot shown for the previous
        /// item is reapplied even when the new item maps no sprite to it.
        /// </summary>
        private Vector2 _thumbSz;
        private Vector2 _infoSz;
        private Vector2 _acc1Sz;
        private Vector2 _acc2Sz;
        /// <summary>
        /// _L is the left edge of the text column, and _R is the width taken up from the right
        /// edge.
        /// </summary>
        private float _L;
        private float _R;
        private Button _acc1_btn;

        public override CellSectionID SectionID => CellSectionID.ItemHeader;

        public override void ApplyTheme(LayoutInfoIN IN)
        {
            _thumbnail.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Left, IN.Inset.L, IN.ThumbnailSz);

            IN.Theme.ApplyFont(UIPropID.CellTitleStyle, _title);
            IN.Theme.ApplyFont(UIPropID.CellSubtitleStyle, _subtitle);
        }

        public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
        {
            string spr;

            string iconID = item.IconID;
            // An icon ID on the item takes precedence over its mapped main-icon property.
            if (iconID != null)
            {
                _thumbSz = IN.Theme.ApplySprite(iconID, _thumbnail, IN.ThumbnailSz);
            }
            else
            {
                spr = item.MapProperty(UIPropID.MainIcon);
                if (_thumbSz.x > 0 || spr != null)
                {
                    _thumbSz = IN.Theme.ApplySprite(spr, _thumbnail, IN.ThumbnailSz);
                }
            }

            spr = item.MapProperty(UIPropID.InfoIndicator);
            if (_infoSz.x > 0 || spr != null)
            {
                _infoSz = IN.Theme.ApplySprite(spr, _info, IN.AccessorySz);
            }

            spr = item.MapProperty(UIPropID.Accessory1);
            if (_acc1Sz.x > 0 || spr != null)
            {
                _acc1Sz = IN.Theme.ApplySprite(spr, _acc1, IN.AccessorySz);
                // The listener captures the item bound at this moment; Reclaim removes it and
                // clears the button field, so the next bind adds a fresh one.
                if (_acc1_btn == null)
                {
                    _acc1_btn = _acc1.GetComponent<Button>();
                    _acc1_btn.onClick.AddListener(() =>
                    {
                        item.Invoke(CmdrEventID.PropertyInvoked, null, UIPropID.Accessory1);
                    });
                }
            }

            spr = item.MapProperty(UIPropID.Accessory2);
            if (_acc2Sz.x > 0 || spr != null)
            {
                _acc2Sz = IN.Theme.ApplySprite(spr, _acc2, IN.AccessorySz);
            }

            // For example, inset 10, a 40-wide thumbnail and spacer 6 give _L = 56.
            _L = IN.Inset.L + _thumbSz.x + IN.Spacer;
            _R = IN.Inset.R;

            if (_infoSz.x > 0)
            {
                _info.rectTransform.SetInsetAndSizeFromParentEdge(
                   RectTransform.Edge.Right, _R, _infoSz.x);
                // For example, right inset 10, info 20 wide and spacer 6: info sits at 10 and _R
                // becomes 36; a 24-wide accessory then sits at 36 and _R becomes 66.
                _R += IN.Spacer + _infoSz.x;
            }

            if (_acc1Sz.x > 0)
            {
                _R += (_infoSz.x > 0) ? 0 : IN.Spacer; // if there's no info icon, add some more separation between this icon and the right edge
                _acc1.rectTransform.SetInsetAndSizeFromParentEdge(
                   RectTransform.Edge.Right, _R, _acc1Sz.x);
                _R += IN.Spacer + _acc1Sz.x;
            }

            if (_acc2Sz.x > 0)
            {
                _acc2.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Right, _R, _acc2Sz.x);
                _R += IN.Spacer + _acc2Sz.x;
            }

            string str = item.Title;
            // A null or empty title or subtitle hides its label entirely.
            _hasTitle = str != null && str.Length > 0;
            if (_hasTitle)
            {
                _title.text = str;
            }
            _title.gameObject.SetActive(_hasTitle);

            str = item.Subtitle;
            _hasSubtitle = str != null && str.Length > 0;
            if (_hasSubtitle)
            {
                _subtitle.text = str;
            }
            _subtitle.gameObject.SetActive(_hasSubtitle);
        }

        public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
        {
            float titleHgt = 0;
            float sepHgt = 0;
            float subTitleHgt = 0;
            float titleYOff = 0;
            // For example, cell 300, _L 56, _R 66 and spacer 6 leave a text column 172 wide.
            float W = IN.CellWidth - _L - _R - IN.Spacer;  // a bit of spacing between label-ish things and info-ish things

            if (_hasTitle)
            {
                _title.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Left, _L, W);
                // Height is measured at width W, so long titles wrap.
                titleHgt = _title.GetPreferredValues(W, 0).y;
                titleYOff += titleHgt;
            }

            if (_hasSubtitle)
            {
                _subtitle.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Left, _L, W);

                subTitleHgt = _subtitle.GetPreferredValues(W, 0).y;
                // The gap between title and subtitle is 0.3 of the subtitle font size.
                sepHgt = 0.3f * _subtitle.fontSize;
                titleYOff += sepHgt + subTitleHgt;
            }

            float titleY = ioCellHeight;
            float yOff = titleY;

            if (_thumbSz.y > 0)
            {
                _thumbnail.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, yOff, _thumbSz.y);
            }

            float yExtent = titleYOff;

            // center the title block next to the center of the icon so the title and subtitle
            // are vertically memorable and the height of the cell does not change based on having a subtitle
            if (_thumbSz.y > yExtent)
            {
                yExtent = _thumbSz.y;
                // For example, a 48-high thumbnail and a 30-high text block push the text down by
                // 9.
                yOff += 0.5f * (_thumbSz.y - titleYOff);
            }

            // title block - title on top, subtitle below with a bit of space
            if (_hasTitle)
            {
                _title.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, yOff, titleHgt);
                yOff += titleHgt;
            }

            if (_hasSubtitle)
            {
                yOff += sepHgt;
                _subtitle.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, yOff, subTitleHgt);
                yOff += subTitleHgt;
            }

            // The section's height is the larger of the thumbnail and the text block.
            ioCellHeight = titleY + yExtent;

            // accessories
            if (_infoSz.x > 0)
            {
                // Each right-side icon is centered vertically within that same height.
                _info.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, titleY + 0.5f * (yExtent - _infoSz.y), _infoSz.y);
            }

            if (_acc1Sz.x > 0)
            {
                _acc1.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, titleY + 0.5f * (yExtent - _acc1Sz.y), _acc1Sz.y);
            }

            if (_acc2Sz.x > 0)
            {
                _acc2.rectTransform.SetInsetAndSizeFromParentEdge(
                    RectTransform.Edge.Top, titleY + 0.5f * (yExtent - _acc2Sz.y), _acc2Sz.y);
            }
        }

        public override void Reclaim(CellPool pool)
        {
            // Clears the captured item's listener so a pooled header cannot invoke a previous
            // item.
            if (_acc1_btn != null)
            {
                _acc1_btn.onClick.RemoveAllListeners();
                _acc1_btn = null;
            }

            if (_hasTitle)
            {
                _hasTitle = false;
                _title.gameObject.SetActive(false);
                _title.text = null;
            }

            if (_hasSubtitle)
            {
                _hasSubtitle = false;
                _subtitle.gameObject.SetActive(false);
                _subtitle.text = null;
            }
        }
    }
}
