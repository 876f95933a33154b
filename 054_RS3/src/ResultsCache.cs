using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using Alphaleonis.Win32.Filesystem;

namespace RS3
{
    /// <summary>
    /// Cache of the analysis results of one project: the results read per stage and per SRF step,
    /// the results meta data of each material, and the mesh entities (node locations, support
    /// element layouts) that the results are laid out on.
    /// </summary>
    public class ResultsCache : PropertyChangedRaiser
    {
        public ResultsCache(RS3Project proj)
        {
            Project = proj;

            _solidsResultsMetaData = new ResultsSolidsMetaData(this);
            _linersResultsMetaData = new ResultsLinersMetaData(this);
            _jointsResultsMetaData = new ResultsJointsMetaData(this);
            _boltsResultsMetaData = new ResultsBoltsMetaData(this);
            _beamsForepolesPilesResultsMetaData = new ResultsBeamsForepolesPilesMetaData(this);

            _stagedResults = new Dictionary<Stage, ResultsForStage>();

            // The NONE slot is always present at index 0, so SRF steps read from the results
            // folder are numbered from 1, as their results file names are.
            _srfValues = new List<SRFValue>() { SRFValue.SRFNONE };
            _srfValueToIndex = new Dictionary<SRFValue, int>() { { SRFValue.SRFNONE, 0 } };
            _srfResults = new SortedDictionary<SRFValue, ResultsForStage>(new SRFValueComparer(_srfValueToIndex));

            ResultsMetaDataRead = false;
        }

        public RS3Project Project { get; private set; }

        #region Results Files

        /// <summary>
        /// Project path without its extension, e.g. "C:\p\model.rs3v3" gives "C:\p\model". The
        /// results folder and all result, log and CRC file names are built from it.
        /// </summary>
        public string BaseFileName
        {
            get
            {
                return Path.GetDirectoryName(Project.Location) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(Project.Location);
            }
        }

        /// <summary>
        /// Gets whether the results meta data (the SRF steps) has been read.
        /// </summary>
        public bool ResultsMetaDataRead { get; private set; }

        /// <summary>
        /// Reads the engine CRC file as decimal text. Any failure, a missing file or unparsable
        /// text, gives uint.MaxValue, which counts as not available.
        /// </summary>
        private uint getEngineCRC()
        {
            uint crc = 0;
            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(Results.getEngineCRCFilename(BaseFileName), System.IO.FileMode.Open)))
                {
                    crc = Convert.ToUInt32(reader.ReadToEnd());
                }
            }
            catch (Exception)
            {
                return uint.MaxValue;
            }
            return crc;
        }

        /// <summary>
        /// Parses the saved results meta data and tells whether results are available: the CRC
        /// of the compute file and the CRC the engine recorded must both exist, be neither 0 nor
        /// uint.MaxValue, and be equal.
        /// </summary>
        public bool check_results_available()
        {
            string crcFilename = Path.ChangeExtension(Project.Location, PersisterConstants.RS3_COMPUTE_EXTENSION) + ".crc";
            uint computeCRC = 0;
            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(crcFilename, System.IO.FileMode.Open)))
                {
                    computeCRC = Convert.ToUInt32(reader.ReadToEnd());
                }
            }
            catch (Exception) { return false; }

            uint engineCRC = getEngineCRC();
            bool available = computeCRC != 0 && computeCRC != uint.MaxValue && engineCRC != 0 && engineCRC != uint.MaxValue && computeCRC == engineCRC;
            if (available)
            {
                readResultsMetaData();
            }
            return available;
        }

        /// <summary>
        /// Reads the SRF steps of a strength reduction analysis from the interstage SRF log. Each
        /// step is one line holding, in this order, the SRF value, the maximum total displacement
        /// and the convergence flag (non-zero when converged); the line order is the step order,
        /// the first step having index 1. Lines with fewer than three numbers are skipped. No
        /// file leaves only the NONE slot.
        /// </summary>
        private void readResultsMetaData()
        {
            _srfResults.Clear();
            _srfValues.RemoveRange(1, _srfValues.Count - 1);
            _srfValueToIndex.Clear();
            _srfValueToIndex.Add(SRFValue.SRFNONE, 0);

            string srfFilename = Results.getInterstageSrfFilename(BaseFileName);
            if (File.Exists(srfFilename))
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(srfFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        List<double> numbers = new List<double>();
                        foreach (string token in line.Split(new char[] { ' ', '\t', ':', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                            {
                                numbers.Add(number);
                            }
                        }
                        if (numbers.Count < 3)
                        {
                            continue;
                        }
                        SRFValue srf = new SRFValue(numbers[0], numbers[1], numbers[2] != 0.0);
                        // Two steps with the same SRF are one step; the first one is kept.
                        if (!_srfValueToIndex.ContainsKey(srf))
                        {
                            _srfValueToIndex.Add(srf, _srfValues.Count);
                            _srfValues.Add(srf);
                        }
                    }
                }
            }
            ResultsMetaDataRead = true;
        }

        /// <summary>
        /// Deletes the CRC, error and log files and every results file, then the results folder if
        /// it is left empty. Each delete is best effort, so one failure does not stop the rest.
        /// </summary>
        public void invalidate_results_files()
        {
            string results_folder_name = Results.getResultsFolderName(BaseFileName);

            if (Directory.Exists(results_folder_name))
            {
                bool access_posssible = false;
                try
                {
                    // A folder whose access control cannot be read is left alone.
                    Directory.GetAccessControl(results_folder_name);
                    access_posssible = true;
                }
                catch (UnauthorizedAccessException)
                {
                    access_posssible = false;
                }

                if (access_posssible)
                {
                    foreach (string filename in new string[] { Results.getEngineCRCFilename(BaseFileName), Results.getEngineErrorFilename(BaseFileName),
                        Results.getEngineLogFilename(BaseFileName), Results.getInterstageSrfFilename(BaseFileName) })
                    {
                        try
                        {
                            if (File.Exists(filename))
                            {
                                File.Delete(filename);
                            }
                        }
                        catch (Exception) { }
                    }

                    // Results files
                    foreach (string extension in new string[] { PersisterConstants.RS3_RESULTS_EXTENSION, PersisterConstants.RS3_DYNAMIC_RESULTS_EXTENSION })
                    {
                        IEnumerable<string> resultFileNames = null;
                        try
                        {
                            resultFileNames = Directory.EnumerateFiles(results_folder_name, "*." + extension, DirectoryEnumerationOptions.Files).ToList();
                        }
                        catch (Exception) { resultFileNames = null; }
                        if (resultFileNames != null)
                        {
                            foreach (var toDelete in resultFileNames)
                            {
                                try
                                {
                                    if (File.Exists(toDelete))
                                    {
                                        File.Delete(toDelete);
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }

                    // Delete the folder too if it's empty
                    try
                    {
                        if (!(Directory.EnumerateFiles(results_folder_name, DirectoryEnumerationOptions.FilesAndFolders)).Any())
                        {
                            Directory.Delete(results_folder_name);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        #endregion

        #region Staged and SRF Results

        /// <summary>
        /// Results read per stage, in the order they were read.
        /// </summary>
        public IReadOnlyDictionary<Stage, ResultsForStage> StagedResults
        {
            get { return _stagedResults; }
        }

        /// <summary>
        /// Results read per SRF step of the last stage, in step order.
        /// </summary>
        public IReadOnlyDictionary<SRFValue, ResultsForStage> SRFResults
        {
            get { return _srfResults; }
        }

        /// <summary>
        /// The SRF steps of the analysis. The NONE slot always comes first.
        /// </summary>
        public IReadOnlyList<SRFValue> SRFValues
        {
            get { return _srfValues; }
        }

        /// <summary>
        /// The index of each SRF step (NONE is 0), used to name its results files.
        /// </summary>
        public IReadOnlyDictionary<SRFValue, int> SRFValueToIndex
        {
            get { return _srfValueToIndex; }
        }

        private Dictionary<Stage, ResultsForStage> _stagedResults;
        private SortedDictionary<SRFValue, ResultsForStage> _srfResults;
        private List<SRFValue> _srfValues;
        private Dictionary<SRFValue, int> _srfValueToIndex;

        /// <summary>
        /// Gets the results of a stage (SRFNONE) or of an SRF step from the cache. When
        /// loadIfNotAlreadyLoaded is set, a missing entry is created and read (the miscellaneous
        /// results first, then the required solid data types). Returns null when nothing is
        /// cached and nothing is to be loaded.
        /// </summary>
        public ResultsForStage getResultsForStageAndSRF(bool loadIfNotAlreadyLoaded, HashSet<ulong> requiredSolidTypes, Stage stage, SRFValue srf,
            Dictionary<string, object> propertyChangeContext = null)
        {
            if (srf == null)
            {
                srf = SRFValue.SRFNONE;
            }
            bool isSRF = srf != SRFValue.SRFNONE;

            ResultsForStage resultsForStage = null;
            bool cached = isSRF ? _srfResults.TryGetValue(srf, out resultsForStage) : _stagedResults.TryGetValue(stage, out resultsForStage);
            if (!loadIfNotAlreadyLoaded)
            {
                return resultsForStage;
            }

            bool resultsRead = cached && resultsForStage.StageRead;
            if (resultsRead && requiredSolidTypes != null)
            {
                resultsRead = requiredSolidTypes.All(dt => resultsForStage.Solids.getDataTypeRead(dt));
            }
            if (resultsRead)
            {
                return resultsForStage;
            }

            // An SRF step the meta data does not list has no results file name.
            if (isSRF && !_srfValueToIndex.ContainsKey(srf))
            {
                return resultsForStage;
            }

            if (!cached)
            {
                resultsForStage = new ResultsForStage(this, stage, srf);
                if (isSRF)
                {
                    _srfResults.Add(srf, resultsForStage);
                }
                else
                {
                    _stagedResults.Add(stage, resultsForStage);
                }
            }

            if (!resultsForStage.StageRead)
            {
                resultsForStage.readMiscResults();
            }
            if (resultsForStage.StageRead && requiredSolidTypes != null && requiredSolidTypes.Any())
            {
                resultsForStage.ReadResultsForMaterial(Results.Material.SOLIDS, requiredSolidTypes, false);
            }

            // The notification is sent on the GUI thread because the read may run on a worker.
            this.Project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                RaisePropertyChanged("ResultsReadForStage", NoDataObject.Instance, stage, propertyChangeContext);
            }));

            return resultsForStage;
        }

        public bool getAnyResultsLoaded()
        {
            return StagedResults.Any(sr => sr.Value.StageRead) || SRFResults.Any(sr => sr.Value.StageRead);
        }

        /// <summary>
        /// Number of stages and SRF steps whose results have been read.
        /// </summary>
        public int getTotalNumStagesAndSRFsRead()
        {
            return StagedResults.Count(sr => sr.Value.StageRead) + SRFResults.Count(sr => sr.Value.StageRead);
        }

        /// <summary>
        /// Number of stages and SRF steps that have results: every stage, plus every SRF step
        /// (the NONE slot not counted).
        /// </summary>
        public int getTotalPossibleNumStagesAndSRFsRead()
        {
            return Project.Stages.Count + (SRFValues.Count - 1);
        }

        /// <summary>
        /// The spring summary statistics of every stage whose solid results have been read.
        /// </summary>
        public Dictionary<Stage, SummaryStatistics[]> AllStageSpringSummary()
        {
            return StagedResults.Where(sr => sr.Value.StageRead && sr.Value.Solids.FileRead)
                .ToDictionary(sr => sr.Key, sr => sr.Value.Solids.SpringSummary());
        }

        /// <summary>
        /// The spring summary statistics of every SRF step whose solid results have been read.
        /// </summary>
        public Dictionary<SRFValue, SummaryStatistics[]> AllSRFSpringSummary()
        {
            return SRFResults.Where(sr => sr.Value.StageRead && sr.Value.Solids.FileRead)
                .ToDictionary(sr => sr.Key, sr => sr.Value.Solids.SpringSummary());
        }

        /// <summary>
        /// Drops all cached stages, SRF steps and ranges. A preview change is raised before and a
        /// change after, with the same "ClearResults" context.
        /// </summary>
        public void clearResults()
        {
            if (!ResultsMetaDataRead && !_stagedResults.Any() && !_srfResults.Any()) { return; } // No Results to Clear

            Dictionary<string, object> propertyChangeContext = new Dictionary<string, object> { { "Origin", "ClearResults" } };
            PreviewPropertyChange("ResultsReadForAllStages", NoDataObject.Instance, false, propertyChangeContext);

            ResultsMetaDataRead = false;

            SolidsResultsMetaData.clearModelSolidRanges();
            SolidsResultsMetaData.ClearModelSpringRanges();
            LinersResultsMetaData.clearModelLinerRanges();
            JointsResultsMetaData.clearModelJointRanges();
            BoltsResultsMetaData.clearModelBoltRanges();
            BeamsForepolesPilesResultsMetaData.clearModelBFPRanges();

            _stagedResults.Clear();
            _srfResults.Clear();
            _srfValues.RemoveRange(1, _srfValues.Count - 1);
            _srfValueToIndex.Clear();
            _srfValueToIndex.Add(SRFValue.SRFNONE, 0);

            // The material numbering follows the compute file, so it is rebuilt for the next read.
            _solidMaterials = null;
            _extraElasticElements = null;

            RaisePropertyChanged("ResultsReadForAllStages", NoDataObject.Instance, false, propertyChangeContext);
        }

        #endregion

        #region User Data

        public IReadOnlyObservableKeyedCollection<string, UserDataEntry> UserData { get { return Results.userDataInfo.UserData; } }

        public IReadOnlyDictionary<ulong, string> UserDataIDToName { get { return Results.userDataInfo.UserDataIDToName; } }

        #endregion

        #region Names

        /// <summary>
        /// Name of a charted data type: a results data type of the dimension's material (user
        /// data included), or one of the secondary axis kinds. Units are appended when asked for.
        /// </summary>
        public string chartingDataTypeToName(RS3LocalEvaluationContext.DataTypeDimension dataType, Units units = null, bool include_units = false)
        {
            string name = "";
            if (dataType.DataType < (ulong)RS3Charting.SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
            {
                switch (dataType.ResultsMaterial)
                {
                    case Results.Material.SOLIDS:
                    case Results.Material.DYNAMIC:
                        name = SolidsResultsMetaData.solidDataTypeToName(dataType.DataType, include_units, units);
                        break;
                    case Results.Material.SPRINGS:
                        name = SolidsResultsMetaData.springDataTypeToName(dataType.DataType, include_units, units);
                        break;
                    case Results.Material.LINERS:
                        name = LinersResultsMetaData.linerDataTypeToName(dataType.DataType, include_units, units);
                        break;
                    case Results.Material.JOINTS:
                        name = JointsResultsMetaData.jointDataTypeToName(dataType.DataType, include_units, units);
                        break;
                    case Results.Material.BOLTS:
                        name = BoltsResultsMetaData.boltDataTypeToName(dataType.DataType, include_units, units);
                        break;
                    case Results.Material.BEAMS:
                        name = BeamsForepolesPilesResultsMetaData.bfpDataTypeToName(dataType.DataType, include_units, units);
                        break;
                }
                return name;
            }

            name = ((RS3Charting.SECONDARY_DATA_TYPE)dataType.DataType).GetDescription();
            if (include_units && units != null)
            {
                string unit = RS3Charting.chartingDataTypeUnits(dataType, units, true, Units.LabelLength.SHORT);
                if (!string.IsNullOrEmpty(unit))
                {
                    name += " " + unit;
                }
            }
            return name;
        }

        #endregion

        #region Meta Data

        public ResultsSolidsMetaData SolidsResultsMetaData { get { return _solidsResultsMetaData; } }
        public ResultsLinersMetaData LinersResultsMetaData { get { return _linersResultsMetaData; } }
        public ResultsJointsMetaData JointsResultsMetaData { get { return _jointsResultsMetaData; } }
        public ResultsBoltsMetaData BoltsResultsMetaData { get { return _boltsResultsMetaData; } }
        public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData { get { return _beamsForepolesPilesResultsMetaData; } }

        private ResultsSolidsMetaData _solidsResultsMetaData;
        private ResultsLinersMetaData _linersResultsMetaData;
        private ResultsJointsMetaData _jointsResultsMetaData;
        private ResultsBoltsMetaData _boltsResultsMetaData;
        private ResultsBeamsForepolesPilesMetaData _beamsForepolesPilesResultsMetaData;

        #endregion

        #region Mesh Entities

        /// <summary>
        /// Stores the mesh entities the results are laid out on: the node locations, the map from
        /// the nodes the compute file adds (joint and liner interface nodes) to the mesh nodes they
        /// duplicate, and the support elements and discharge sections of each results kind.
        /// Without a mesh nothing is stored.
        /// </summary>
        public void storeMeshEntities(out string log)
        {
            log = "";
            clearMeshEntities();

            if (!Project.HasFEMesh)
            {
                return;
            }
            IMesh3D msh = Project.GetFEMesh;

            _meshPoints = msh.Nodes.ToList();
            _nonMeshNodeIDToMeshNodeID = new Dictionary<int, int>();

            // Solid joint nodes are numbered after the mesh nodes and sit on the node they split.
            if (msh.SolidJointer?.Stage2SolidJointer != null)
            {
                foreach (SolidJointer solidJointer in msh.SolidJointer.Stage2SolidJointer.Values)
                {
                    if (solidJointer?.NID2SolidJointNodes == null) { continue; }
                    foreach (SolidJointNode sjn in solidJointer.NID2SolidJointNodes.Values.SelectMany(sjns => sjns))
                    {
                        if (sjn.GlobalJID >= _meshPoints.Count && !_nonMeshNodeIDToMeshNodeID.ContainsKey(sjn.GlobalJID))
                        {
                            _nonMeshNodeIDToMeshNodeID.Add(sjn.GlobalJID, sjn.NID);
                        }
                    }
                }
            }

            SupportElementGenerator supports = msh.SupportElements;
            if (supports != null)
            {
                // A liner element lists its nodes (both faces for an interface) in the order of
                // its unjointed mesh nodes.
                if (supports.LinerUID_To_LinerElements != null)
                {
                    foreach (ILiningElement linerElement in supports.LinerUID_To_LinerElements.Values.SelectMany(les => les))
                    {
                        if (linerElement.nIDs == null || linerElement.nIDs_unjointed == null || !linerElement.nIDs_unjointed.Any()) { continue; }
                        int n = linerElement.nIDs_unjointed.Count;
                        for (int i = 0; i < linerElement.nIDs.Count; i++)
                        {
                            int nID = linerElement.nIDs[i];
                            int meshNID = linerElement.nIDs_unjointed[i % n];
                            if (nID >= _meshPoints.Count && meshNID < _meshPoints.Count && !_nonMeshNodeIDToMeshNodeID.ContainsKey(nID))
                            {
                                _nonMeshNodeIDToMeshNodeID.Add(nID, meshNID);
                            }
                        }
                    }
                }

                LinersResultsMetaData.storeLiners(supports.LinerUID_To_LinerElements);
                JointsResultsMetaData.storeJoints(supports.LinerUID_To_LinerElements, msh.JointElements?.UID2JointElements);
                BoltsResultsMetaData.storeBolts(supports.BoltUID_To_BoltElements);
                BeamsForepolesPilesResultsMetaData.storeBFPs(supports.BeamUID_To_BeamElements, supports.PFPUID_To_PFPElements);
            }

            if (msh.DischargeElements != null)
            {
                SolidsResultsMetaData.storeDischargeSections(msh.DischargeElements.DischargeSectionUID_To_DischargeSectionElements);
            }
        }

        /// <summary>
        /// Drops the stored mesh entities; the results ranges are kept.
        /// </summary>
        public void clearMeshEntities()
        {
            _meshPoints = null;
            _nonMeshNodeIDToMeshNodeID = null;
            _extraElasticElements = null;

            SolidsResultsMetaData.clearMeshEntities();
            LinersResultsMetaData.clearMeshEntities();
            JointsResultsMetaData.clearMeshEntities();
            BoltsResultsMetaData.clearMeshEntities();
            BeamsForepolesPilesResultsMetaData.clearMeshEntities();
        }

        public bool getHasStoredMeshEntities()
        {
            return _meshPoints != null;
        }

        /// <summary>
        /// Location of a node by zero-based ID. A node the compute file added sits on the mesh node
        /// it duplicates. Null when nothing is stored or the node is unknown.
        /// </summary>
        public Point3D getMeshPoint(ulong nodeIndex)
        {
            if (_meshPoints == null)
            {
                return null;
            }
            if (nodeIndex < (ulong)_meshPoints.Count)
            {
                return _meshPoints[(int)nodeIndex];
            }
            if (nodeIndex <= int.MaxValue && _nonMeshNodeIDToMeshNodeID.TryGetValue((int)nodeIndex, out int meshNodeIndex))
            {
                return _meshPoints[meshNodeIndex];
            }
            return null;
        }

        /// <summary>
        /// Maps a one-based node ID of the engine to the one-based ID of the mesh node it
        /// duplicates. A mesh node, or a node with no known mesh node, keeps its ID.
        /// </summary>
        public int getMeshNodeIDFromNonMeshNodeID(int nodeID)
        {
            if (_nonMeshNodeIDToMeshNodeID != null && _nonMeshNodeIDToMeshNodeID.TryGetValue(nodeID - 1, out int meshNodeIndex))
            {
                return meshNodeIndex + 1;
            }
            return nodeID;
        }

        /// <summary>
        /// Appends the triangles of an FE face shared by the one-based elements elementID0 and
        /// elementID1, either of which may be -1 on a boundary; nothing is added when both are -1.
        /// The vertices are placed at faceNodeIndices and the triangles are recorded against both
        /// elements with the node IDs of faceNodeIDs (corners first, then mid-side nodes).
        /// </summary>
        public void addElementsFace(int elementID0, int elementID1, IReadOnlyList<int> faceNodeIndices, IReadOnlyList<int> faceNodeIDs,
            List<Point3D> allVertices, List<IndexTriangle> allTriangles, IMesher3D feMesh,
            List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> triangleElementIDs)
        {
            if (elementID0 == -1 && elementID1 == -1)
            {
                return;
            }

            int prevVertCount = allVertices.Count;
            allVertices.AddRange(faceNodeIndices.Select(nid => feMesh.Nodes[nid]));
            if (feMesh.Settings.IsTetMesh() && feMesh.HasMidSideNodes)
            {
                // faceNodeIndices[3..5] are the mid-side nodes of edges 0-1, 1-2 and 2-0.
                int[][] Ts = new int[][] { new int[] { 0, 3, 5 }, new int[] { 1, 4, 3 }, new int[] { 2, 5, 4 }, new int[] { 3, 4, 5 } };
                for (int i = 0; i < Ts.Length; ++i)
                {
                    allTriangles.Add(new IndexTriangle(prevVertCount + Ts[i][0], prevVertCount + Ts[i][1], prevVertCount + Ts[i][2]));
                    triangleElementIDs.Add(Tuple.Create(
                        Tuple.Create(elementID0, faceNodeIDs[Ts[i][0]], faceNodeIDs[Ts[i][1]], faceNodeIDs[Ts[i][2]]),
                        Tuple.Create(elementID1, faceNodeIDs[Ts[i][0]], faceNodeIDs[Ts[i][1]], faceNodeIDs[Ts[i][2]])));
                }
            }
            else
            {
                allTriangles.Add(new IndexTriangle(prevVertCount, prevVertCount + 1, prevVertCount + 2));
                triangleElementIDs.Add(Tuple.Create(
                    Tuple.Create(elementID0, faceNodeIDs[0], faceNodeIDs[1], faceNodeIDs[2]),
                    Tuple.Create(elementID1, faceNodeIDs[0], faceNodeIDs[1], faceNodeIDs[2])));
            }
        }

        private List<Point3D> _meshPoints;
        private Dictionary<int, int> _nonMeshNodeIDToMeshNodeID;

        #endregion

        #region Element Materials

        /// <summary>
        /// The solid materials of the compute file, by the material number the results files use.
        /// </summary>
        public Dictionary<int, ComputeFileWriter.SolidMaterialEntry> getSolidMaterials()
        {
            if (_solidMaterials == null && Project.HasFEMesh)
            {
                _solidMaterials = new Dictionary<int, ComputeFileWriter.SolidMaterialEntry>();
                foreach (ComputeFileWriter.SolidMaterialEntry entry in ComputeFileWriter.GetSolidMaterials(Project, false, true))
                {
                    _solidMaterials[entry.ID] = entry;
                }
            }
            return _solidMaterials;
        }

        /// <summary>
        /// The material of a one-based element at a stage: the material applied at that stage to
        /// the volume the element was meshed from. An excavated element, or one with no volume,
        /// has none (null, and false is returned).
        /// </summary>
        public bool getElementMaterialAtStage(Stage stage, int elementID, out PropertyData material)
        {
            material = null;
            IMesh3D msh = Project.GetFEMesh;
            if (msh == null || stage == null || !msh.ElementID_To_GeometryUID.TryGetValue(elementID - 1, out string uid))
            {
                return false;
            }
            material = (Project.RS3ModelGraph.getNodeFromID(uid) as GeometryNode)?.AppliedProperties[stage] as MaterialData;
            return material != null;
        }

        /// <summary>
        /// Whether a one-based element uses the extra elastic copy of its material at a stage (see
        /// ComputeFileWriter.GetExtraElasticElements). An element with no material does not.
        /// </summary>
        public bool getIsExtraElasticMaterial(Stage stage, int elementID)
        {
            if (!getElementMaterialAtStage(stage, elementID, out _))
            {
                return false;
            }
            if (_extraElasticElements == null)
            {
                _extraElasticElements = ComputeFileWriter.GetExtraElasticElements(Project);
            }
            return elementID - 1 < _extraElasticElements.Length && _extraElasticElements[elementID - 1];
        }

        private Dictionary<int, ComputeFileWriter.SolidMaterialEntry> _solidMaterials;
        private bool[] _extraElasticElements;

        #endregion
    }
}
