using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
  /// <summary>
  /// PreviewSnappingPilesNodeCreator is an implementation of IPreviewGeometryNodeCreatable in
  /// order to create a PreviewSnappingPilesGeometryNode that is stored in the graph
  /// </summary>
  public class PreviewSnappingPilesNodeCreator : IPreviewGeometryNodeCreatable
  {
    public PreviewGeometryNode CreatePreviewGeometryNode(
        string uid,
        string name,
        Entity cleanEnt,
        LabelModel label,
        CAD3DGraph graph,
        bool initializeLater,
        bool useInputColour,
        bool useInputTransparency,
        double inputTransparency,
        bool useCustomLineWeight,
        double customLineWeight
    )
    {
      // Every argument is passed straight through, so the base constructor's defaults do not apply
      // here; callers must supply all values.
      return new PreviewSnappingPilesGeometryNode(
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
      );
    }
  }
}
