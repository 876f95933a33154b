/*
 * Bundles, under one id and name, what a block model material viewer needs: the material model,
 * the BlockModelNew, its parameters and the blocks to show. Every value is set once by a
 * constructor and can't be changed from outside the class afterwards.
 */
using LORRAVIA.PropertyDefinitions;
using System.Collections;
using System.Collections.Generic;

namespace BlockModel
{
    //A class that holds information about a block model and the function information needed by the frames to drive the blockmodel material viewer.
    public class BlockModelMaterialFunctionInformation
    {
        public string ID { get; private set; }
        public string Name { get; private set; }
        public BlockModelWithMaterial Material { get; private set; }

        public BlockModelNew bmNew { get; private set; }
        public BlockModelParameters Parameters { get; private set; }
        public IEnumerable<MaterialBlock> Blocks { get; private set; }


        /// <summary>
        /// Takes the blocks from material.Blocks; a null material gives null Blocks rather than an
        /// exception.
        /// </summary>
        public BlockModelMaterialFunctionInformation(string id, string name, BlockModelWithMaterial material, BlockModelNew bmNew, BlockModelParameters parameters) : this(id, name, material, bmNew, parameters, material?.Blocks) { }

        public BlockModelMaterialFunctionInformation(string id, string name, BlockModelWithMaterial material, BlockModelNew bmNew, BlockModelParameters parameters, IEnumerable<MaterialBlock> blocks)
        {
            ID = id;
            Name = name;
            Material = material;
            this.bmNew = bmNew;
            Parameters = parameters;
            Blocks = blocks;
        }
    }
}
