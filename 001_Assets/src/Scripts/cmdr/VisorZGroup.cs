/*
 * Holds the runtime list of panels that belong to one z group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Plan
{
public class VisorZGroup : MonoBehaviour
{
  [NonSerialized] public List<VisorPanel> Panels = new List<VisorPanel>();
}
}
