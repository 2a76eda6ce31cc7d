using UnityEngine;

using Plan.Common;

namespace Plan.Cmdr
{
/// <summary>
/// A style element applied to a <c>CmdrCell</c>s rect inset.
/// </summary>
public struct RectInset
{
    /// <summary>
    /// Width available to content is the cell width minus L and R.
    /// </summary>
    public float L;
    public float R;
    public float Top;
    public float Bot;
}

}  // ns Plan.Cmdr
