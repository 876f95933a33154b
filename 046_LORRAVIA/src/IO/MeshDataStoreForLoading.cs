using LORRAVIA;
using System.Collections.Generic;
using euclid = devDept.Geometry;

////FOR LOADING AN SAVING MESHDATA OBJECTS AND SUBOBJECTS
namespace LORRAVIA.IO
{
    /// <summary>
    /// Store Objects that is note stored inside the Sub Entity, and is not otherwise stored in the subentity
    /// </summary>
    public class MeshDataStoreForLoading
    {
        /// <summary>
        /// These are the data items that are saved in the dynamically
        /// loaded part of the graph.
        /// </summary>
        public const string MeshTableNamePrefix = "mesh";
        public const string MeshData_TableName = "mesh_data";                         // RFC.MeshData
        public const string MeshMeta_TableName = "mesh/meta";
        public const string Node_Key = "mesh/{0}/nodes";            //  euclid.Point3D[]
        /// <summary>
        /// Keys are (string, int) pairs mapped to an int node id, matching the vertex_id_to_node_id
        /// field.
        /// </summary>
        public const string VertexID_To_NodeID_Key = "mesh/{0}/vertex_id_to_node_id";            // Dictionary<(string,int),int>
        public const string Point_To_NodeIDx_Key = "mesh/{0}/point_to_node_idx";        // Dictionary<euclid.Point3D,int>
        public const string NodeID_To_EdgeIDs_Key = "mesh/{0}/node_id_to_edge_ids";         // Dictionary<int,List<int>>
        public const string Elements_Key = "mesh/{0}/elements";              // List<List<int>>
        public const string ElementsQ_Key = "mesh/{0}/elementsq";
        public const string ElementID_To_GeometryID_Key = "mesh/{0}/eid2uids";           // Dictionary<int,string>

        public const string GeometryID_To_ElementID_Key = "mesh/{0}/uid2eids";           // Dictionary<string,HashSet<int>>
        public const string FaceNodeID_To_AdjElementIDs_Key = "mesh/{0}/adj_elements";       // Dictionary<List<int>,List<int>>
        public const string FaceID_To_FaceNodeID_Key = "mesh/{0}/face_id_2_face_node_ids";   // Dictionary<(string,int),List<List<int>>>
        public const string EdgeNodeIDs_To_AdjFaceNodeIDs_Key = "mesh/{0}/edge_node_ids_to_adj_face_node_ids";       // Dictionary<List<int>,List<List<int>>>
        public const string EdgeID_To_EdgeNodeIDs_Key = "mesh/{0}/edge_id_to_edge_node_ids";   // Dictionary<(string,int),List<List<int>>>

        public const string SupportData_Key = "mesh/{0}/support";             // bool[3]
        public const string MeshSettings_Key = "mesh/{0}/settings";
        public const string MeshMinHeight_Key = "mesh/{0}/min_height";
        public const string MeshSettingsDataLabel_ForShDoc = "mesh_settings";
        public const string MeshSupportDataLabel_ForShDoc = "mesh_support";

        // The mesh quality information
        public const string QualityName_TableName = "mesh/{0}/quality_name";          // List<string>
        public const string QualityRange_TableName = "mesh/{0}/quality_range";          // List<(double,double)>
        public const string QualityDefaultRange_TableName = "mesh/{0}/quality_default_range";          // List<(double,double)>
        public const string QualityMeasure_TableName = "mesh/{0}/quality_measure";          // List<List<double>>

        /// <summary>
        /// Necessary to collect all the mesh information that's outside the subs
        /// </summary>
        public euclid.Point3D[] nodes;
        public Dictionary<(string, int), int> vertex_id_to_node_id;
        public Dictionary<euclid.Point3D, int> point_to_node_idx;
        public Dictionary<int, List<int>> node_id_to_edge_ids;
        public List<List<int>> elements;

        public Dictionary<int, string> edge_id_to_uid;
        public Dictionary<string, HashSet<int>> uid_to_edge_id;
        /// <summary>
        /// Both dictionaries below are keyed by List&lt;int&gt;, which compares by reference. A
        /// lookup therefore needs the very same list instance, not one with equal contents.
        /// </summary>
        public Dictionary<List<int>, List<int>> face_nodeid_to_adj_elementids;
        public Dictionary<(string, int), List<List<int>>> face_id_to_face_node_ids;
        public Dictionary<List<int>, List<List<int>>> edge_node_ids_to_adj_face_node_ids;
        public Dictionary<(string, int), List<List<int>>> edge_id_to_edge_node_ids;

        // Load the quality information
        public List<string> quality_name;
        public List<(double, double)> quality_range;
        public List<(double, double)> quality_default_range;
        public List<List<double>> quality_measure;

        public List<(double, double, double, double, double, double, int)> elementsq;

        public double min_height;

        /// <summary>
        /// Support data and mesh settings stay raw bytes here and are labelled with the ForShDoc
        /// names when written to a document.
        /// </summary>
        public byte[] raw_support_data;
        public byte[] raw_mesh_settings;
    }
}
