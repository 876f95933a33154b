using System.Collections.Generic;

namespace LORRAVIA
{
  /// <summary>
  /// A struct used for doing OSnap and tracking calcs
  /// </summary>
  public struct TrackingLinesEntry
  {
    /// <summary>
    /// Snap type, origin point and line directions used for tracking.
    /// </summary>
    public eSnapType Type;
    public LORRAVIA2DPoint Origin;
    public List<LORRAVIA2DVector> LineDirs;
  }
}
