using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Colour = System.Windows.Media.Color;

namespace BlockModel
{
    /// <summary>
    /// Interface to be implemented for a block model projection approach.
    /// </summary>
    public interface IBlockModelProjectionApproach
    {
        /// <summary>
        /// Compute and return a dictionary with mesh encapsulating same blocks by its belonged materials.
        /// </summary>
        Dictionary<string, Mesh> BuildMeshByMaterials(
            BlockModelMaterialFunctionInformation bmFuncInfo,
            Mesh targetMesh);
    }
}
