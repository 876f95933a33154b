/*
 * Exposes an OutlineSampleVertexMapping for a linear path node.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public interface ILegendContourableLinearPathNode
    {
        OutlineSampleVertexMapping VertexMapping { get; }
    }
}
