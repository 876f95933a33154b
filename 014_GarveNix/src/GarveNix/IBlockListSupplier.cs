using System;
using System.Collections.Generic;
using LORRAVIA;
using devDept.Eyeshot;
using devDept.Geometry;

namespace GarveNix
{
    /// <summary>
    /// Special interface that allows us to claim that a block list exists 
    /// </summary>
    public interface IBlockListSupplier
    {
        /// <summary>
        /// Supplies the block id lists and active results set name to callers that hold only this
        /// interface.
        /// </summary>
        IList<int> getAllCurrentBlockIDs();
        IList<int> getAllVisibleBlockIDs();
        String ActiveResultsSetName { get; }
    }
}
