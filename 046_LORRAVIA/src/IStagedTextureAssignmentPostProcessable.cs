/*
 * Contract producing an UndoableAction from a project, a start stage, a node, a texture and a
 * texture status.
 */
namespace LORRAVIA
{
    public interface IStagedTextureAssignmentPostProcessable 
    {       
        UndoableAction MakePostProcessAction(CAD3DProject project, Stage start, GeometryNode node, TextureModel texture, TextureStatus status);
    }

}
