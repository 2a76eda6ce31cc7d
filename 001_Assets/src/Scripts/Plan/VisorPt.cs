/*
 * Actor center and radius; a positive radius marks it visible.
 */
using UnityEngine;

namespace Plan
{
  public struct VisorPt
  {
    public Vector3 center;
    public float radius;

    public bool IsVisible
    {
      get { return radius > 0f; }
      set { radius = value ? 0.5f : -1f; }
    }
  }
}
