/*
 * Saves projected-load imprint properties to the archive entry named by the key. The document is
 * built in memory first: a header with the root label, version metadata and property count, then
 * WriteBody as a long action that writes each property as a child object on the GUI thread, then
 * the footer. The finished buffer is then copied over the archive entry. Nothing is saved if the
 * project's function library is not an RS3FunctionLibrary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace RS3
{
    public class ProjectedLoadImprintPropertiesWriter
    {
        private readonly string _key;
        private readonly RS3Project _project;
        private LORRAVIA.SerialHierarchicalDocumentWithMetadata _shDoc;
        private LORRAVIA.SerialHierarchicalObjectElement _shRootObject;
        private LORRAVIA.SerialHierarchicalObjectElement _shCurrentNodeObject;
        private LORRAVIA.IO.Archiver _archive;

        /// <summary>
        /// The root label that the reader passes to beginLoad; both sides must use the same text.
        /// </summary>
        public const string Rs3ModelLoadImprintPropsFileRootLabel = "RS3_MODEL_LOAD_IMPRINT_PROPS";
        public ProjectedLoadImprintPropertiesWriter(RS3Project project, string key)
        {
            _project = project;
            _key = key;
        }

        public void SaveProperties(LORRAVIA.IO.Archiver archive)
        {
            _archive = archive;
            if (!(_project.GetFunctionLibrary() is RS3FunctionLibrary))
            {
                return;
            }

            // Buffering means the archive entry is opened only once the document is complete.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                SavePropertiesContents(memoryStream);

                using (Stream str = archive.serialize_overwrite(_key))
                {
                    // Writing leaves the buffer positioned at its end, so it is rewound before the
                    // copy.
                    memoryStream.Position = 0;
                    memoryStream.CopyTo(str);
                }
            }
        }

        private void SavePropertiesContents(Stream stream)
        {
            WriteHeader(stream);

            _project.LongActionHandler.SetupLongAction("Writing projected load imprint properties", true, false, null);
            _project.LongActionHandler.DoLongAction(WriteBody, null);
            _project.LongActionHandler.KeepAlive(1000);

            // Runs after the long action so that endSave follows every child object.
            WriteFooter();
        }

        private void WriteBody(object sender, DoWorkEventArgs e)
        {
            LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            // With no background worker, the body is skipped even though the header count has
            // already been written.
            bw?.LongActionHandler.ExecOnGUI(new Action(
                () =>
                {
                    List<LoadImprintProperty> properties = _project.PropertyFunctions.LoadImprintProperties;
                    // With no properties, the method returns without reporting 100 or setting
                    // bw.Result.
                    if (properties == null || !properties.Any())
                    {
                        return;
                    }

                    for (int i = 0; i < properties.Count; i++)
                    {
                        LoadImprintProperty property = properties[i];
                        // Each property gets its own child object tagged with its UID; every
                        // beginWriteNewObject is paired with endWriteNewObject.
                        _shCurrentNodeObject = _shRootObject.beginWriteNewObject(property.UID);
                        WriteProperty(property);
                        bw.LongActionHandler.KeepAlive(1000);
                        _shCurrentNodeObject = null;
                        _shRootObject.endWriteNewObject();

                        if (sw.ElapsedMilliseconds > 100)
                        {
                            int progress = Math.Max(1, (int)(100.0 * i / properties.Count));
                            bw.ReportProgress(progress);
                            sw.Restart();
                        }

                        bw.LongActionHandler.KeepAlive(1000);
                    }


                    bw.ReportProgress(100);
                    bw.Result = true;
                }));
        }

        /// <summary>
        /// The field order must match TryReadProperty. The BC parameters are written only when they
        /// are non-null.
        /// </summary>
        private void WriteProperty(LoadImprintProperty property)
        {
            if (property == null)
            {
                return;
            }

            _shCurrentNodeObject.Write(property.UID);

            property.BCParameters?.Write(_shCurrentNodeObject);
            _shCurrentNodeObject.Write(property.LoadConditions.ID);
            _shCurrentNodeObject.Write(property.Duration.InstallationStage.UID);
            _shCurrentNodeObject.Write(property.Duration.RemovalStage.UID);

            _shCurrentNodeObject.Write(property.IsAdded);
            _shCurrentNodeObject.Write(property.IsToleranceDefined);
            _shCurrentNodeObject.Write(property.ProjectionTolerance);
            _shCurrentNodeObject.Write(property.PickedGeometryNode.UID);
        }

        private void WriteHeader(Stream stream)
        {
            _shDoc = new LORRAVIA.SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginSave(stream, Rs3ModelLoadImprintPropsFileRootLabel, out string _);
            _shDoc.addVersionMetadata("RS3_LOAD_IMPRINT_PROPS_VERSION_LABEL", 1.0, "F3");
            // The count is written straight after the version metadata, where the reader reads it
            // as an Int32.
            _shRootObject.Write(_project.PropertyFunctions.LoadImprintProperties.Count);
        }

        private void WriteFooter()
        {
            _shDoc.endSave(true);
        }
    }
}
