/*
 * Manages floating panels tethered to actors and sorts them into depth layers (ZGroups), so that
 * overlapping panels end up in different layers. HandleActorEvent opens a panel for a qualifying
 * invoked actor, and ResetActorTether picks where the new panel sits. Each frame while awake,
 * maintainOverlaps refreshes the symmetric overlap lists, maintainZGroups moves panels between
 * layers from those lists, and timeStepPanels eases each panel toward its target rect and layer
 * depth. Visor and VisorPanelPrefab are assigned by Visor.Awake.
 */
using System;
using System.Collections.Generic;
using Plan.Cmdr;
using DrabeTo;
using UnityEngine;

namespace Plan
{
  public class VisorLayer : ViewportRect
  {
    [NonSerialized] public VisorPanel VisorPanelPrefab;
    [NonSerialized] public Visor Visor;

    readonly string _ZGroupNameFormat = "ZGroup {0}";
    readonly List<VisorZGroup> _ZGroups = new List<VisorZGroup>();
    readonly List<VisorPanel> _allPanels = new List<VisorPanel>();
    [SerializeField] VisorZGroup _ZGroupPrefab;
    bool _asleep;
    float _awakeSeconds;

    /// <summary>
    /// The lower bound that the dimmer target approaches as the layer index grows.
    /// </summary>
    public static readonly float kDimHorizon = 0.15f;
    public static readonly float kAnimationTime = 0.35f;
    /// <summary>
    /// Local z distance between layers, so layer 2 sits at z = 20.
    /// </summary>
    public static readonly float kZSeparation = 10f;
    static readonly float _spacerSz = 30;
    int _wakeSeed = 1;

    void Awake()
    {
    }

    /// <summary>
    /// Clears the asleep state and resets the awake timer, then returns an increasing counter that
    /// starts at 1.
    /// </summary>
    public int Wake()
    {
      if (_asleep)
      {
        _asleep = false;
        _awakeSeconds = 0;
      }

      return _wakeSeed++;
    }

    public bool HandleActorEvent(ref ActorEvent evt)
    {
      // an invoked actor that has no menu of its own gets a floating panel tethered to it
      if (evt.EventID != ActorEventID.ActorInvoked || evt.Actor.CreateCtxThreshold > CmdrDispatch.kNegativeAffinity)
        return false;

      CreateNewVisorPanel(VisorPanelPrefab, evt.Actor);
      return true;
    }

    public VisorPanel CreateNewVisorPanel(VisorPanel panelPrefab, IActor actor)
    {
      // The panel is acquired under this layer, given its target rect by ResetActorTether, and
      // snapped there at once; only its state is set to animate in.
      var panel = panelPrefab.Acquire<VisorPanel>(transform);
      panel.ParentActor = actor;
      _allPanels.Add(panel);
      panel.IsForeground = true;
      panel.gameObject.SetActive(true);

      ResetActorTether(panel);
      MovePanelToTargetPosition(panel);
      panel.State = ActiveState.AnimateIn;
      return panel;
    }

    /// <summary>
    /// With autoCreate set, creates every missing group up to zIndex; asking for 3 when one group
    /// exists creates groups 1, 2 and 3. Each new group becomes the first sibling, so it is drawn
    /// behind the groups made before it. Without autoCreate, a missing group yields null.
    /// </summary>
    VisorZGroup FetchZGroup(int zIndex, bool autoCreate = false)
    {
      while (_ZGroups.Count <= zIndex)
      {
        if (!autoCreate)
          return null;

        var i = _ZGroups.Count;
        var zGroup = Instantiate(_ZGroupPrefab, transform, false);
        zGroup.name = string.Format(_ZGroupNameFormat, i);
        zGroup.transform.SetAsFirstSibling();
        ((RectTransform) zGroup.transform).Stretch();
        _ZGroups.Add(zGroup);
        zGroup.gameObject.SetActive(true);
      }

      return _ZGroups[zIndex];
    }

    /// <summary>
    /// A negative ZIndex means the panel is in no group yet. The dimmer target is kDimHorizon +
    /// 0.85 / (3.5 z + 1): 1 for layer 0, about 0.339 for layer 1 and about 0.256 for layer 2. The
    /// panel and everything it overlaps are flagged so maintainZGroups looks at them again.
    /// </summary>
    public void MovePanelToZGroup(VisorPanel panel, int dstZIndex)
    {
      if (dstZIndex == panel.ZIndex)
        return;

      var dstZGroup = FetchZGroup(dstZIndex, true);

      VisorZGroup srcZGroup = null;
      if (panel.ZIndex >= 0)
      {
        srcZGroup = _ZGroups[panel.ZIndex];
        srcZGroup.Panels.Remove(panel);
      }

      panel.transform.SetParent(dstZGroup.transform, false);
      dstZGroup.Panels.Add(panel);
      panel.ZIndex = dstZIndex;
      panel.Reanalyze = true;
      panel.TargetReached = false;
      panel.ZIndexChanged = true;
      panel.Dimmer.TimeSmooth = kAnimationTime;
      panel.Dimmer.Target = kDimHorizon + (1f - kDimHorizon) / (3.5f * dstZIndex + 1);

      for (int i = 0; i < panel.Overlaps.Count; i++)
      {
        var overlapped = panel.Overlaps[i];
        overlapped.Reanalyze = true;
      }
    }

    /// <summary>
    /// Scores 20 candidate rects: 2 sizes × 2 sides of the actor × 5 rows. NaturalSz gets a bias of
    /// 20, the right side 15, and row 0 a further 30, since 10 × whichRow is 0 there. Candidates
    /// outside the layer's rect are skipped, and if none fits, a MinSz rect at the origin is used.
    /// When the actor is null or hidden, actorRect stays all zeros.
    /// </summary>
    void ResetActorTether(VisorPanel panel)
    {
      Rect actorRect;
      Visor.GetActorLocalRect(panel.ParentActor, transform, out actorRect);

      var zeroZGroupR = RectTransform.rect;
      var bestScore = -1e10f;
      Rect bestRect = new Rect(0, 0, panel.MinSz.x, panel.MinSz.y);

      for (int losOrAbove = 0; losOrAbove < 2; ++losOrAbove)
      {
        var sz = losOrAbove == 0 ? panel.MinSz : panel.NaturalSz;
        var bias = losOrAbove == 0 ? 0 : 20f;

        Rect tryRect = new Rect();

        for (int lrOfActor = -1; lrOfActor <= 0; ++lrOfActor)
        {
          for (int whichRow = -2; whichRow <= 2; ++whichRow)
          {
            tryRect.x = lrOfActor < 0 ? actorRect.x : actorRect.xMax;
            tryRect.x += sz.x * lrOfActor + _spacerSz * (lrOfActor == 0 ? 1 : -1);
            if (whichRow == 2) tryRect.y = actorRect.yMax + sz.y + _spacerSz;
            else if (whichRow == 1) tryRect.y = actorRect.center.y + sz.y * 0.5f;
            else if (whichRow == 0) tryRect.y = actorRect.yMax;
            else if (whichRow == -1) tryRect.y = actorRect.y - _spacerSz;
            else if (whichRow == -2) tryRect.y = actorRect.y - _spacerSz * 2;
            tryRect.width = sz.x;
            tryRect.height = sz.y;

            var score = bias;
            if (lrOfActor == 0)
              score += 15;
            if (whichRow == 0)
              score += 30 - 10 * whichRow;

            if (tryRect.x < zeroZGroupR.x || tryRect.y < zeroZGroupR.y || tryRect.xMax > zeroZGroupR.xMax ||
                tryRect.yMax > zeroZGroupR.yMax)
              continue;

            // Assumes layer 0 exists; only overlap with panels in that layer lowers the score, by
            // 100 × OverlapRatio each.
            var zGroup = _ZGroups[0];
            var zGroupPanels = zGroup.Panels;
            for (int panelIdx = 0; panelIdx < zGroupPanels.Count; panelIdx++)
            {
              var panelInZ0 = zGroupPanels[panelIdx];

              if (panelInZ0 == panel)
                continue;

              score -= OverlapRatio(panelInZ0.TargetRect, tryRect) * 100f;
            }

            if (score > bestScore)
            {
              bestRect = tryRect;
              bestScore = score;
            }
          }
        }
      }

      panel.TetherMode = TetherMode.Auto;
      panel.SetTargeRect(bestRect);
    }

    /// <summary>
    /// Intersection over union, with a small epsilon in the divisor. For two 10 × 10 rects sharing
    /// a 5 × 10 strip: 50 / (200 − 50) ≈ 0.333. Rects that only touch give 0.
    /// </summary>
    static float OverlapRatio(Rect a, Rect b)
    {
      float minX = Mathf.Max(a.x, b.x);
      float maxX = Mathf.Min(a.xMax, b.xMax);
      float minY = Mathf.Max(a.y, b.y);
      float maxY = Mathf.Min(a.yMax, b.yMax);

      float overlapW = maxX - minX;
      float overlapH = maxY - minY;

      if (overlapW > 0 && overlapH > 0)
      {
        float totalArea = a.width * a.height + b.width * b.height;
        float overlapArea = overlapW * overlapH;

        var pct = overlapArea / (0.0001f + totalArea - overlapArea);
        return pct;
      }
      else
      {
        return 0;
      }
    }

    void Update()
    {
      if (!_asleep)
      {
        float dSecs = Time.deltaTime;
        _awakeSeconds += dSecs;

        // Wraps the timer back to 0 after 6000 seconds.
        if (_awakeSeconds > 6000)
          _awakeSeconds = 0;

        maintainOverlaps();
        maintainZGroups();
        timeStepPanels(dSecs);
      }
    }

    /// <summary>
    /// Only panels flagged UpdateOverlaps rescan all the others. Pairs are added to or removed from
    /// both panels' lists together, and the partner is flagged to reanalyze its layer.
    /// </summary>
    void maintainOverlaps()
    {
      int panelCount = _allPanels.Count;
      for (int i = 0; i < panelCount; i++)
      {
        var panelA = _allPanels[i];
        if (!panelA.UpdateOverlaps)
          continue;

        panelA.UpdateOverlaps = false;
        panelA.Reanalyze = true;
        for (int j = 0; j < panelCount; j++)
        {
          if (i == j)
            continue;

          var panelB = _allPanels[j];
          if (panelA.TargetRect.Overlaps(panelB.TargetRect))
          {
            if (!panelA.Overlaps.Contains(panelB))
            {
              panelA.Overlaps.Add(panelB);
              panelB.Overlaps.Add(panelA);
              panelB.Reanalyze = true;
            }
          }
          else
          {
            var panelBIndex = panelA?.Overlaps.IndexOf(panelB) ?? -1;
            if (panelBIndex >= 0)
            {
              panelA.Overlaps.RemoveAt(panelBIndex);
              panelB.Overlaps.Remove(panelA);
              panelB.Reanalyze = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// When a panel overlaps one in its own layer, the panel with the lower ZSort moves one layer
    /// deeper, and if that is the current panel the scan of its overlaps stops. Next, the panel
    /// rises to the layer just above the deepest shallower panel it overlaps. For example, a panel
    /// in layer 3 overlapping panels in layers 0 and 1 moves to layer 2; with no overlaps it moves
    /// to layer 0.
    /// </summary>
    void maintainZGroups()
    {
      for (int i = 0; i < _ZGroups.Count; i++)
      {
        var zGroup = _ZGroups[i];
        for (int j = 0; j < zGroup.Panels.Count; j++)
        {
          var panel = zGroup.Panels[j];
          var zIndexChanged = false;
          if (panel.Reanalyze)
          {
            panel.Reanalyze = false;

            int zIndxUnderneath = -1;
            for (int k = 0; k < panel.Overlaps.Count; k++)
            {
              var overlapped = panel.Overlaps[k];
              if (overlapped.ZIndex == panel.ZIndex)
              {
                if (panel.ZSort < overlapped.ZSort)
                {
                  MovePanelToZGroup(panel, panel.ZIndex + 1);
                  zIndexChanged = true;
                  break;
                }
                else
                  MovePanelToZGroup(overlapped, panel.ZIndex + 1);
              }
              else if (overlapped.ZIndex > zIndxUnderneath && overlapped.ZIndex < panel.ZIndex)
              {
                zIndxUnderneath = overlapped.ZIndex;
              }
            }

            zIndxUnderneath++;
            if (!zIndexChanged && zIndxUnderneath < panel.ZIndex)
            {
              MovePanelToZGroup(panel, zIndxUnderneath);
              zIndexChanged = true;
            }

            if (zIndexChanged)
              j--; // since panel has left our list
          }
        }
      }
    }

    /// <summary>
    /// Clears ZIndexChanged each frame. Unless the panel is being dragged, it is eased with
    /// SmoothDamp toward TargetRect.min at z = ZIndex × kZSeparation, and easing stops once the
    /// squared distance is within 0.0002.
    /// </summary>
    void timeStepPanels(float dSecs)
    {
      int panelCount = _allPanels.Count;
      for (int i = 0; i < panelCount; i++)
      {
        VisorPanel panel = _allPanels[i];

        if (panel.ZIndexChanged)
        {
          panel.ZIndexChanged = false;
        }

        panel.TimeStep(dSecs);

        if (!panel.DragInProgress)
        {
          var curPos = panel.RectTransform.anchoredPosition3D;

          Vector3 tryPos = panel.TargetRect.min;
          tryPos.z = panel.ZIndex * kZSeparation;
          if ((tryPos - curPos).sqrMagnitude > 0.0002f)
          {
            var newPos = Vector3.SmoothDamp(curPos, tryPos, ref panel.Velocity, kAnimationTime,
              float.PositiveInfinity, dSecs);

            panel.RectTransform.anchoredPosition3D = newPos;
          }
        }
      }
    }

    /// <summary>
    /// Places the panel at its target and layer depth at once, with no easing.
    /// </summary>
    public void MovePanelToTargetPosition(VisorPanel panel)
    {
      var minPt = panel.TargetRect.min;
      panel.RectTransform.anchoredPosition3D = new Vector3(minPt.x, minPt.y, panel.ZIndex * kZSeparation);
    }
  }
}
