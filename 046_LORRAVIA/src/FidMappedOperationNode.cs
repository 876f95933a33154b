/*
 * Builds, stores and serializes Fid2Uidx, which groups (uid, uidx) pairs of this operation's child
 * meshes under (uid, fid) keys. GenerateFid2Uidx fills the map by matching each child mesh's
 * colours against a colour-to-fid table. The two Write/Read pairs then persist the map, either to
 * raw binary streams or to hierarchical document elements. Each pair has to be used as a matched
 * pair, because a reader consumes exactly the counts and (string, int) pairs that its writer
 * emitted. The element-based pair also drops invalid ids when writing, and it reads only when a
 * version label in the document metadata allows it.
 */
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CM2Util;

using static EntityOperators.MeshUtility;

namespace LORRAVIA
{
    public abstract class FidMappedOperationNode : OperationNode
    {
        #region Constructor

        protected FidMappedOperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph) {}

        #endregion

        #region Member fields

        /// <summary>
        /// Keys are (uid, fid) pairs taken from the colour table, and the values under each key are
        /// (child geometry uid, mesh index) pairs. The map is replaced by any generate or read call
        /// that gets past its guards.
        /// </summary>
        public KeyedHashset<(string uid, int uidx), (string uid, int uidx)> Fid2Uidx { get; protected set; }

        #endregion

        #region Fid2Uidx generation method

        /// <summary>
        /// For each qualifying child, every mesh index whose colours appear in colr2fid is filed
        /// under the matching (uid, fid), after renaming that uid through uid_conversion when it
        /// has an entry. Example: child "A" with Idx2Colr {3: [12]}, colr2fid {12: ("B", 7)} and
        /// uid_conversion {"B": "C"} adds ("A", 3) under ("C", 7). When colr2fid is null or no
        /// child qualifies, it returns false and leaves Fid2Uidx untouched; otherwise the old map
        /// is discarded.
        /// </summary>
        public bool GenerateFid2Uidx(IReadOnlyDictionary<int, (string uid, int fid)> colr2fid, Dictionary<string, string> uid_conversion = null)
        {
            // Only GeometryNode children with a non-empty UID and a ColouredMesh entity take part;
            // guis is null when Children is null.
            var guis = Children?.OfType<GeometryNode>().Where(gn => !string.IsNullOrEmpty(gn?.UID) && gn?.Entity is ColouredMesh);
            if (colr2fid is null || guis is null || !guis.Any())
                return false;
            Fid2Uidx = new KeyedHashset<(string uid, int uidx), (string uid, int uidx)>();
            foreach (var gn in guis)
            {
                string uid = gn.UID;
                foreach (var kv in (gn.Entity as ColouredMesh).Idx2Colr)
                {
                    var map_key = (uid, kv.Key);
                    // A mesh index that lists several colours can be filed under several fids, and
                    // colours missing from colr2fid are skipped.
                    foreach (int colr in kv.Value)
                        if (colr2fid.TryGetValue(colr, out var map_value))
                        {
                            if (uid_conversion != null && uid_conversion.TryGetValue(map_value.Item1, out var uid_temp))
                                map_value = (uid_temp, map_value.Item2);
                            Fid2Uidx.Add(map_value, map_key);
                        }
                }
            }
            return Fid2Uidx.Count > 0;
        }

        #endregion

        #region Serialization

        #region Fid2Uidx serializer

        /// <summary>
        /// Stream layout: the entry count, then for each entry the key's string and int, the value
        /// count, and each value's string and int. Read consumes exactly this layout.
        /// </summary>
        public bool Write(BinaryWriter bw, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (bw is null || shDoc is null)
                return false;

            // Entries are left out if their key is invalid, their value set is null, or all their
            // values are invalid. Kept entries may still hold invalid values, and these are
            // written too, with a count that includes them.
            var fid2uidx = Fid2Uidx?.Where
            (
                kv => !(MeshUtility.IsInvalid(kv.Key) || kv.Value is null || !kv.Value.Any(value => !MeshUtility.IsInvalid(value)))
            );
            // Unlike WriteFid2Uidx, nothing at all is written here when no entry survives, not
            // even a zero count.
            if (fid2uidx is null || !fid2uidx.Any())
                return false;

            bw.Write(fid2uidx.Count());
            foreach (var fid in fid2uidx)
            {
                bw.Write(fid.Key.Item1);
                bw.Write(fid.Key.Item2);
                bw.Write(fid.Value.Count);
                foreach (var uidx in fid.Value)
                {
                    bw.Write(uidx.Item1);
                    bw.Write(uidx.Item2);
                }
            }
            return true;
        }

        #endregion

        #region Fid2Uidx deserializer

        /// <summary>
        /// Mirrors Write field by field. The existing map is replaced as soon as the count has been
        /// read, even when that count is zero, and the result says whether any entry was read.
        /// </summary>
        public bool Read(BinaryReader br, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (br is null || shDoc is null)
                return false;

            int count = br.ReadInt32();
            Fid2Uidx = new KeyedHashset<(string uid, int uidx), (string uid, int uidx)>();
            for (int i = 0; i < count; i++)
            {
                (string, int) key = (br.ReadString(), br.ReadInt32());
                int values_count = br.ReadInt32();
                var values = new HashSet<(string, int)>(values_count);
                for (int v = 0; v < values_count; v++)
                    values.Add((br.ReadString(), br.ReadInt32()));
                Fid2Uidx.Add(key, values);
            }
            return Fid2Uidx != null && Fid2Uidx.Any();
        }

        #endregion

        #region Helper methods for writing and reading

        /// <summary>
        /// Invalid ids are not written at all, so a count written ahead of them must leave them
        /// out to match what follows.
        /// </summary>
        static void write((string uid, int uidx) id, SerialHierarchicalObjectElement shObject)
        {
            if (MeshUtility.IsInvalid(id) || shObject is null)
                return;

            // A null uid is replaced by a fixed marker string, which read recognises.
            shObject.Write(id.uid is null? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : id.uid);
            shObject.Write(id.uidx);
        }

        /// <summary>
        /// Both fields are always consumed, so the element stays aligned even when the pair turns
        /// out invalid. The marker string turns back into InvalidUIDx, and the result says whether
        /// the pair is valid.
        /// </summary>
        static bool read(SerialHierarchicalObjectElement shObject, out (string uid, int uidx) id)
        {
            id = InvalidUIDx;
            if (shObject is null)
                return false;

            var temp_str = shObject.ReadString();
            var temp_int = shObject.ReadInt32();
            id =
            (
                temp_str == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"? id : (temp_str, temp_int)
            );
            return !MeshUtility.IsInvalid(id);
        }

        #endregion

        #region Fid2Uidx serializer

        /// <summary>
        /// Element layout: the entry count, then for each entry the key pair, the number of valid
        /// values and those values, with every pair written by write. An empty or missing map still
        /// writes a 0 count, so ReadFid2Uidx always finds a count to read.
        /// </summary>
        public bool WriteFid2Uidx(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject is null || shDoc is null)
                return false;

            var fid2uidx = Fid2Uidx?.Where
            (
                kv => !(MeshUtility.IsInvalid(kv.Key) || kv.Value is null || !kv.Value.Any(value => !MeshUtility.IsInvalid(value)))
            );
            if (fid2uidx is null || !fid2uidx.Any())
            {
                shObject.Write(0);
                return false;
            }
            shObject.Write(fid2uidx.Count());
            foreach (var kv in fid2uidx)
            {
                write(kv.Key, shObject);
                // Counts only valid values, which matches what write actually emits in the loop
                // below.
                shObject.Write(kv.Value.Count(value => !MeshUtility.IsInvalid(value)));
                foreach (var uidx in kv.Value)
                    write(uidx, shObject);
            }
            return true;
        }

        #endregion

        #region Fid2Uidx deserializer

        public bool ReadFid2Uidx(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject is null || shDoc is null)
                return false;

            // A missing label comes back as NaN and is treated as version -1.
            double ver = shDoc.getVersionMetadata("RFC_FID_MAPPED_OPERATION_NODE_VERSION_LABEL");
            ver = double.IsNaN(ver)? -1 : ver;
            // Below version 1, nothing is read from the element and Fid2Uidx keeps what it held,
            // yet the call still reports success.
            if (ver < 1)
                return true;

            // A zero count, as WriteFid2Uidx writes for an empty map, returns false and leaves
            // Fid2Uidx unchanged.
            int count = shObject.ReadInt32();
            if (count == 0)
                return false;

            Fid2Uidx = new KeyedHashset<(string uid, int uidx), (string uid, int uidx)>();
            for (int i = 0; i < count; i++)
            {
                // The key is read even when it is invalid, so that the values after it stay
                // aligned; an invalid key is discarded only at the end of its entry.
                read(shObject, out (string, int) key);
                int values_count = shObject.ReadInt32();
                if (values_count == 0)
                    continue;
                HashSet<(string, int)> values = new HashSet<(string, int)>();
                for (int v = 0; v < values_count; v++)
                    if (read(shObject, out (string, int) value))
                        values.Add(value);
                // An entry is dropped when its key or all of its values came back invalid, so the
                // map can end up empty while the method still returns true.
                if (!MeshUtility.IsInvalid(key) && values.Count != 0)
                    Fid2Uidx.Add(key, values);
            }
            return true;
        }

        #endregion

        #endregion
    }
}
