using System;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;
using AnalysisSettings = global::Slide3.AnalysisSettings;
using IntersliceFunctionNames = global::Slide3.IntersliceFunctionNames;
using PersisterConstants = global::Slide3.PersisterConstants;
using SlideAnalysisTypes = global::Slide3.SlideAnalysisTypes;
using SlideBoltApplicationProperties = global::Slide3.SlideBoltApplicationProperties;
using SlideNodeWriter = global::Slide3.SlideNodeWriter;

namespace Tests.Slide3
{
    /// <summary>
    /// What of saving and opening a 030 project runs without WPF. SlideProject (and with it
    /// FileIOV2.load/save_overwrite, Persister.SaveNonGeometricData/ReadNonGeometricData),
    /// CAD3DGraph (which SlideNodeWriter and SlideNodeReader go through) and every PropertyData
    /// (materials, bolts, tension cracks...) hold WPF fields or bases and cannot be loaded under
    /// Mono; nor can the settings that store an enum by its file label (SurfaceOptions,
    /// GroundwaterSettings, StatisticsSettings, GeneralizedAnisotropicAdvancedOptions...), which
    /// goes through EnumViewConverter, an IValueConverter of PresentationFramework. Tested here:
    /// the "project" entry as Persister lays it out (its version metadata, the stages and the
    /// analysis settings, under the element names the persister reads them by) saved to a stream
    /// and opened again as FileIOV2.load opens it; and the payload SlideNodeWriter writes for a
    /// bolt operation node, read back the way SlideNodeReader reads it, for the current bolt
    /// format and older ones.
    /// </summary>
    public class Slide3ProjectFileTests
    {
        private static XObjectElement SaveAndOpen(XDocumentWithMetadata document, XObjectElement project, out XDocumentWithMetadata opened)
        {
            var stream = new MemoryStream();
            Assert.True(document.Save(stream, project, out string saveLog), saveLog);

            opened = new XDocumentWithMetadata();
            XObjectElement read = opened.Load(new MemoryStream(stream.ToArray()), out string loadLog);
            Assert.True(read != null, loadLog);
            return read;
        }

        /// <summary>
        /// The stage and the analysis settings come back as saved: the methods switched on, the
        /// interslice function, the gravity vector and symmetry points (stored by coordinate) and
        /// the nested data output filters. An element of an older file that lacks an item leaves
        /// that item at its default.
        /// </summary>
        [Fact]
        public void ProjectEntry_StageAndAnalysisSettingsSurviveSaveAndOpen()
        {
            var units = new LORRAVIA.Units();
            var stage = new Stage("Stage 1");
            var analysis = new AnalysisSettings(units)
            {
                is_janbu = false,
                is_gle = true,
                intersliceFunctionType = IntersliceFunctionNames.CONSTANT,
                GravityDirection = new Vector3D(0, 0.5, -1),
                is_symmetric_model = true,
                symmetry_point2 = new Point3D(10, 20, 30),
            };
            analysis.min_data_output.FS_below = 1.2;
            analysis.max_data_output.output_data = true;

            var document = new XDocumentWithMetadata();
            document.addVersionMetadata(PersisterConstants.SLIDE_FILE_VERSION_LABEL, PersisterConstants.SLIDE_FILE_VERSION);
            var project = new XObjectElement("SlideProject", typeof(object));
            var stages = new XObjectElement("Stages", typeof(object));
            stages.Add(stage.toXML(new XObjectElement("Stage", typeof(Stage)), document));
            project.Add(stages);
            project.Add(analysis.toXML(new XObjectElement("AnalysisSettings", typeof(AnalysisSettings)), document));

            XObjectElement read = SaveAndOpen(document, project, out XDocumentWithMetadata opened);

            Assert.Equal(3.0, opened.getVersionMetadata(PersisterConstants.SLIDE_FILE_VERSION_LABEL));

            var readStage = new Stage("");
            readStage.fromXML(read.ObjectElement("Stages").ObjectElements().Single(), opened);
            Assert.Equal(stage.UID, readStage.UID);
            Assert.Equal("Stage 1", readStage.Name);

            var readAnalysis = new AnalysisSettings(units);
            readAnalysis.fromXML(read.ObjectElement("AnalysisSettings"), opened);
            Assert.Equal(new[] { SlideAnalysisTypes.Bishop_Simplified, SlideAnalysisTypes.Gle_Morgenstern_Price }, readAnalysis.GetInUseAnalysisTypes().ToArray());
            Assert.Equal(IntersliceFunctionNames.CONSTANT, readAnalysis.intersliceFunctionType);
            Assert.Equal(new[] { 0, 0.5, -1 }, new[] { readAnalysis.GravityDirection.X, readAnalysis.GravityDirection.Y, readAnalysis.GravityDirection.Z });
            Assert.True(readAnalysis.is_symmetric_model);
            Assert.Equal(new[] { 10.0, 20, 30 }, new[] { readAnalysis.symmetry_point2.X, readAnalysis.symmetry_point2.Y, readAnalysis.symmetry_point2.Z });
            Assert.Equal(1.2, readAnalysis.min_data_output.FS_below);
            Assert.True(readAnalysis.min_data_output.output_data);
            Assert.True(readAnalysis.max_data_output.output_data);

            // An older file's settings element without these items.
            var older = new AnalysisSettings(units);
            older.fromXML(new XObjectElement(new System.Xml.Linq.XElement("AnalysisSettings")), opened);
            Assert.Equal(new[] { SlideAnalysisTypes.Bishop_Simplified, SlideAnalysisTypes.Janbu_Simplified }, older.GetInUseAnalysisTypes().ToArray());
            Assert.Equal(IntersliceFunctionNames.HALF_SINE, older.intersliceFunctionType);
            Assert.Equal(-1, older.GravityDirection.Z);
        }

        private const string BoltVersionLabel = "RFC_BOLT_VERSION_LABEL";
        private const string NextField = "next field";

        /// <summary>
        /// The node object SlideNodeWriter writes for a bolt operation: the bolt format version in
        /// the metadata, the application properties, then the node's further data (a stand-in
        /// string here, to show where reading goes on from).
        /// </summary>
        private static byte[] WriteBoltNode(BoltApplicationProperties props, double? boltVersion)
        {
            var document = new SerialHierarchicalDocumentWithMetadata();
            var stream = new MemoryStream();
            SerialHierarchicalObjectElement root = document.beginSave(stream, SlideNodeWriter.SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL, out _);
            SerialHierarchicalObjectElement node = root.beginWriteNewObject("BoltOperationNode");
            if (boltVersion.HasValue)
                document.addVersionMetadata(BoltVersionLabel, boltVersion.Value, "F3");
            props.toSerialObject(node, document);
            node.Write(NextField);
            root.endWriteNewObject();
            document.endSave(true);
            return stream.ToArray();
        }

        /// <summary>
        /// SlideNodeReader.LoadBoltOperationNode's start: the properties, then the node's further
        /// data.
        /// </summary>
        private static SlideBoltApplicationProperties ReadBoltNode(byte[] file, out string next)
        {
            var document = new SerialHierarchicalDocumentWithMetadata();
            SerialHierarchicalObjectElement root = document.beginLoad(new MemoryStream(file), SlideNodeWriter.SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL, out string log);
            Assert.True(root != null, log);
            SerialHierarchicalObjectElement node = root.ReadObjectElement();
            Assert.Equal("BoltOperationNode", node.Label);
            var props = new SlideBoltApplicationProperties();
            props.fromSerialObject(node, document);
            next = node.ReadString();
            document.endLoad();
            return props;
        }

        /// <summary>
        /// The bolt placement and the slope fields (pile rotation, anchored geosynthetic edges)
        /// come back; a file of a bolt format before 1.002 has only the placement, so the slope
        /// fields keep their defaults and the rest of the node is read from the right place.
        /// </summary>
        [Fact]
        public void BoltOperationPayload_ReadsBack_AndOlderFormatsKeepTheSlopeDefaults()
        {
            var path = new LinearPath(new Point3D(0, 0, 10), new Point3D(5, 0, 8));
            var props = new SlideBoltApplicationProperties
            {
                Trend = 135,
                Plunge = 20,
                Length = 12,
                IsPattern = true,
                HorizontalSpacing = 2.5,
                PrimaryPath = path,
                RSPileRotation = 30,
                GeoTextAnchoredSeg2 = true,
                GeoTextAnchoredSeg4 = true,
            };

            SlideBoltApplicationProperties read = ReadBoltNode(WriteBoltNode(props, SlideBoltApplicationProperties.SLIDE_BOLT_APP_PROPS_VERSION), out string next);

            Assert.Equal(NextField, next);
            Assert.Equal(new[] { 135.0, 20, 12, 2.5 }, new[] { read.Trend, read.Plunge, read.Length, read.HorizontalSpacing });
            Assert.True(read.IsPattern);
            Assert.Equal(path.Vertices.Select(p => p.Z).ToArray(), read.PrimaryPath.Vertices.Select(p => p.Z).ToArray());
            Assert.Equal(30, read.RSPileRotation);
            Assert.Equal(new[] { false, true, false, true }, new[] { read.GeoTextAnchoredSeg1, read.GeoTextAnchoredSeg2, read.GeoTextAnchoredSeg3, read.GeoTextAnchoredSeg4 });

            // A 1.001 file (and one without a bolt version) was written with the placement only.
            var placement = new BoltApplicationProperties { Trend = 90, Length = 6 };
            foreach (double? version in new double?[] { 1.001, null })
            {
                read = ReadBoltNode(WriteBoltNode(placement, version), out next);

                Assert.Equal(NextField, next);
                Assert.Equal(new[] { 90.0, 6 }, new[] { read.Trend, read.Length });
                Assert.Equal(0, read.RSPileRotation);
                Assert.False(read.GeoTextAnchoredSeg2);
            }
        }
    }
}
