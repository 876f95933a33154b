/*
 * Loads projected-load imprint properties for a project from the archive entry named by the key.
 * If that entry is missing, properties are built instead from the projected load nodes in the
 * geometry graph. Otherwise the header is opened and a property count read, then ReadBody runs as
 * a long action. ReadBody reads each property on the GUI thread and resolves its load conditions,
 * stages and geometry node by UID through dictionaries built in the constructor. The read
 * properties are added to the function library only if every property resolves and the last child
 * object is fully consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using LORRAVIA.IO;

namespace RS3
{
    public class ProjectedLoadImprintPropertiesReader
    {
        /// <summary>
        /// Carries the property count to ReadBody through DoWorkEventArgs.Argument; the default of
        /// 1 is replaced by the count read from the stream.
        /// </summary>
        private class PropertiesReadArgs
        {
            public int numProperties = 1;
        }

        private readonly RS3Project _proj;
        private readonly string _key;
        /// <summary>
        /// Set by ReadHeader and needed by every later read; _shCurrentNodeObject points at the
        /// child object of the property being read.
        /// </summary>
        private LORRAVIA.SerialHierarchicalDocumentWithMetadata _shDoc;
        private LORRAVIA.SerialHierarchicalObjectElement _shRootObject;
        private LORRAVIA.SerialHierarchicalObjectElement _shCurrentNodeObject;
        private readonly Dictionary<string, RS3LoadConditions> _loadConditionsByUID;
        private readonly Dictionary<string, LORRAVIA.Stage> _stagesByUID;
        private const bool DEFAULT_IS_TOLERANCE_DEFINED = false;
        private const double DEFAULT_TOLERANCE = 0.0;

        public ProjectedLoadImprintPropertiesReader(RS3Project proj, string key)
        {
            _proj = proj;
            _key = key;
            // ToDictionary throws on duplicate keys, so stage UIDs and load-condition IDs must be
            // unique. The added "AFTER_LAST" key lets a stored removal stage resolve to
            // Stage.AFTER_LAST.
            _stagesByUID = proj.Stages.ToDictionary(s => s.UID, s => s);
            _stagesByUID.Add("AFTER_LAST", LORRAVIA.Stage.AFTER_LAST);
            _loadConditionsByUID = proj.PropertyLibrary.OfType<RS3LoadConditions>().ToDictionary(lc => lc.ID, lc => lc);
        }

        /// <summary>
        /// log stays empty on success and on the fallback path when the archive has no entry for
        /// the key.
        /// </summary>
        public void LoadProperties(Archiver archive, out string log)
        {
            log = string.Empty;
            if (!archive.file_exists(_key))
            {
                LoadPropertiesFromLoadOperationNodes();
                return;
            }

            using (Stream str = archive.deserialize(_key))
            {
                // ReadHeader must run before SetUpLongActionAndRead, because the root object it
                // opens is read there.
                if (!LoadPropertiesContents(str))
                {
                    log = "Failed to read projected load properties";
                }
            }
        }

        private bool LoadPropertiesContents(Stream stream)
        {
            ReadHeader(stream);

            // The log from SetUpLongActionAndRead is discarded; LoadProperties sets its own
            // message when this returns false.
            return SetUpLongActionAndRead(ReadBody, out _);
        }

        private void ReadHeader(Stream stream)
        {
            _shDoc = new LORRAVIA.SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginLoad(stream, "RS3_MODEL_LOAD_IMPRINT_PROPS", out string _);
        }

        private bool SetUpLongActionAndRead(DoWorkEventHandler eventHandler, out string log)
        {
            log = string.Empty;
            _proj.LongActionHandler.SetupLongAction("Writing projected load imprint properties", true, false, null);
            PropertiesReadArgs args = new PropertiesReadArgs();

            // An empty root object means no stored properties and counts as success.
            if (_shRootObject.getIsEndOfObject())
            {
                return true;
            }

            _shDoc.getVersionMetadata("RS3_LOAD_IMPRINT_PROPS_VERSION_LABEL");
            // Reads follow the writer's layout: version metadata, then an Int32 property count.
            args.numProperties = _shRootObject.ReadInt32();

            // Any long-action result other than a boolean true counts as failure.
            bool everythingOkay = _proj.LongActionHandler.DoLongAction(eventHandler, args) is bool result && result;
            if (!everythingOkay)
            {
                log = "Could not read projected load imprint properties.";
            }

            _shDoc.endLoad(false);
            return everythingOkay;
        }

        private void ReadBody(object sender, DoWorkEventArgs e)
        {
            LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;
            // With the wrong argument type the method returns without setting bw.Result.
            if (!(e.Argument is PropertiesReadArgs args))
            {
                return;
            }

            Stopwatch sw = new Stopwatch();
            sw.Restart();
            bool everythingOkay = true;

            try
            {
                // An empty root or a function library that is not an RS3FunctionLibrary also
                // returns without setting a result.
                if (_shRootObject.getIsEndOfObject() || !(_proj.GetFunctionLibrary() is RS3FunctionLibrary functionLibrary))
                {
                    return;
                }

                List<LoadImprintProperty> readProjectedLoadImprintProperties = new List<LoadImprintProperty>();

                // Properties are read on the GUI thread through ExecOnGUI. With no background
                // worker, nothing is read.
                bw?.LongActionHandler.ExecOnGUI(new Action(
                    () =>
                    {
                        for (int i = 0; i < args.numProperties; i++)
                        {
                            _shCurrentNodeObject = _shRootObject.ReadObjectElement(null);

                            // Stops at the first property that fails to resolve. Because
                            // properties are only added at the end, none of them are kept.
                            if (!TryReadProperty(out LoadImprintProperty prop))
                            {
                                everythingOkay = false;
                                break;
                            }

                            readProjectedLoadImprintProperties.Add(prop);

                            if (bw != null && sw.ElapsedMilliseconds > 100)
                            {
                                // Progress is throttled to once per 100 ms and is at least 1, e.g.
                                // i = 25 of 200 gives 12.
                                int progress = Math.Max(1, (int)(100.0 * i / args.numProperties));
                                bw.ReportProgress(progress);
                                sw.Restart();
                            }
                        }

                        // The last child object must be fully consumed; leftover fields mark a
                        // layout mismatch.
                        if (!_shCurrentNodeObject.getIsEndOfObject())
                        {
                            everythingOkay = false;
                            sw.Stop();
                        }

                        if (everythingOkay)
                        {
                            functionLibrary.LoadImprintProperties.AddRange(readProjectedLoadImprintProperties);
                        }
                    }));

            }
            catch (Exception)
            {
                // Any exception during reading is reported as failure through bw.Result.
                everythingOkay = false;
            }
            finally
            {
                sw.Stop();
            }

            if (bw == null)
            {
                return;
            }

            bw.ReportProgress(100);
            bw.Result = everythingOkay;
        }

        /// <summary>
        /// Fields are read in this order: a string, BC parameters, load-condition id, install stage
        /// UID, removal stage UID, isAdded, tolerance flag, tolerance, geometry node UID. Returns
        /// false at the first reference that doesn't resolve, leaving prop at its default.
        /// </summary>
        private bool TryReadProperty(out LoadImprintProperty prop)
        {
            prop = default;

            string name = _shCurrentNodeObject.ReadString();
            LORRAVIA.BCApplicationWizardParameters bc_params = new LORRAVIA.BCApplicationWizardParameters();
            bc_params.Read(_shCurrentNodeObject);

            RS3LoadConditions loadConditions = GetLoadConditionByID(_shCurrentNodeObject.ReadString());
            if (loadConditions == null)
            {
                return false;
            }

            string installStageUID = _shCurrentNodeObject.ReadString();
            string removalStageUID = _shCurrentNodeObject.ReadString();
            if (!TryCreateDuration(installStageUID, removalStageUID, out LORRAVIA.BoundaryApplicationDuration duration))
            {
                return false;
            }

            bool isAdded = _shCurrentNodeObject.ReadBoolean();
            bool isToleranceDefined = _shCurrentNodeObject.ReadBoolean();
            double tolerance = _shCurrentNodeObject.ReadDouble();

            string geometryNodeUID = _shCurrentNodeObject.ReadString();
            if (!(_proj.GeomGraph.getNodeFromID(geometryNodeUID) is LORRAVIA.GeometryNode pickedGeometryNode))
            {
                return false;
            }

            prop = new LoadImprintProperty(pickedGeometryNode, isToleranceDefined, tolerance, bc_params, loadConditions, duration, isAdded, name);

            return true;
        }

        private RS3LoadConditions GetLoadConditionByID(string loadConditionUID)
        {
            return _loadConditionsByUID.TryGetValue(loadConditionUID, out RS3LoadConditions loadConditions) ? loadConditions : null;
        }

        /// <summary>
        /// Both stage UIDs must resolve, or duration stays null.
        /// </summary>
        private bool TryCreateDuration(string installStageUID, string removalStageUID, out LORRAVIA.BoundaryApplicationDuration duration)
        {
            duration = null;
            if (_stagesByUID.TryGetValue(installStageUID, out LORRAVIA.Stage installStage) && _stagesByUID.TryGetValue(removalStageUID, out LORRAVIA.Stage removalStage))
            {
                duration = new LORRAVIA.BoundaryApplicationDuration(installStage, removalStage);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fallback for archives without this entry; with no projected load nodes, nothing is
        /// added.
        /// </summary>
        private void LoadPropertiesFromLoadOperationNodes()
        {
            var projectedLoadNodes = _proj.GeomGraph.Nodes.OfType<LORRAVIA.LoadGeometryNode>().Where(ln => ln.IsProjectedLoad());
            if (LORRAVIA.CollectionUtil.Empty(projectedLoadNodes))
            {
                return;
            }

            var properties = projectedLoadNodes.Select(CreateLoadImprintPropertyFromLoadOperationNode);
            _proj.PropertyFunctions.LoadImprintProperties.AddRange(properties);
        }

        private static LoadImprintProperty CreateLoadImprintPropertyFromLoadOperationNode(LORRAVIA.LoadGeometryNode loadNode)
        {
            // The first external or external piece is used as the geometry node for the load imprint
            LORRAVIA.LoadOperationNode lopNode = loadNode.ParentOperation as LORRAVIA.LoadOperationNode;
            // Without a LoadOperationNode parent, every ?. yields null, so the property gets null
            // geometry, parameters, conditions and duration.
            LORRAVIA.GeometryNode pickedGeometryNode = lopNode?.Parents.OfType<LORRAVIA.GeometryNode>().FirstOrDefault(n => LORRAVIA.CAD3DGraph.GetIsExternal(n) || LORRAVIA.CAD3DGraph.GetIsExternalPiece(n));

            // Built with the tolerance off at 0.0, marked as added and with no name.
            return new LoadImprintProperty(pickedGeometryNode,
                                           isToleranceDefined: false,
                                           0.0,
                                           lopNode?.bc_application_parameters,
                                           lopNode?.AppliedProperty as RS3LoadConditions,
                                           lopNode?.Duration,
                                           true,
                                           null
                                           );
        }
    }
}
