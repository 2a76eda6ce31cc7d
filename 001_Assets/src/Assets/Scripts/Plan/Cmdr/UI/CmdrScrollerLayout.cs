/*
 * Layout values the scroller places its menu levels with; CmdrScroller.OnResized fills them and
 * bumps LayoutRev, and ThemeRev records the theme revision used.
 */
using UnityEngine;

using Common = Plan.Common;

namespace Plan.Cmdr
{
  public class LayoutInfoIN
  {
    public Common.UITheme Theme;
    public int ThemeRev;
    public int LayoutRev;
    public RectInset Inset;
    public float ThumbnailSz;
    public float AccessorySz;
    public float Spacer;
    public CellPool CellPool;
    public float CellWidth;
    public Vector2 ViewportSz;
  }
}
