/*
 * Defines row classes for tables keyed by uid: serialized entities, sub-entity lookup blobs, and
 * fid2uids data split across five byte parts. EntityTable also converts entity arrays to and from
 * bytes through the Eyeshot hierarchical binary writer and reader. Both directions take the same
 * serial document with metadata.
 */
using System.IO;
using devDept.Eyeshot.Entities;

namespace LORRAVIA.IO {

    public class EntityTable
    {
        /// <summary>
        /// Each class's TableName names the table its rows belong to.
        /// </summary>
        public const string TableName = "entities";

        [PrimaryKey]
        public string uid;
        public byte[] serialized;

        public static byte[] ToBytes(ICAD3DProject proj, SerialHierarchicalDocumentWithMetadata shdoc, Entity[] ents)
        {
            // Returns null rather than an empty array when entities or project are missing.
            if (ents == null || proj == null)
                return null;

            var ms = new MemoryStream();
            var bnw = new BinaryWriter(ms);
            var she = SerialHierarchicalObjectElement.CreateWriter("Entity", bnw);
            var ebw = new EyeshotBinWriter(shdoc, she, proj);
            ebw.WriteElements(ents);
            // Returns every byte written to the memory stream.
            return ms.ToArray();
        }

        public static Entity[] get_entities(byte[] data, SerialHierarchicalDocumentWithMetadata shdoc)
        {
            if (data == null)
                return null;
            var bnr = new BinaryReader(new MemoryStream(data));
            // data.Length is passed as the readable length, so the whole array is read as one
            // element.
            var ms = SerialHierarchicalObjectElement.CreateReader(bnr, null, data.Length);
            var ebr = new EyeshotBinReader(shdoc, ms);
            return ebr.LoadElements();
        }
    }

    public class SubEntityTable
    {
        public const string TableName = "subentities";

        [PrimaryKey]
        public string uid;

        public byte[] point_to_mesh_triangles;
        public byte[] mesh_triangles_to_face;
        public byte[] face_to_contour_edges;
        public byte[] face_to_components;
        public byte[] vertex_pairs_to_edge;
    }

    public class Fid2UidsTable
    {
        public const string TableName = "fid2uids";

        /// <summary>
        /// Matches the five serialized part fields below.
        /// </summary>
        public const int MaxPartCount = 5;

        [PrimaryKey]
        public string uid;
        public byte[] serialized_part1;
        public byte[] serialized_part2;
        public byte[] serialized_part3;
        public byte[] serialized_part4;
        public byte[] serialized_part5;
    }
}
