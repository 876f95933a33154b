using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Formatted solver:... data
    /// It outputs text formatted as:
    /// solver: name, followed by the property data of each of its writers
    /// </summary>
    class SolverWriter
    {
        /// <summary>
        /// Order matters: the writers' text is appended in list order, so the property order on the
        /// solver line follows the checks in GetWritersByType.
        /// </summary>
        readonly IEnumerable<ISolverDataWritable> _dataWriters;
        readonly string _name;

        /// <summary>
        /// Private so every instance comes from the static lookup; one shared writer exists per
        /// solver type.
        /// </summary>
        private SolverWriter(String name, IEnumerable<ISolverDataWritable> writers)
        {
            _dataWriters = writers;
            _name = name;
        }

        //mapping of different solvertypes to their writers
        static Dictionary<AnalysisSettings.SolverType, SolverWriter> SolversTypeLookup = new Dictionary<AnalysisSettings.SolverType, SolverWriter>
        {
            {AnalysisSettings.SolverType.DIRECT_GPU,
                new SolverWriter(
                    "CUDA",
                    GetWritersByType(AnalysisSettings.SolverType.DIRECT_GPU))},

            {AnalysisSettings.SolverType.DIRECT,
                new SolverWriter(
                    "pardiso",
                    GetWritersByType(AnalysisSettings.SolverType.DIRECT))},

            {AnalysisSettings.SolverType.FGMRES_AMG_GPU,
                new SolverWriter(
                    "HYPRE_FGMRES",
                    GetWritersByType(AnalysisSettings.SolverType.FGMRES_AMG_GPU))},

            {AnalysisSettings.SolverType.FGMRES_AMG_PRECONDITIONER,
                new SolverWriter(
                    "HYPRE_FGMRES",
                    GetWritersByType(AnalysisSettings.SolverType.FGMRES_AMG_PRECONDITIONER))},

            {AnalysisSettings.SolverType.FGMRESG_ILU_PRECONDITONER,
                new SolverWriter(
                    "FGMRES",
                    GetWritersByType(AnalysisSettings.SolverType.FGMRESG_ILU_PRECONDITONER))},

            {AnalysisSettings.SolverType.ITERATIVE,
                new SolverWriter(
                    "CG",
                    GetWritersByType(AnalysisSettings.SolverType.ITERATIVE))},

            {AnalysisSettings.SolverType.AUTO,
                new SolverWriter(
                    "auto",
                    GetWritersByType(AnalysisSettings.SolverType.AUTO))},
        };

        /// <summary>
        /// Get the appropriate solver writer from a solver type
        /// This is repesented by the solver:... line
        /// </summary>
        /// <param name="type">Type of solver.</param>
        /// <returns>A SolverWriter</returns>
        public static SolverWriter GetSolverByType(AnalysisSettings.SolverType type)
        {
            SolverWriter writer;
            // Only the seven types listed in the lookup are accepted; any other enum value fails
            // here instead of writing an empty solver line.
            if (!SolversTypeLookup.TryGetValue(type, out writer))
            {
                // Callers can treat this as a setup error; no default solver is substituted.
                throw new ArgumentException("Non-supported solver type");
            }

            return writer;
        }

        /// <summary>
        /// Gets solver property writers for the given solver type
        /// </summary>
        /// <param name="type">Type of solver.</param>
        /// <returns>Solver property writers for the solver type</returns>
        static IEnumerable<ISolverDataWritable> GetWritersByType(AnalysisSettings.SolverType type)
        {
            // Each property writer is added only if it reports that this solver type needs it, so
            // a type needing none gives an empty list and a bare "solver: name" line.
            var writers = new List<ISolverDataWritable>();
            // The preconditioner comes first, then GPU, fill level, tolerance and drop tolerance;
            // that is the order they appear in the output.
            if (PreconditionerWriter.RequiredBySolverType(type))
            {
                writers.Add((new PreconditionerWriter(PreconditionerWriter.GetPreconditionerByType(type))));
            }

            if (GPURequirementWriter.RequiredBySolverType(type))
            {
                writers.Add(new GPURequirementWriter());
            }

            if (FillLeveltWriter.RequiredBySolverType(type))
            {
                writers.Add(new FillLeveltWriter());
            }

            if (SolverToleranceWriter.RequiredBySolverType(type))
            {
                writers.Add(new SolverToleranceWriter());
            }

            if (DropSolverToleranceWriter.RequiredBySolverType(type))
            {
                writers.Add(new DropSolverToleranceWriter());
            }

            return writers;
        }

        /// <summary>
        /// Format solver property data into a string
        /// </summary>
        /// <param name="propertyTitle">Property title.</param>
        /// <param name="val">Val.</param>
        public static string FormatSolverPropertyData(string propertyTitle, object val)
        {
            // The leading space separates properties on one line, e.g. title "tol" and 1e-6 give "
            // tol: 1E-06" appended after "solver: CG".
            return $" {propertyTitle}: {val}";
        }

        /// <summary>
        /// Writes data to formated text in RS3 compute file format
        /// </summary>
        /// <param name="analysis">AnalysisSettings instance</param>
        /// <returns>formatted string.</returns>
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            // Built as one line with no newline; the caller decides line breaks.
            var formattedText = $"solver: {_name}";
            foreach (var dataWriter in _dataWriters)
            {
                formattedText += dataWriter.WriteFormatedData(analysis);
            }

            return formattedText;
        }
    }
}
