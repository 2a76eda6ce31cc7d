/*
 * Implements a growable point buffer with a logical Count and by-reference element access; Pts
 * exposes the backing array, which may be longer than Count.
 */
using System;
using UnityEngine;

namespace Plan.Glyph
{
public class GlyphPts : IGlyphPts
{
  int _N;
  GlyphPt[] _pts;

  public int Capacity => _pts?.Length ?? 0;

  public void SetPoint(int idx, ref GlyphPt pt)
  {
    _pts[idx] = pt;
  }

  public ref GlyphPt this[int idx] => ref _pts[idx];

  public int Count {
    get => _N;
    set {
      int sz = value;
      if( sz != _N ) {
        // The first growth from empty allocates the exact size, while later growth rounds up, so
        // growing from 10 to 40 allocates 64. Shrinking keeps the array.
        if( sz > _N ) {
          if( _N > 0 ) sz = (sz + 0b11111) & ~0b11111; // round up to next multiple of 32
          var ptsCopy = new GlyphPt[sz];
          if( _pts != null ) Array.Copy(_pts, ptsCopy, _N);
          _pts = ptsCopy;
        }
        _N = value;
      }
    }
  }

  public GlyphPt[] Pts => _pts;
}
}
