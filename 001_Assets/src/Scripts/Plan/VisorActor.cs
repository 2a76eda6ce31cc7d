/*
 * A UI actor drawn as an Image. When enabled, a pointer press invokes it; it reports its on-screen
 * footprint to a Visor as a center and a radius, and it resolves its home dispatch to the dock
 * panel around it. The Image is fetched lazily in Awake, in OnAcquire and in the Image property,
 * whichever runs first.
 */
using Plan.Cmdr;
using DrabeTo.Crates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Plan
{
  public class VisorActor : CmdrActor, IPointerDownHandler
  {
    protected bool _actorEnabled = true;
    protected bool _actorHidden;
    Image _image;

    /// <summary>
    /// The setter also toggles raycastTarget, so a disabled actor stops receiving pointer presses
    /// as well as ignoring them in OnVisorPress.
    /// </summary>
    public bool ActorEnabled
    {
      get { return _actorEnabled; }
      set
      {
        _actorEnabled = value;
        _image.raycastTarget = value;
      }
    }

    public Image Image
    {
      get
      {
        if (_image == null)       // asked before it wakes (made under a hidden panel)
        {
          _image = GetComponent<Image>();
        }
        return _image;
      }
    }

    public RectTransform RectTransform
    {
      get { return _image.rectTransform; }
    }

    protected virtual void Awake()
    {
      if (_image == null)
      {
        _image = GetComponent<Image>();
      }
    }

    protected override void OnAcquire()
    {
      base.OnAcquire();
      if (_image == null)
      {
        _image = GetComponent<Image>();
      }
    }

    protected override void OnReclaim()
    {
      _image.sprite = null;
      base.OnReclaim();
    }

    public float Alpha
    {
      set { _image.color = new Color(1, 1, 1, value); }
    }

    /// <summary>
    /// A hidden actor reports a default VisorPt whose radius is 0, which IsVisible treats as not
    /// visible. Otherwise the radius is the average of the half-width and the half-height: 100 x 60
    /// in world units gives 25 + 15 = 40.
    /// </summary>
    public override void GetVisorPt(Visor visor, out VisorPt visorPt)
    {
      if (_actorHidden)
      {
        visorPt = new VisorPt();
        return;
      }

      var rect = RectTransform;
      var worldMin = rect.TransformPoint(rect.rect.xMin, rect.rect.yMin, 0);
      var worldMax = rect.TransformPoint(rect.rect.xMax, rect.rect.yMax, 0);
      var worldSz = worldMax - worldMin;

      visorPt = new VisorPt
      {
        center = 0.5f * worldMin + 0.5f * worldMax,
        radius = 0.25f * worldSz.x + 0.25f * worldSz.y
      };
    }

    public virtual void OnVisorPress()
    {
      if (_actorEnabled) 
        InvokeActor();
    }

    public override IActorDispatch HomeDispatch
    {
      get
      {
        // Falls back to the tab's panel when the actor sits under a DockTab rather than inside the
        // panel itself.
        var panel = GetComponentInParent<DockPanel>();
        if (panel == null)
          panel = GetComponentInParent<DockTab>()?.DockPanel;

        return panel;
      }
    }

    public void ResetAsset(string assetURI)
    {
      // A null or empty URI leaves the current icon as it is.
      if (string.IsNullOrEmpty(assetURI))
        return;

      CrateDepot.Instance.ApplyIconAsync(assetURI, _image);
    }

    public void OnPointerDown(PointerEventData eventData) 
    {
      OnVisorPress();
    }
  }
}
