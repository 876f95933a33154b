/*
 * Declares a check taking an external volume, a graph and a target stage.
 */
namespace BlockModel
{
    public interface IExternalVolumeProjectableChecker 
    {
        bool IsExternalVolumeProjectable(LORRAVIA.GeometryNode externalVolume, LORRAVIA.CAD3DGraph graph, LORRAVIA.Stage targetStage);
    }
}
