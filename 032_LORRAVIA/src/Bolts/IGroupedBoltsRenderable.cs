using System.Drawing;

namespace LORRAVIA.Bolts
{
  /// <summary>
  /// A single color for the whole group of bolts.
  /// </summary>
  public interface IGroupedBoltsRenderable
  {
    // Return the bolt diameter color.
    //=============================================================
    Color GetAssignedBoltPropertyColor();
  }
}
