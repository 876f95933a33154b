using Newtonsoft.Json;
using System;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Results for a specific stage
    /// </summary>
    public partial class ResultsForStage
    {
        #region Public Members

        /// <summary>
        /// Number of values kept per mesh node: the node data types below TOTAL_NODE_TYPES
        /// (displacements and pore pressures).
        /// </summary>
        public const int NUM_POINT_RESULTS = (int)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES;
        /// <summary>
        /// Number of values kept per node and material: the types the solver writes after the node
        /// types, up to TOTAL_NONCOMPUTED_TYPES. A data type t of this block is stored at slot
        /// t - NUM_POINT_RESULTS.
        /// </summary>
        public const int NUM_ELEMENT_NODE_RESULTS = (int)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES - NUM_POINT_RESULTS;

        /// <summary>
        /// The results cache from which results are accessed
        /// </summary>
        public readonly ResultsCache Cache;
        /// <summary>
        /// The stage from which results are requested
        /// </summary>
        public readonly LORRAVIA.Stage CurrentStage;
        /// <summary>
        /// The shear reduction factor for the current stage.
        /// </summary>
        public readonly LORRAVIA.SRFValue CurrentSRF;

        /// <summary>
        /// The constructor sets the stage, but doesn't read any results
        /// </summary>
        /// <param name="cache">Results cache from which to send queries</param>
        /// <param name="stage">Stage from which to retrieve results</param>
        public ResultsForStage(ResultsCache cache, LORRAVIA.Stage stage) : this(cache, stage, LORRAVIA.SRFValue.SRFNONE)
        {
        }
        /// <summary>
        /// The constructor sets the specific stage and SRF value, but doesn't read any results
        /// </summary>
        /// <param name="cache">Results cache from which to send queries</param>
        /// <param name="stage">Stage from which to retrieve results</param>
        /// <param name="srf">SRF value from which to retrieve results</param>
        public ResultsForStage(ResultsCache cache, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf)
        {
            Cache = cache;
            CurrentStage = stage;
            CurrentSRF = srf;
            StageRead = false;

            EngineErrorStatus = Results.EngineError.NONE;

            // NaN marks the version as unknown until readMiscResults reads the header. Comparisons
            // against a NaN version are always false.
            EngineFileVersion = double.NaN;

            // The sub-results objects are created here but do not read any files; each one keeps
            // its own read flag.
            Solids =  new ResultsSolidsForStage(this);
            Bolts = new ResultsBoltsForStage(this);
            BeamsForepolesPiles = new ResultsBeamsForepolesPilesForStage(this);
            Liners = new ResultsLinersForStage(this);
            Joints = new ResultsJointsForStage(this);
        }

         /* *********************************************************************************************
          * *********************************************************************************************
          * SRF  I/O
          */
        /// <summary>
        /// This is mostly for looking at convergence results. Basically read the corresponding value for a
        /// convergence plot.
        /// 
        /// Note that this function just reads data. It does NOT read data from disc.
        /// </summary>
        /// <param name="dt">The type of data to read</param>
        /// <returns>a SummaryStatistics structure with all stats in 'dt'. A SummaryStatistics structure with
        /// only SOME data is fine and accurate.</returns>
        public LORRAVIA.SummaryStatistics getSRFDataTypeStatistics(Results.SRFDataType dt)
        {
            LORRAVIA.SummaryStatistics ss = LORRAVIA.SummaryStatistics.getEmptyStats();
            double value = getSRFDataValue(dt);
            // An unset value (NaN) leaves the empty statistics untouched, so callers can tell a
            // missing point from a real zero by num_data.
            if (!Double.IsNaN(value))
            {
                ss.data.Add(value);
                ss.mean = value;
                // With a single sample, mean, min and max all equal that sample and the standard
                // deviation is zero.
                ss.stdv = 0.0d;
                ss.min = value;
                ss.max = value;
                ss.num_data = 1;
            }
            return ss;
        }
        /// <summary>
        /// This is mostly for looking at convergence results. Basically read the corresponding value for a
        /// convergence plot.
        /// 
        /// Note that this function just reads data. It does NOT read data from disc.
        /// </summary>
        /// <param name="dt">The type of data to read</param>
        /// <returns>value of data type. Not a number if unset.</returns>
        public double getSRFDataValue(Results.SRFDataType dt)
        {
            double value = Double.NaN;
            switch (dt)
            {
                case Results.SRFDataType.CONVERGENCE:
                    // Convergence is encoded as 1.0 or 0.0 so it can be plotted alongside the
                    // numeric series.
                    value = CurrentSRF.Converged ? 1.0d : 0.0d;
                    break;
                case Results.SRFDataType.MAX_DISPLACEMENT:
                    value = CurrentSRF.MaxTotalDisplacement;
                    break;
                case Results.SRFDataType.VALUE:
                    value = CurrentSRF.SRF;
                    break;
            }
            return value;
        }
        /// <summary>
        /// This is mostly for looking at convergence results. Compares results with another results for stage and
        /// returns a Normalized Error or something like that.
        /// 
        /// Note that this function just reads data. It does NOT read data from disc.
        /// </summary>
        /// <param name="dataType">Which type of data are we looking at comparing.</param>
        /// <param name="otherSet">Another part of results to compare against.</param>
        /// <param name="nrmsd">Normalized Root Mean Squared Error result</param>
        /// <returns>True if the normalized error could be computed, false otherwise</returns>
        public bool getSRFDataNRMSD(Results.SRFDataType dataType,
                                    ResultsForStage otherSet, out double nrmsd)
        {
            double TOL = 1e-9;
            bool shouldBeComputed = true;
            // If no branch assigns nrmsd, it stays at MaxValue; every branch below does assign it.
            nrmsd = Double.MaxValue;

            if (StageRead && otherSet.StageRead)
            {

                uint numSamples = 0;
                double sqrtDiffOfRMSs = 0.0d;

                // A set with an SRF and a set without one are never compared; the pair is reported
                // as fully different (1.0) and the method returns false.
                if ((CurrentSRF == LORRAVIA.SRFValue.SRFNONE) != (otherSet.CurrentSRF == LORRAVIA.SRFValue.SRFNONE))
                {
                    shouldBeComputed = false;
                    nrmsd = 1.0d;
                }
                else
                {
                    double iDataVal = getSRFDataValue(dataType);
                    double oDataVal = otherSet.getSRFDataValue(dataType);
                    if (!Double.IsNaN(iDataVal) && !Double.IsNaN(oDataVal))
                    {
                        numSamples += 1;
                        // Only one pair of values is ever sampled, so this is a plain signed
                        // difference, not a root mean square; the result can only be 0.0 or 1.0.
                        sqrtDiffOfRMSs += (iDataVal - oDataVal);
                    }
                    if (0 < numSamples)
                    {
                        // Values within 1e-9 of each other count as equal. For example, 1.0
                        // against 1.0 + 1e-10 gives 0.0, while 1.0 against 1.001 gives 1.0.
                        if (Math.Abs(sqrtDiffOfRMSs) < TOL)
                        {
                            nrmsd = 0.0d;
                        }
                        else
                        {
                            nrmsd = 1.0;
                        }
                    }
                    else
                    {
                        // If either value is NaN, nothing is compared and the sets are treated as
                        // matching (0.0).
                        nrmsd = 0.0;
                    }
                }
            }
            else
            {
                // When neither set has been read, the sets count as matching (0.0). When only one
                // has been read, they count as fully different (1.0). In both cases the method
                // still returns true.
                if (StageRead == otherSet.StageRead)
                {
                    nrmsd = 0.0;
                }
                else
                {
                    nrmsd = 1.0;
                }
            }
            return shouldBeComputed;
        }

        /* *********************************************************************************************
         * *********************************************************************************************
         * READ FUNCTIONS
         */
        /// <summary>
        /// Whether the stage data has been read successfully yet.
        /// </summary>
        public bool StageRead { get; private set; }

        /// <summary>
        /// Whether an engine error occurred. This flag checks the error indicator based on
        /// empirical evidence. For example, if a results file does not exist and the engine
        /// "did not compute", a NORESULTS flag is raised.
        /// </summary>
        public Results.EngineError EngineErrorStatus { get; private set; }

        // version of the results file
        public double EngineFileVersion { get; private set; }

        /// <summary>
        /// Total number of nodes in the mesh. This is not an estimate because the engine records it.
        /// </summary>
        public ulong TotalNumNodes { get; private set; }

        /// <summary>
        /// Subclass for handling solids results.
        /// </summary>
        public ResultsSolidsForStage Solids { get; private set; }

        /// <summary>
        /// Subclass for handling bolts results.
        /// </summary>
        public ResultsBoltsForStage Bolts { get; private set; }

        /// <summary>
        /// Subclass for handling beams-forepoles-piles results.
        /// </summary>
        public ResultsBeamsForepolesPilesForStage BeamsForepolesPiles { get; private set; }

        /// <summary>
        /// Subclass for handling liners results.
        /// </summary>
        public ResultsLinersForStage Liners { get; private set; }

        /// <summary>
        /// Subclass for handling joints results.
        /// </summary>
        public ResultsJointsForStage Joints { get; private set; }

        /// <summary>
        /// Read the miscellaneous results from file.
        /// </summary>
        /// <returns>True if the file is read, false if it produces an error.</returns>
        public bool readMiscResults()
        {
            string fileName = Results.getResultsMiscFilename(Cache.BaseFileName,
                                                             CurrentStage, CurrentSRF,
                                                             Cache.Project, Cache.SRFValueToIndex);

            LORRAVIA.TokenFileReader file = new LORRAVIA.TokenFileReader();
            // A missing or unreadable file is not treated as an engine error by itself. NORESULTS
            // is set only when the engine recorded that it did not compute this stage, and
            // StageRead stays false either way.
            if (!file.Open(fileName))
            {
                int idx;
                if (Results.getDidNotCompute(Cache.BaseFileName,
                    Cache.Project.getIndex(CurrentStage),
                                             Cache.Project, out idx))
                {
                    EngineErrorStatus = Results.EngineError.NORESULTS;
                }
                return false;
            }
            else
            {
                // Header fields are read in file order: file version, engine version, degrees of
                // freedom per node, node count. Skipping a read shifts every later value.
                file.SeekToToken("HEADER");
                EngineFileVersion = file.Reader.ReadDouble();
                file.Reader.ReadUInt64(); // engine version
                file.Reader.ReadUInt64(); // num dof per node
                // total num of nodes
                ulong iNumNodes = file.Reader.ReadUInt64();
                // The CPU time field exists only from RESULTS_FILE_VERSION_WITH_ENGINE_VERSION on;
                // older files end the header after the node count, so reading it there would run
                // past the header.
                if (Results.RESULTS_FILE_VERSION_WITH_ENGINE_VERSION <= EngineFileVersion)
                {
                    file.Reader.ReadDouble(); // cpu time, not useful;
                }
                TotalNumNodes = iNumNodes;
            }
            file.Close();
            // StageRead is set before the convergence check, so a stage that did not converge
            // still counts as read and its values stay usable.
            StageRead = true;

            // NONCONVERGENCE replaces the NONE status set in the constructor; it is checked only
            // after a successful read.
            if (Results.getDidNotConverge(Cache.BaseFileName,
                                          Cache.Project.getIndex(CurrentStage),
                                          Cache.Project))
            {
                EngineErrorStatus = Results.EngineError.NONCONVERGENCE;
            }

            return StageRead;
        }

        /// <summary>
        /// Tell whether the results file for the material kind has been read.
        /// 
        /// Note that this function just reads data. It does NOT read data from disc.
        /// </summary>
        /// <param name="material">Material kind to verify.</param>
        /// <param name="dataType">dataTypeto verify. Used for solids to read ground water vs. regular
        /// stress.</param>
        /// <returns>True if the stress results have been read, false otherwise.</returns>
        public bool getHasResultsMaterialFileBeenRead(Results.Material material, ulong dataType)
        {
            bool isMaterialRead = false;
            switch (material)
            {
                case Results.Material.SOLIDS:
                    // Solids keep groundwater and stress results in separate files, so the
                    // dataType decides which read flag applies.
                    isMaterialRead = (ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dataType) &&
                                      Solids.GWFileRead) ||
                       (!ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dataType) &&
                        Solids.SolidFileRead);
                    break;
                case Results.Material.BEAMS:
                    isMaterialRead = BeamsForepolesPiles.FileRead;
                    break;
                case Results.Material.BOLTS:
                    isMaterialRead = Bolts.FileRead;
                    break;
                case Results.Material.JOINTS:
                    isMaterialRead = Joints.FileRead;
                    break;
                case Results.Material.LINERS:
                    isMaterialRead = Liners.FileRead;
                    break;
            }
            return isMaterialRead;
        }
        #endregion
    }
}
