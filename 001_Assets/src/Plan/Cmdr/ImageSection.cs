/*
 * Shows one image in a cell, fetched by raising a texture-generation event on the item's handlers.
 * The handler may return a Texture2D, which is wrapped in a sprite owned here, or a Sprite that is
 * used as is. DoLayout scales the image's pixel size by 1.5, caps it to the cell width and to 200
 * units of height while keeping its ratio, and centers it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Plan.Common;

namespace Plan.Cmdr
{
    public class ImageSection : CellSection
    {
        [SerializeField] Image _img;

        private Vector2 _imgSz;
        private Sprite _texSprite;      // made here from a handler's texture, destroyed when replaced or reclaimed

        public override CellSectionID SectionID => CellSectionID.ImageSection;

        public override void ApplyTheme(LayoutInfoIN IN)
        {
        }

        public override void ApplyItemToCell(CmdrItem item, ItemCell cell, LayoutInfoIN IN)
        {
            CmdrEvent evt = new CmdrEvent() { Item = item, EventID = CmdrEventID.GenerateTexture };
            item.InvokeHandlers(ref evt);

            Sprite sprite = null;
            // The sprite made for the previous item is destroyed on every reload, so repeated
            // reloads do not pile up sprites.
            Destroy(_texSprite);
            _texSprite = null;

            if (evt.Content != null)
            {
                if (evt.Content is Texture2D tex)
                {
                    sprite = _texSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    sprite = evt.Content as Sprite;
                }
            }


            if (sprite != null)
            {
                _img.sprite = sprite;
                _imgSz = sprite.rect.size;
            }
            else
            {
                // With no sprite the stored size is zero, so DoLayout adds no height.
                _imgSz.x = 0;
                _imgSz.y = 0;
            }
        }

        public override void DoLayout(LayoutInfoIN IN, ref float ioCellHeight)
        {
            float y = ioCellHeight;

            // For example, a 300x100 sprite becomes 450x150; in a 400-wide cell with a larger
            // inset of 10 it is cut to 380x126.7, and the 200 height cap keeps the ratio the same
            // way.
            Vector2 size = _imgSz * 1.5f;
            // Uses the larger inset on both sides so the centered image clears both edges.
            float maxWidth = IN.CellWidth - 2 * Mathf.Max(IN.Inset.L, IN.Inset.R);
            if (size.x > maxWidth)
            {
                size.y *= (maxWidth / size.x);
                size.x = maxWidth;
            }

            float max = 200;
            if (size.y > max)
            {
                size.x *= (max / size.y);
                size.y = max;
            }

            _img.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Top, y, size.y);
            _img.rectTransform.SetInsetAndSizeFromParentEdge(
                RectTransform.Edge.Left, 0.5f * (IN.CellWidth - size.x), size.x);

            ioCellHeight += size.y;
        }

        public override void Reclaim(CellPool pool)
        {
            // Drops the image and the owned sprite so a pooled section holds nothing from its last
            // item.
            _img.sprite = null;
            Destroy(_texSprite);
            _texSprite = null;
            _imgSz.x = 0;
            _imgSz.y = 0;
        }
    }
}
