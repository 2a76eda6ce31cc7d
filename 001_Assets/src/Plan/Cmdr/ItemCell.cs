/*
 * A pooled list cell made of ordered sections stacked top to bottom, over a background image whose
 * button invokes the item. ReloadItem rethemes each section only when the theme revision has
 * changed, then binds the item to it. DoLayout adds insets, spacers and each section's height into
 * the cell height. OnReclaim hands the sections back to the pool, and CellContent is a holder that
 * sections fill when exporting.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Plan.Common;

namespace Plan.Cmdr
{
    public class CellContent
    {
        public string str;
        public Vector3 float3;
        public Vector3Int int3;
        public Color32 color;
    }

    public class ItemCell : MonoBehaviour
    {
        [NonSerialized]
        public readonly List<CellSection> Sections = new List<CellSection>(2);

        [NonSerialized]
        public CmdrItem Item;
        [NonSerialized]
        public CellTypeID CellTypeID;
        [NonSerialized]
        public CellStatus CellStatus;
        [NonSerialized]
        public float CellHeight;
        [NonSerialized]
        public float CellYPos;
        [NonSerialized]
        public Image BackgroundImage;
        [NonSerialized]
        public Button BackgroundButton;
        [NonSerialized]
        public RectTransform RectTransform;

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            // Needs a child named "_cell-background_"; without it, Awake fails on the lookup.
            BackgroundImage = transform.Find("_cell-background_").GetComponent<Image>();
            BackgroundButton = BackgroundImage.GetComponent<Button>();
        }

        public void OnReclaim(CellPool pool)
        {
            // Item must be set when the cell is reclaimed; this clears the item's link back to the
            // cell.
            Item.Cell = null;
            Item = null;
            CellTypeID = CellTypeID.Null;
            // Each section frees its own resources before the pool takes it back.
            for (int i = Sections.Count - 1; i >= 0; i--)
            {
                Sections[i].Reclaim(pool);
                pool.Reclaim(Sections[i]);
            }

            Sections.Clear();
        }

        private void OnDestroy()
        {
            BackgroundButton.onClick.RemoveAllListeners();

            BackgroundButton = null;
            RectTransform = null;
            BackgroundImage = null;
        }

        public void InvokeCell() // binds to onClick of button in every cell
        {
            Item.Invoke(CmdrEventID.ItemInvoked, null, UIPropID.CellBackground);
        }

        public void ReloadItem(LayoutInfoIN IN)
        {
            string backImg = Item.MapProperty(UIPropID.CellBackground);
            IN.Theme.ApplySprite(backImg, BackgroundImage);

            // The background button is enabled only when the item handles invoke, so other cells
            // ignore clicks.
            bool hasButton = Item.RespondsToEvent(CmdrEventID.ItemInvoked);
            BackgroundButton.enabled = hasButton;

            for (int i = 0; i < Sections.Count; i++)
            {
                CellSection sect = Sections[i];

                // lazily regen the apearance of the cell when the theme changes - ItemMenus
                // can implement their own theming e.g., a nav view versus a choice dialog
                if (sect.ThemeRev != IN.ThemeRev)
                {
                    sect.ThemeRev = IN.ThemeRev;
                    sect.ApplyTheme(IN);
                }

                sect.ApplyItemToCell(Item, this, IN);
            }
        }

        public void MarkForRegen()
        {
            // Assumes the parent has a MenuLevel, which is asked to reload this cell.
            transform.parent.GetComponent<MenuLevel>().UpdateCell(this, CellStatus.NeedsItemReload);
        }

        public void DoLayout(LayoutInfoIN IN, out float cellHeight)
        {
            // For example, top inset 8, sections 30 and 50 high, spacer 4 at scale 1 and bottom
            // inset 8 give 8 + 30 + 4 + 50 + 8 = 100.
            cellHeight = IN.Inset.Top;

            for (int i = 0; i < Sections.Count; i++)
            {
                CellSection section = Sections[i];

                if (i > 0)
                {
                    cellHeight += IN.Spacer * section.SpacerScale;
                }

                section.DoLayout(IN, ref cellHeight);
            }

            cellHeight += IN.Inset.Bot;
        }

        public void ExportContent(CellContent content)
        {
            for (int i = 0; i < Sections.Count; i++)
            {
                Sections[i].ExportContent(content);
            }
        }
    }
}
