using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.IO.Compression;
using BlockGenerator;
using RFCCollections;
using EntityOperators.Map;
using KinematicEngine;




namespace GarveNix
{
    public class ResultsNode : LORRAVIA.GeometryNode
    {

        public const string NodeFileLabel = "ResultsNode";

        public static string ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL = "ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL";
        public static string ENGINE_ID_MEASURED_DATA_FILE_LABEL = "ENGINE_ID_MEASURED_DATA_FILE_LABEL";
        public static string ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL = "ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL";

        /// <summary>
        /// Once this class is updated it calls this method.  This is how results views will know that the data needs to be refreshed.  Results views must subscribe to this.
        /// </summary>
        public Action resultsUpdated { get; set; }

        public List<MaterialMesh> slopeMeshes { get; private set; } = new List<MaterialMesh>();

        /// <summary>
        /// Blocks made by the modeler up to the joint intersection stage.
        /// </summary>
        public List<BlockDefinition> modelerUnitBlocks { get; private set; } = new List<BlockDefinition>();
        /// <summary>
        /// Blocks that are combined from lower upper and combined blocks.  This only occurs when the lower and upper units are connected.
        /// (i.e. One upper and one lower unit are not kinematically active to one another.)
        /// </summary>
        public List<BlockDefinition> modelerCombinedBlocks { get; private set; } = new List<BlockDefinition>();

        /// <summary>
        /// This list contains all the blocks that are both modelerUnits and modelerCombinedBlocks.
        /// </summary>
        public List<BlockDefinition> allModelerBlocks { get; private set; } = new List<BlockDefinition>();

        public Dictionary<string, string> jointEngineIDToMeasuredDataID { get; private set; } = new Dictionary<string, string>();

        public Dictionary<string, string> jointEngineIDToSyntheticDataID { get; private set; } = new Dictionary<string, string>();

        public Dictionary<string, string> jointEngineIDToAddedSurfaceDataID { get; private set; } = new Dictionary<string, string>();

        public KeyedHashset<string, AdjacentBlockJointID> adjacentBlockIDs { get; private set; } = new KeyedHashset<string, AdjacentBlockJointID>();

        public ResultsNode(string uid, string name, 
            List<BlockDefinition> blocks,Dictionary<string, string> jointEngineIDToMeasuredDataID_, 
            Dictionary<string, string> jointEngineIDToSyntheticDataID_, Dictionary<string, string> jointEngineIdToAddedDataID_,
            KeyedHashset<string, AdjacentBlockJointID> adjacentBlockIDs_, IEnumerable<MaterialMesh> slopeMatMeshes,
            LORRAVIA.CAD3DGraph graph, bool initializeLater) 
            
            : base(uid, name, null, null, graph, true, initializeLater)
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;

            UpdateBlocks(blocks, jointEngineIDToMeasuredDataID_, jointEngineIDToSyntheticDataID_, jointEngineIdToAddedDataID_, adjacentBlockIDs_, slopeMatMeshes);
        }

        /// <summary>
        /// Replaces the unit blocks, joint-to-source maps and slope meshes, then fires
        /// resultsUpdated once; combined blocks are kept, so allModelerBlocks is rebuilt from the
        /// old combined list.
        /// </summary>
        public void UpdateBlocks(IEnumerable<BlockDefinition> blocks, Dictionary<string, string> jointEngineIDToMeasuredDataID_,
            Dictionary<string, string> jointEngineIDToSyntheticDataID_, 
            Dictionary<string, string> jointEngineIDToAddedSurfaceDataID_, KeyedHashset<string, AdjacentBlockJointID> adjacentBlockIDs_,
            IEnumerable<MaterialMesh> slopeMatMeshes)
        {


            // Everything except modelerCombinedBlocks and adjacentBlockIDs is cleared, so a null
            // or empty argument leaves that collection empty.
            allModelerBlocks.Clear();
            modelerUnitBlocks.Clear();
            jointEngineIDToMeasuredDataID.Clear();
            jointEngineIDToSyntheticDataID.Clear();
            jointEngineIDToAddedSurfaceDataID.Clear();
            slopeMeshes.Clear();


            if (blocks != null && blocks.Any())
            {
                modelerUnitBlocks.AddRange(blocks);
            }

            // Each map is copied into a new dictionary, so later edits to the caller's map are not
            // seen here; with a null or empty map the cleared one stays.
            if (jointEngineIDToMeasuredDataID_?.Count > 0)
            {
                jointEngineIDToMeasuredDataID = new Dictionary<string, string>(jointEngineIDToMeasuredDataID_);
            }

            if (jointEngineIDToSyntheticDataID_?.Count > 0)
            {
                jointEngineIDToSyntheticDataID = new Dictionary<string, string>(jointEngineIDToSyntheticDataID_);
            }
            if(jointEngineIDToAddedSurfaceDataID_?.Count > 0)
            {
                jointEngineIDToAddedSurfaceDataID = new Dictionary<string, string>(jointEngineIDToAddedSurfaceDataID_);
            }

            // Not cleared above and not copied: a null or empty argument keeps the previous
            // neighbour set, and a non-empty one is shared with the caller by reference.
            if (adjacentBlockIDs_?.Count > 0)
            {
                adjacentBlockIDs = adjacentBlockIDs_;
            }

            if (slopeMatMeshes != null && slopeMatMeshes.Any())
            {
                slopeMeshes.AddRange(slopeMatMeshes);
            }

            // Unit blocks come first, then combined blocks; a block present in both lists appears
            // twice.
            allModelerBlocks.AddRange(modelerUnitBlocks.Concat(modelerCombinedBlocks));

            //alert listeners that cad3d data has been updated.
            resultsUpdated?.Invoke();         
        }

        /// <summary>
        /// Resets the combined blocks and the set for all blocks and combined set combined blocks.
        /// </summary>
        public void AddCombinedBlocks(IEnumerable<BlockDefinition> blocks)
        {
            // Unlike UpdateBlocks, this does not raise resultsUpdated, so subscribers must be told
            // by the caller.
            allModelerBlocks.Clear();
            modelerCombinedBlocks.Clear();

            if (blocks != null && blocks.Any())
            {
                modelerCombinedBlocks.AddRange(blocks);
            }

            // Must run after the combined list is replaced so allModelerBlocks stays the union of
            // both lists.
            allModelerBlocks.AddRange(modelerUnitBlocks.Concat(modelerCombinedBlocks));            
        }

    }
}
