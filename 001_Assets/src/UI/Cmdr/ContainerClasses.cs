using System;

using UnityEngine;

using Plan.Common;

using DrabeTo;

using Plan.Cmdr;

namespace Plan
{
/// <summary>
/// UI container states. Rendering mode, open/close state, and health state.
/// </summary>
public enum ContainerStatus
{ Initializing,													// CmdrCtx gets instances of DockPanel and VisorCtl and assigns props
  RenderToTex,													// pannels that expect a texture only determine their size on first activation
  RenderLive,
  Suspended
}


/// <summary>
/// No member is zero, so the default value means no flags.
/// </summary>
[Flags]
public enum CloseFlags { ForceClose = 0x01 }					// force close a panel now (cancel all outstanding IPanelDependency)

}
