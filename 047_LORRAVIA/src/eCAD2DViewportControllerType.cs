using System;

namespace LORRAVIA
{ 
  /// <summary>
  /// SNAP carries a Type attribute naming Snap2DViewController, and CONTROLLERTYPE_END follows the
  /// last flag.
  /// </summary>
  [Flags]
  public enum eCAD2DViewportControllerType
  {
    NONE = 0,
    [Type(typeof(Snap2DViewController))]
    SNAP = 0x01,
    CONTROLLERTYPE_END = 0x02
  }
}
