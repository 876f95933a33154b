/*
 * Contract mapping imprinted triangle indices to a sequence of ImprintsOnGeometry values.
 */
namespace LORRAVIA.Imprinting
{
    public interface IImprintOnGeometryProcessable
    {
        System.Collections.Generic.IEnumerable<ImprintsOnGeometry> GetImprintsOnGeometry(System.Collections.Generic.IEnumerable<int> imprintedTriangleIndices);
    }
}
