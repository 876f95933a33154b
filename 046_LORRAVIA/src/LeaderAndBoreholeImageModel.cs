/*
 * Label model for a borehole leader and its icon, adding colours, an offset, an icon type and a
 * name to the base label's id and point. It writes itself to a hierarchical serial document. It
 * reads back either from such a document or from a plain BinaryReader. All three methods handle
 * the base class first and then the extra fields in one fixed order, and that order is the stored
 * format.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class LeaderAndBoreholeImageModel : LabelModel
    {
        public System.Drawing.Color Background;
        public Vector2D Offset;
        public BoreholeIcon.IconType IconType;
        public SolidColorBrush Exterior;
        public SolidColorBrush Interior;
        public string Name;

        /// <summary>
        /// Leaves every field at its default until a fromSerialObject call fills it in.
        /// </summary>
        public LeaderAndBoreholeImageModel() { }

        public LeaderAndBoreholeImageModel(string id, Point3D p, System.Drawing.Color background, Vector2D offset, 
            BoreholeIcon.IconType iconType, SolidColorBrush exterior, SolidColorBrush interior, 
            string name)
            : base(id, p)
        {
            this.Background = background;
            this.Offset = offset;
            this.IconType = iconType;
            this.Exterior = exterior;
            this.Interior = interior;
            this.Name = name;
        }

        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            shDoc.colourToBinary(this.Background);
            shDoc.vectorToBinary(this.Offset);
            // The icon type is stored as its Int32 value and cast back on reading, so renumbering
            // the enum would change what stored files load as.
            shObject.Write((Int32)this.IconType);
            // Only the brush colours are written; reading builds fresh brushes from them.
            shDoc.colourToBinary(this.Exterior.Color);
            shDoc.colourToBinary(this.Interior.Color);
            shObject.Write(this.Name);
            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Reads must follow the write order exactly, starting with the base fields.
            base.fromSerialObject(shObject, shDoc);
            this.Background = shDoc.colourDrawingFromBinary();

            this.Offset = shDoc.vector2DFromBinary();

            this.IconType = (BoreholeIcon.IconType)shObject.ReadInt32();
            System.Windows.Media.Color exterior_color = shDoc.colourFromBinary();
            this.Exterior = new SolidColorBrush(exterior_color);
            System.Windows.Media.Color interior_color = shDoc.colourFromBinary();
            this.Interior = new SolidColorBrush(interior_color);
            this.Name = shObject.ReadString();
        }

        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Reads the same field order through static helpers. The version and id map are only
            // passed on to the base class.
            base.fromSerialObject(reader, version, idToObjectMap);
            this.Background = LORRAVIA.SerialHierarchicalDocumentWithMetadata.colourDrawingFromBinary(reader);
            this.Offset = SerialHierarchicalDocumentWithMetadataExtension.vector2DFromBinary(reader);

            this.IconType = (BoreholeIcon.IconType)reader.ReadInt32();
            System.Windows.Media.Color exterior_color = SerialHierarchicalDocumentWithMetadata.colourFromBinary(reader);
            this.Exterior = new SolidColorBrush(exterior_color);
            System.Windows.Media.Color interior_color = SerialHierarchicalDocumentWithMetadata.colourFromBinary(reader);
            this.Interior = new SolidColorBrush(interior_color);
            this.Name = reader.ReadString();
        }
    }
}
