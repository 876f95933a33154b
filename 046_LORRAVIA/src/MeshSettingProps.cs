/*
 * Two settings holders for meshing: MeshSettings keeps element shape, gradation, density, element
 * sizes and gradation factors, and MeshPreProcessingOptions keeps a near-vertex collapse flag and
 * its tolerance. Each can copy from another instance, convert to and from XML, read from a
 * BinaryReader, and convert to and from a hierarchical serial object. For MeshSettings, XML
 * carries every field, and the graded sizes and gradation factors are read only when the
 * document's version metadata is at least 1.0; both serial forms carry just the three enums and
 * the first three sizes. The static estimateUniformMeshElementSize turns a model extent, an
 * average and a minimum element size, and a density level into a suggested size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORRAVIA
{
    public class MeshSettings : IXMLConvertible, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Key for the document version metadata that fromXML checks before reading the graded
        /// sizes and gradation factors.
        /// </summary>
        public const string MESH_SETTINGS_VERSION_LABEL = "MESH_SETTINGS_VERSION_LABEL";
        public const double MESH_SETTINGS_VERSION = 1.001; // Ver:4.2.0
        public enum ElementShape
        { 
            [DescriptionWithFileLabel("4-Noded Tetrahedra", "TET4")]
            TET4,
            [DescriptionWithFileLabel("10-Noded Tetrahedra", "TET10")]
            TET10,
        }
        public enum Gradation 
        {
            [DescriptionWithFileLabel("Graded", "Graded")]
            GRADED,
            [DescriptionWithFileLabel("Uniform", "Uniform")]
            UNIFORM
        }; // mesh gradation
        public enum Density  
        {
            [DescriptionWithFileLabel("Low", "Low")]
            LOW, 
            [DescriptionWithFileLabel("Medium", "Medium")]
            MEDIUM, 
            [DescriptionWithFileLabel("High", "High")]
            HIGH, 
            [DescriptionWithFileLabel("User Defined", "UserDefined")]
            USERDEFINED
        };
        #region Mesh Sizing
        public double UniformMeshElementSize { get; set; }
        public double RmsElementSize { get; set; }
        public double MinElementSize { get; set; }
        public double MinGradedElementSize { get; set; }
        public double MaxGradedElementSize { get; set; }
        public double OneDGradation { get; set; }
        public double TwoDGradation { get; set; }
        public double ThreeDGradation { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are 4-noded tetrahedra, graded, low density, every size -1 and each gradation
        /// factor 0.5.
        /// </summary>
        public MeshSettings()
        {
            ElementType = ElementShape.TET4;
            MeshGradation = Gradation.GRADED;
            MeshDensity = Density.LOW;

            // Mesh Sizing
            UniformMeshElementSize = -1;
            RmsElementSize = -1;
            MinElementSize = -1;
            MinGradedElementSize = -1;
            MaxGradedElementSize = -1;
            OneDGradation = 0.5;
            TwoDGradation = 0.5;
            ThreeDGradation = 0.5;
        }

        public MeshSettings(MeshSettings other)
        {
            // A null other throws NullReferenceException on the first member access.
            copyFrom(other);
        }
        #endregion

        public void copyFrom(MeshSettings other)
        {
            ElementType = other.ElementType;
            MeshGradation = other.MeshGradation;
            MeshDensity = other.MeshDensity;

            var settings = other;

            UniformMeshElementSize = settings.UniformMeshElementSize;
            RmsElementSize = settings.RmsElementSize;
            MinElementSize = settings.MinElementSize;

            MinGradedElementSize = other.MinGradedElementSize;
            MaxGradedElementSize = other.MaxGradedElementSize;
            OneDGradation = other.OneDGradation;
            TwoDGradation = other.TwoDGradation;
            ThreeDGradation = other.ThreeDGradation;
        }

        public bool Equals(MeshSettings other)
        {
            // Enums must match exactly and each double must agree within an absolute 1e-6, so
            // sizes 0.1 and 0.1000005 compare equal while 0.1 and 0.100002 do not; a null other
            // throws.
            return ElementType.Equals(other.ElementType) &&
                   MeshGradation.Equals(other.MeshGradation) &&
                   MeshDensity.Equals(other.MeshDensity) &&
                   Math.Abs(UniformMeshElementSize - other.UniformMeshElementSize) < 1e-6 &&
                   Math.Abs(RmsElementSize - other.RmsElementSize) < 1e-6 &&
                   Math.Abs(MinElementSize - other.MinElementSize) < 1e-6 &&
                   Math.Abs(MinGradedElementSize - other.MinGradedElementSize) < 1e-6 &&
                   Math.Abs(MaxGradedElementSize - other.MaxGradedElementSize) < 1e-6 &&
                   Math.Abs(OneDGradation - other.OneDGradation) < 1e-6 &&
                   Math.Abs(TwoDGradation - other.TwoDGradation) < 1e-6 &&
                   Math.Abs(ThreeDGradation - other.ThreeDGradation) < 1e-6;
        }

        #region Mesh Type
        public ElementShape ElementType { get; set; }
        public Gradation MeshGradation { get; set; }
        public Density MeshDensity { get; set; }
        /// <summary>
        /// True for both declared shapes; only an undeclared value, such as an out-of-range int
        /// cast in fromXML or the BinaryReader overload, gives false.
        /// </summary>
        public bool IsTetMesh() => ElementType == MeshSettings.ElementShape.TET4 || ElementType == MeshSettings.ElementShape.TET10;
        /// <summary>
        /// Percentage based on ratio from element size to model size
        /// </summary>
        /// <param name="size">extent size of the model bounding box</param>
        /// <param name="avg">average element size of the model (none if nan)</param>
        /// <param name="min">minimum element size based on narrowest path of the model (none if nan)</param>
        /// <returns>suggested element size</returns>
        public static decimal estimateUniformMeshElementSize(double size, double avg, double min, MeshSettings.Density density, double _user_defined_element_size)
        {
            // Worked example with size 9, avg 2 and min 1: LOW gives 9, MEDIUM gives Math.Min(3,
            // 1.5) = 1.5, HIGH gives half of that, 0.75, and USERDEFINED returns the user size
            // unchanged.
            decimal meshSize = new decimal();
            meshSize = 0;
            if (double.IsNaN(min))
            {
                // A missing minimum counts as 0, so the midpoint halves the average: avg 4 with a
                // NaN min gives 2.
                min = 0;
            }
            if (double.IsNaN(avg))
            {
                // No average size: the model extent alone bounds the estimate.
                avg = double.PositiveInfinity;
            }

            switch (density)
            {
                case MeshSettings.Density.LOW:
                    // LOW ignores avg and min. Each (decimal) cast throws OverflowException for
                    // NaN, infinity or a magnitude beyond decimal's range, for example a NaN size
                    // here.
                    meshSize = (decimal)size;
                    break;
                case MeshSettings.Density.MEDIUM:
                    // A NaN avg was set to infinity above, so Math.Min then gives size / 3.
                    meshSize = (decimal)Math.Min(size / 3, (avg + min) / 2);
                    break;
                case MeshSettings.Density.HIGH:
                    // HIGH is half the MEDIUM value.
                    meshSize = (decimal)(Math.Min(size / 3, (avg + min) / 2) / 2);
                    break;
                case MeshSettings.Density.USERDEFINED:
                    // A NaN user size becomes 0; size, avg and min play no part in this case.
                    meshSize = (decimal)(double.IsNaN(_user_defined_element_size) ? 0 : _user_defined_element_size);
                    break;
                default:
                    // Reached only by values outside the four declared densities, which fall back
                    // to LOW's result.
                    meshSize = (decimal)size;
                    break;
            }
            return meshSize;
        }
        #endregion



        public virtual void fromXML(XObjectElement xMeshSettings, XDocumentWithMetadata xDoc)
        {
            // Enums are stored as ints and cast back without range checks, and each read passes
            // the current value as its default.
            ElementType = (ElementShape)xMeshSettings.Item("ElementShape", (int)ElementType);
            MeshGradation = (Gradation)xMeshSettings.Item("MeshGradation", (int)MeshGradation);
            MeshDensity = (Density)xMeshSettings.Item("MeshDensity", (int)MeshDensity);
            UniformMeshElementSize = xMeshSettings.Item("UniformMeshElementSize", this.UniformMeshElementSize);
            RmsElementSize = xMeshSettings.Item("RmsElementSize", this.RmsElementSize);
            MinElementSize = xMeshSettings.Item("MinElementSize", this.MinElementSize);
            // The version matters only for the newer fields; missing metadata becomes -1, so older
            // files leave MinGradedElementSize through ThreeDGradation at the values the instance
            // already holds.
            double version = xDoc.getVersionMetadata(MESH_SETTINGS_VERSION_LABEL);
            version = double.IsNaN(version) ? -1 : version;
            if (version >= 1.0)
            {
                MinGradedElementSize = xMeshSettings.Item("MinGradedElementSize", this.MinGradedElementSize);
                MaxGradedElementSize = xMeshSettings.Item("MaxGradedElementSize", this.MaxGradedElementSize);
                OneDGradation = xMeshSettings.Item("OneDGradation", this.OneDGradation);
                TwoDGradation = xMeshSettings.Item("TwoDGradation", this.TwoDGradation);
                ThreeDGradation = xMeshSettings.Item("ThreeDGradation", this.ThreeDGradation);
            }
        }
        
        public virtual XObjectElement toXML(XObjectElement xMeshSettings, XDocumentWithMetadata xDoc)
        {
            // Every field is written unconditionally, with enums as ints to match fromXML.
            xMeshSettings.Item("ElementShape", (int)ElementType);
            xMeshSettings.Item("MeshGradation", (int)MeshGradation);
            xMeshSettings.Item("MeshDensity", (int)MeshDensity);
            xMeshSettings.Item("UniformMeshElementSize", this.UniformMeshElementSize);
            xMeshSettings.Item("RmsElementSize", this.RmsElementSize);
            xMeshSettings.Item("MinElementSize", this.MinElementSize);
            xMeshSettings.Item("MinGradedElementSize", this.MinGradedElementSize);
            xMeshSettings.Item("MaxGradedElementSize", this.MaxGradedElementSize);
            xMeshSettings.Item("OneDGradation", this.OneDGradation);
            xMeshSettings.Item("TwoDGradation", this.TwoDGradation);
            xMeshSettings.Item("ThreeDGradation", this.ThreeDGradation);
            return xMeshSettings;
        }
        
        #region Serialization Functions
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Reads three Int32 enums and then three doubles in fixed order; the graded sizes and
            // gradation factors are not in this stream and keep their current values.
            ElementType = (ElementShape)reader.ReadInt32();
            MeshGradation = (Gradation)reader.ReadInt32();
            MeshDensity = (Density)reader.ReadInt32();

            UniformMeshElementSize = reader.ReadDouble();
            RmsElementSize = reader.ReadDouble();
            MinElementSize = reader.ReadDouble();
        }
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The read order must match toSerialObject: shape, gradation and density, then the
            // uniform, RMS and minimum sizes.
            ElementType = shObject.ReadEnum<ElementShape>();
            MeshGradation = shObject.ReadEnum<Gradation>();
            MeshDensity = shObject.ReadEnum<Density>();
            UniformMeshElementSize = shObject.ReadDouble();
            RmsElementSize = shObject.ReadDouble();
            MinElementSize = shObject.ReadDouble();
        }
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Only these six values are written, so the graded sizes and gradation factors do not
            // survive this format; change this order together with fromSerialObject.
            shObject.WriteEnum(ElementType);
            shObject.WriteEnum(MeshGradation);
            shObject.WriteEnum(MeshDensity);
            shObject.Write(UniformMeshElementSize);
            shObject.Write(RmsElementSize);
            shObject.Write(MinElementSize);
            return shObject;
        }
        #endregion
    }

    public class MeshPreProcessingOptions : IXMLConvertible, ISerialHierarchicalConvertible
    {
        public bool CollapseNearVertices { get; set; }
        public double CollapseNearVerticesTol { get; set; }

        public MeshPreProcessingOptions()
        {
            // Set defaults
            this.CollapseNearVertices = false;
            // The tolerance default is set even though collapsing starts off.
            this.CollapseNearVerticesTol = 1e-9;
        }

        public MeshPreProcessingOptions(MeshPreProcessingOptions other)
        {
            // A null other throws NullReferenceException.
            copyFrom(other);
        }

        public void copyFrom(MeshPreProcessingOptions other)
        {
            CollapseNearVertices = other.CollapseNearVertices;
            CollapseNearVerticesTol = other.CollapseNearVerticesTol;
        }

        public void fromXML(XObjectElement xMeshSettings, XDocumentWithMetadata xDoc)
        {
            // There is no version check: both fields are read with the current values as defaults.
            this.CollapseNearVertices = xMeshSettings.Item("CollapseNearVertices", this.CollapseNearVertices);
            this.CollapseNearVerticesTol = xMeshSettings.Item("CollapseNearVerticesTol", this.CollapseNearVerticesTol);
        }

        public XObjectElement toXML(XObjectElement xMeshSettings, XDocumentWithMetadata xDoc)
        {
            xMeshSettings.Item("CollapseNearVertices", this.CollapseNearVertices);
            xMeshSettings.Item("CollapseNearVerticesTol", this.CollapseNearVerticesTol);
            return xMeshSettings;
        }
        
        #region Serialization Functions
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Reads a bool and then a double, the same order in which toSerialObject writes the
            // fields.
            this.CollapseNearVertices = reader.ReadBoolean();
            this.CollapseNearVerticesTol = reader.ReadDouble();
        }
        public void fromSerialObject(SerialHierarchicalObjectElement shParams,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.CollapseNearVertices = shParams.ReadBoolean();
            this.CollapseNearVerticesTol = shParams.ReadDouble();
        }
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shParams,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The order must stay flag then tolerance to match both fromSerialObject overloads.
            shParams.Write(this.CollapseNearVertices);
            shParams.Write(this.CollapseNearVerticesTol);
            return shParams;
        }
        #endregion
    }
}
