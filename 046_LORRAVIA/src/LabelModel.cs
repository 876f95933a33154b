/*
 * Base for labels that carry an ID and a 3D anchor point. It has one write path and two read
 * paths, and both read paths restore the ID first and the point second.
 */
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System.Collections.Generic;
using System.IO;

namespace LORRAVIA {

    public abstract class LabelModel : ISerialHierarchicalConvertible {

        /// <summary>
        /// Starts true; only derived classes can change it, since NeedColorUpdate exposes it
        /// read-only.
        /// </summary>
        protected bool need_color_update = true;

        public LabelModel() { }

        public LabelModel(string id, Point3D target) {
            ID = id;
            Target = target;
        }

        public string ID { get; set; }

        public Point3D Target { get; set; }

        /// <summary>
        /// Reads from a raw binary stream, so the read order must match the order the data was
        /// written in.
        /// </summary>
        public virtual void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap) {
            this.ID = reader.ReadString();
            this.Target = reader.pointFromBinary();
        }
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            this.ID = shObject.ReadString();
            this.Target = shDoc.pointFromBinary();
        }
        /// <summary>
        /// The ID goes to the element and the point goes through the document helper, mirroring the
        /// hierarchical fromSerialObject; the same element is returned.
        /// </summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObject.Write(this.ID);
            shDoc.pointToBinary(this.Target);
            return shObject;
        }

        public bool NeedColorUpdate { get => need_color_update; }

    }


    public class TextOnlyPointLabelModel : LabelModel {
        public TextOnlyPointLabelModel(string id, Point3D p, TextOnly label) : base(id, p) {
            Label = label;
        }

        public TextOnly Label { get; set; }

    }

}
