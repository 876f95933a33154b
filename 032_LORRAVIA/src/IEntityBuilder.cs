/*
 * Defines how one material and its blocks, with model parameters, become a single display entity.
 */
using BlockModel;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System.Collections.Generic;
namespace LORRAVIA
{
    internal interface IEntityBuilder
    {
        Entity BuildEntityByProeprtyData((PropertyData Material, List<MaterialBlock> Blocks) mat_and_blocks, BlockModelParameters parameters);
    }
}
