/*
 * Turns one named block subset into a single Eyeshot mesh by building a face map over the blocks
 * and meshing it against the block coordinates.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace BlockModel
{
    internal class BlockFacesAsMeshBuilder : IEntityBuilder
    {
        public devDept.Eyeshot.Entities.Entity BuildEntityByProeprtyData(IBlockModelQuery allBlocks, (string, IIndexableBlockModelQuery) stringIndexable, IBlockModelCoordinateSystemNamedWithNamedBlockPositions coords)
        {
            //build faceMap
            var faceMap = new BlockModelFaceMap(((stringIndexable.Item2 as IBlockModelQuery) ?? allBlocks), stringIndexable.Item2);
            // The face map was given the subset as its query when it is one, and all blocks
            // otherwise.
            devDept.Eyeshot.Entities.Mesh ent = BlockModelFaceMapHelper.BuildMesh(faceMap, coords, stringIndexable.Item2,0, false, null);
            // With per-entity colouring, the one Color the view assigns to each material covers
            // the whole mesh.
            ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;

            return ent;
        }
    }
}
