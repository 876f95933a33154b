/*
 * Splits a target mesh into meshes keyed by string, using block-model material function
 * information.
 */
using BlockModel;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA
{
	public interface IBlockModelProjectionApproach
	{
		Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo,
												  Mesh targetMesh);
	}
}
