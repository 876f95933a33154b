using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Functions for writing CM2 settings data to an RFC serial hierarchical document
    /// </summary>
    static class CM2SettingsFileIO
    {

        /// <summary>
        /// Write remesh settings data to a serial hierarchical object element
        /// </summary>
        /// <param name="settings">the remesh settings to write</param>
        /// <param name="shObject">the serial hierarchical object element to write the remesh settings to</param>
        public static LORRAVIA.SerialHierarchicalObjectElement WriteRemeshSettings(CM2Util.RemeshSettings settings, LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Fields are written positionally with no labels, so this order must match
            // ReadRemeshSettings exactly; reordering or inserting a field shifts every later read.
            shObject.WriteEnum(settings.M);
            shObject.WriteEnum(settings.FP);
            shObject.Write(settings.Run);
            shObject.Write(settings.AutoResolution);
            shObject.Write(settings.RelativeResolution);
            shObject.WriteEnum(settings.LengthType);
            shObject.Write(settings.MinH);
            shObject.Write(settings.MaxH);
            shObject.Write(settings.FullRemesh);
            shObject.Write(settings.RemeshDegenerate);
            shObject.Write(settings.RemeshPathological);
            shObject.Write(settings.DepthOfNeighbour);
            shObject.Write(settings.AutoEdgeConstraints);
            shObject.Write(settings.StrictEdgeConstraints);
            shObject.Write(settings.PatchAngleTol);
            shObject.Write(settings.Retry);

            // v 1.002
            shObject.Write(settings.AutoFaceConstraints);
            shObject.Write(settings.AutoVertConstraints);

            return shObject;
        }

        /// <summary>
        /// Read remesh settings from a serial hierarchical object element
        /// </summary>
        /// <param name="shObject">the serial hierarchical object element to read the remesh settings from</param>
        public static CM2Util.RemeshSettings ReadRemeshSettings(LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Fields not present in the file keep the defaults set by this constructor, which
            // matters for the version-gated fields below.
            CM2Util.RemeshSettings rset = new CM2Util.RemeshSettings();

            // Reads must follow the exact order and types used by WriteRemeshSettings, for example
            // DepthOfNeighbour as Int32 and PatchAngleTol as double.
            rset.M = shObject.ReadEnum<CM2Util.RemeshSettings.Mode>();
            rset.FP = shObject.ReadEnum<CM2Util.RemeshSettings.FeaturePreservation>();
            rset.Run = shObject.ReadBoolean();
            rset.AutoResolution = shObject.ReadBoolean();
            rset.RelativeResolution = shObject.ReadDouble();
            rset.LengthType = shObject.ReadEnum<CM2Util.Metric.LengthType>();
            rset.MinH = shObject.ReadDouble();
            rset.MaxH = shObject.ReadDouble();
            rset.FullRemesh = shObject.ReadBoolean();
            rset.RemeshDegenerate = shObject.ReadBoolean();
            rset.RemeshPathological = shObject.ReadBoolean();
            rset.DepthOfNeighbour = shObject.ReadInt32();
            rset.AutoEdgeConstraints = shObject.ReadBoolean();
            rset.StrictEdgeConstraints = shObject.ReadBoolean();
            rset.PatchAngleTol = shObject.ReadDouble();
            rset.Retry = shObject.ReadBoolean();

            // v 1.002
            double file_version = shDoc.getVersionMetadata(CM2Util.PersisterConstants.CM2_SETTINGS_VERSION_LABEL);
            // Files older than CM2_SETTINGS_VERSION (1.002) never wrote these two booleans, so
            // reading them there would consume bytes belonging to whatever follows this object.
            if (CM2Util.PersisterConstants.CM2_SETTINGS_VERSION <= file_version)
            {
                rset.AutoFaceConstraints = shObject.ReadBoolean();
                rset.AutoVertConstraints = shObject.ReadBoolean();
            }

            return rset;
        }

        /// <summary>
        /// Write intersect settings data to a serial hierarchical object element
        /// </summary>
        /// <param name="settings">the intersect settings to write</param>
        /// <param name="shObject">the serial hierarchical object element to write the intersect settings to</param>
        public static LORRAVIA.SerialHierarchicalObjectElement WriteIntersectSettings(CM2Util.IntersectSettings settings, LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The order here must match the reads in ReadIntersectSettings.
            shObject.WriteEnum(settings.ToleranceOption);
            shObject.Write(settings.Run);
            shObject.Write(settings.Tol);
            shObject.Write(settings.MinTol);
            shObject.Write(settings.MaxTol);
            shObject.Write(settings.MaxIterations);
            shObject.Write(settings.DiscardUnresolved);
            shObject.Write(settings.RequireSomeIntersection);

            return shObject;
        }

        /// <summary>
        /// Read intersect settings from a serial hierarchical object element
        /// </summary>
        /// <param name="shObject">the serial hierarchical object element to read the intersect settings from</param>
        public static CM2Util.IntersectSettings ReadIntersectSettings(LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The reads below happen in the same sequence as the writes; the Once mode passed to
            // the constructor is not stored in the file. Tol is stored before MinTol and MaxTol, so
            // it is held until the stored limits are set and then clamped against them.
            var settings = new CM2Util.IntersectSettings(CM2Util.IntersectSettings.Mode.Once)
            {
                ToleranceOption = shObject.ReadEnum<CM2Util.IntersectSettings.ToleranceOptions>(),
                Run = shObject.ReadBoolean()
            };
            double tol = shObject.ReadDouble();
            settings.MinTol = shObject.ReadDouble();
            settings.MaxTol = shObject.ReadDouble();
            settings.Tol = tol;
            settings.MaxIterations = shObject.ReadInt32();
            settings.DiscardUnresolved = shObject.ReadBoolean();
            settings.RequireSomeIntersection = shObject.ReadBoolean();
            return settings;
        }

        /// <summary>
        /// Write tetra settings data to a serial hierarchical object element
        /// </summary>
        /// <param name="settings">the tetra settings to write</param>
        /// <param name="shObject">the serial hierarchical object element to write the tetra settings to</param>
        public static LORRAVIA.SerialHierarchicalObjectElement WriteTetraSettings(CM2Util.TetraSettings settings, LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // This order must match ReadTetraSettings; OptimLevel is read back as UInt32, so its
            // written type must stay unsigned.
            shObject.Write(settings.Run);
            shObject.Write(settings.Strict);
            shObject.Write(settings.SubDomainForcing);
            shObject.Write(settings.OptimLevel);
            shObject.Write(settings.MaxGradation);
            shObject.Write(settings.ShapeQualityWeight);
            shObject.Write(settings.SortVolByDomain);

            // v 1.002
            shObject.Write(settings.LengthUpperBound);
            shObject.Write(settings.TetQualityThreshold);

            return shObject;
        }

        /// <summary>
        /// Read tetra settings from a serial hierarchical object element
        /// </summary>
        /// <param name="shObject">the serial hierarchical object element to read the tetra settings from</param>
        public static CM2Util.TetraSettings ReadTetraSettings(LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            CM2Util.TetraSettings tset = new CM2Util.TetraSettings();

            tset.Run = shObject.ReadBoolean();
            tset.Strict = shObject.ReadBoolean();
            tset.SubDomainForcing = shObject.ReadInt32();
            tset.OptimLevel = shObject.ReadUInt32();
            tset.MaxGradation = shObject.ReadDouble();
            tset.ShapeQualityWeight = shObject.ReadDouble();
            tset.SortVolByDomain = shObject.ReadBoolean();

            // v 1.002
            double file_version = shDoc.getVersionMetadata("CM2_SETTINGS_VERSION_LABEL");
            // The version is looked up by a literal label and any version above 1.0 is treated as
            // having the 1.002 fields, whereas ReadRemeshSettings uses
            // CM2Util.PersisterConstants.CM2_SETTINGS_VERSION_LABEL and a named threshold; both gates must stay consistent
            // with what the writers emit.
            if (1.0 < file_version)
            {
                tset.LengthUpperBound = shObject.ReadDouble();
                tset.TetQualityThreshold = shObject.ReadDouble();
            }

            return tset;
        }

        /// <summary>
        /// Write partition settings data to a serial hierarchical object element
        /// </summary>
        /// <param name="settings">the partition settings to write</param>
        /// <param name="shObject">the serial hierarchical object element to write the partition settings to</param>
        public static LORRAVIA.SerialHierarchicalObjectElement WritePartitionSettings(CM2Util.VolumeSkin.PartitionSettings settings, LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Layout is the size, then for each of ISet, RSet and TSet either the null marker
            // string or its label followed by a nested object; ReadPartitionSettings depends on
            // this exact sequence.
            shObject.Write(settings.SizeOfPartitionSpace);

            if (settings.ISet == null)
            {
                // This marker string stands for a null sub-setting, and the reader compares
                // against it character for character, so it must stay identical in both methods.
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write("ISet");
                // The nested object name must match the name passed to ReadObjectElement in
                // ReadPartitionSettings.
                LORRAVIA.SerialHierarchicalObjectElement intersectShObject = shObject.beginWriteNewObject("ISet");
                WriteIntersectSettings(settings.ISet, intersectShObject, shDoc);
                shObject.endWriteNewObject();
            }

            if (settings.RSet == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write("RSet");
                LORRAVIA.SerialHierarchicalObjectElement remeshShObject = shObject.beginWriteNewObject("RSet");
                WriteRemeshSettings(settings.RSet, remeshShObject, shDoc);
                shObject.endWriteNewObject();
            }

            if (settings.TSet == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write("TSet");
                LORRAVIA.SerialHierarchicalObjectElement tetraShObject = shObject.beginWriteNewObject("TSet");
                WriteTetraSettings(settings.TSet, tetraShObject, shDoc);
                shObject.endWriteNewObject();
            }

            return shObject;
        }

        /// <summary>
        /// Read partition settings from a serial hierarchical object element
        /// </summary>
        /// <param name="shObject">the serial hierarchical object element to read the partition settings from</param>
        public static CM2Util.VolumeSkin.PartitionSettings ReadPartitionSettings(LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Read partition volume size
            double sizeOfPartitionSpace = shObject.ReadDouble();

            // Any label other than the null marker is taken to mean a nested ISet object follows;
            // the label text itself is not checked.
            string isetLabel = shObject.ReadString();
            CM2Util.IntersectSettings ise = null;
            if (isetLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                ise = null;
            }
            else
            {
                // This instance is overwritten immediately by the read result on the next line.
                ise = new CM2Util.IntersectSettings(CM2Util.IntersectSettings.Mode.Once);
                ise = ReadIntersectSettings(shObject.ReadObjectElement("ISet"), shDoc);
            }

            string rsetLabel = shObject.ReadString();
            CM2Util.RemeshSettings rse = null;
            if (rsetLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                rse = null;
            }
            else
            {
                rse = new CM2Util.RemeshSettings();
                rse = ReadRemeshSettings(shObject.ReadObjectElement("RSet"), shDoc);
            }

            string tsetLabel = shObject.ReadString();
            CM2Util.TetraSettings tse = null;
            if (tsetLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                tse = null;
            }
            else
            {
                tse = new CM2Util.TetraSettings();
                tse = ReadTetraSettings(shObject.ReadObjectElement("TSet"), shDoc);
            }

            // Quality is always Custom on load, because the quality value is stored separately
            // through WritePartitionSettingsQuality; interrupt is always disabled.
            return new CM2Util.VolumeSkin.PartitionSettings(CM2Util.VolumeSkin.PartitionSettings.Quality.Custom, ise, rse, tse, false)
            {
                SizeOfPartitionSpace = sizeOfPartitionSpace
            };
        }

        /// <summary>
        /// Write a partition settings quality value to a serial hierarchical object element
        /// </summary>
        /// <param name="quality">the partition quality value to write</param>
        /// <param name="shObject">the serial hierarchical object element to write the partition quality to</param>
        public static void WritePartitionSettingsQuality(CM2Util.VolumeSkin.PartitionSettings.Quality quality, LORRAVIA.SerialHierarchicalObjectElement shObject)
        {
            // The enum is written through WriteEnum, so renaming members or changing their values
            // can affect existing files.
            shObject.WriteEnum(quality);
        }

        /// <summary>
        /// Read a partition settings quality value from a serial hierarchical object element
        /// </summary>
        /// <param name="shObject">the serial hierarchical object element to read the partition quality from</param>
        public static CM2Util.VolumeSkin.PartitionSettings.Quality ReadPartitionSettingsQuality(LORRAVIA.SerialHierarchicalObjectElement shObject)
        {
            return shObject.ReadEnum<CM2Util.VolumeSkin.PartitionSettings.Quality>();
        }

        #region Settings File Partition Settings Serialization Enums
        /// <summary>
        /// These private enums carry file labels for the settings file format; they are separate
        /// from the CM2Util enums that the read and write methods actually use.
        /// </summary>
        private enum RemeshMode
        {
            [DescriptionWithFileLabel("Full", "Full")]
            Full = 0,
            [DescriptionWithFileLabel("Partial", "Partial")]
            Partial = 1,
            [DescriptionWithFileLabel("Custom", "Custom")]
            Custom = 2,
        }
        private enum RemeshFeaturePreservation
        {
            [DescriptionWithFileLabel("High", "High")]
            High = 0,
            [DescriptionWithFileLabel("Medium", "Medium")]
            Medium = 1,
            [DescriptionWithFileLabel("Low", "Low")]
            Low = 2,
        }
        private enum IntersectMode
        {
            [DescriptionWithFileLabel("Once", "Once")]
            Once = 0,
            [DescriptionWithFileLabel("Multi-Iterations", "MultiIterations")]
            MultiIterations = 1,
        }
        private enum IntersectToleranceOptions
        {
            [DescriptionWithFileLabel("High", "High")]
            High = 0,
            [DescriptionWithFileLabel("Medium", "Medium")]
            Medium = 1,
            [DescriptionWithFileLabel("Low", "Low")]
            Low = 2,
            [DescriptionWithFileLabel("Custom", "Custom")]
            Custom = 3,
        }
        private enum PartitionQuality
        {
            [DescriptionWithFileLabel("Default", "Default")]
            Default = 0,
            [DescriptionWithFileLabel("Low", "Low")]
            Low = 1,
            [DescriptionWithFileLabel("High", "High")]
            High = 2,
            [DescriptionWithFileLabel("Custom", "Custom")]
            Custom = 3,
        }
        private enum MetricLengthType
        {
            [DescriptionWithFileLabel("Min", "Min")]
            Min = 0,
            [DescriptionWithFileLabel("Max", "Max")]
            Max = 1,
            [DescriptionWithFileLabel("Avg", "Avg")]
            Avg = 2,
        }
        #endregion
    }
}
