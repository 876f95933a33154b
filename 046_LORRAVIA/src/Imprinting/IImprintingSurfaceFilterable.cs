/*
 * Contract filtering a HashSet of int candidates under SurfaceProcessParameters into a
 * FilterResult.
 */
using System.Collections.Generic;

namespace LORRAVIA.Imprinting
{
    public interface IImprintingSurfaceFilterable
    {
        FilterResult Filter(SurfaceProcessParameters parameters, HashSet<int> candidates);
    }
}
