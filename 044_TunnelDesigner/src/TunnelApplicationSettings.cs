/*
 * Holds the settings for placing a tunnel application: a name and colour, placement and reference
 * points, a linear orientation, the stages when it is installed and removed, and a use_existing
 * flag.
 */
using LORRAVIA;
using eG = devDept.Geometry;
using System.Windows.Media;


namespace TunnelDesigner
{
  public class TunnelApplicationSettings
  {
    public string Name { get; set; }
    public Color Colour { get; set; }

    public eG.Point3D placement { get; set; }
    public eG.Point3D ref_point { get; set; }
    public LinearDirection orientation { get; set; }

    public Stage install_stage { get; set; }
    public Stage remove_stage { get; set; }
    public bool use_existing { get; set; }

    /// <summary>
    /// The defaults cover the whole staging range, installing before the first stage and removing
    /// after the last, with both points at the origin.
    /// </summary>
    public TunnelApplicationSettings()
    {
      Name = "";
      Colour = Colors.Tan;
      placement = new eG.Point3D();
      ref_point = new eG.Point3D();
      orientation = new LinearDirection();
      install_stage = Stage.BEFORE_FIRST;
      remove_stage = Stage.AFTER_LAST;
      use_existing = true;
    }

    /// <summary>
    /// Clones both points and rebuilds the orientation from its type, trend and plunge, so the copy
    /// shares none of these objects with other.
    /// </summary>
    public TunnelApplicationSettings(TunnelApplicationSettings other)
    {
      Name = other.Name;
      Colour = other.Colour;
      placement = other.placement.Clone() as eG.Point3D;
      ref_point = other.ref_point.Clone() as eG.Point3D;
      orientation = new LinearDirection();
      orientation.DirectionType = other.orientation.DirectionType;
      orientation.DegTrend = other.orientation.DegTrend;
      orientation.DegPlunge = other.orientation.DegPlunge;
      install_stage = other.install_stage;
      remove_stage = other.remove_stage;
      use_existing = true;
    }
  }
}
