/*
 * Preview node type for piles being distributed by snapping; it adds no behaviour and forwards
 * every argument to PreviewGeometryNode unchanged.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
  /// <summary>
  /// PreviewSnappingPilesGeometryNode is a PreviewGeometryNode that holds the piles to be
  /// distributed as a Preview.
  /// </summary>
  public class PreviewSnappingPilesGeometryNode : PreviewGeometryNode, INonMeshableGeometryNode, ITaggable
  {
    /// <summary>
    /// The optional arguments default to no input transparency (value 0.15) and no custom line
    /// weight (value 2), and are passed through as given.
    /// </summary>
    public PreviewSnappingPilesGeometryNode(
        string uid,
        string name,
        Entity cleanEnt,
        LabelModel label,
        CAD3DGraph graph,
        bool initializeLater,
        bool useInputColour,
        bool useInputTransparency = false,
        double inputTransparency = 0.15,
        bool useCustomLineWeight = false,
        double customLineWeight = 2
    ) : base(
        uid,
        name,
        cleanEnt,
        label,
        graph,
        initializeLater,
        useInputColour,
        useInputTransparency,
        inputTransparency,
        useCustomLineWeight,
        customLineWeight
    ) { }
  }
}
