using System;
using System.ComponentModel;
using EntityOperators;
using LORRAVIA;
using System.IO.Compression;
using Tooler;
using devDept.Geometry;
using Geom = devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Class to handle writing the Data Files
    /// </summary>
    public partial class ComputeFileWriter
    {
        /// <summary>
        ///  Helper nested class to determine property application at runtime
        /// </summary>
        private static partial class BlockModel
        {
            /// <summary>
            /// Returns the block model flags (dip and dip direction) for a given anisotropic point and material
            /// </summary>
            public static string GetGeneralizeAnisotropicOptions(MaterialData m, LORRAVIA.RS3GeneralizedAnisotropicPoint gpt, bool include_header = true)
            {
                // Returns an empty string rather than "0" flags when the material takes no block
                // data or there is no point, so nothing at all is written for it.
                if (!IsBlockDataOptionApplicable(m) || gpt == null)
                {
                    return "";
                }

                // Flags are written as 1 or 0, each followed by a space, e.g. "Dip: 1 Dipdir: 0 "
                // after the header.
                string dip = "Dip: " + (gpt.UseBlockModelDip ? "1" : "0") + " ";
                string dipdir = "Dipdir: " + (gpt.UseBlockModelDipDirection ? "1" : "0") + " ";
                // The header can be left off when the caller has already written it, for example
                // when flags for several points follow one header.
                string header = (include_header) ? BlockDataHeader : "";

                return header + dip + dipdir;

            }

            /// <summary>
            /// Query if block model data should be available for the given anisotropic point and material.
            /// The data is only written if either the block dip or the dip direction option is set to 
            /// use block model data for a generalized anisotropic material.
            /// </summary>
            public static bool GeneralizeAnisotropicBlockDataOptionApplicable(MaterialData m, LORRAVIA.RS3GeneralizedAnisotropicPoint gpt, bool bmImported)
            {
                // Without an imported block model no block data can be written, whatever the
                // point's flags say.
                if (!bmImported || !IsBlockDataOptionApplicable(m) || gpt == null)
                {
                    return false;
                }

                //Block model data should be written if one or both of the block model options is set to use the block data (global or local)
                bool generalized = m.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC;
                // "Exists" means block model values are present for the point; "Use" means the
                // point asks for them. Both must hold, so a flag set with no data behind it writes
                // nothing.
                bool block_applicable = gpt.BlockModelDipExists || gpt.BlockModelDipDirectionExists;
                bool block_used = gpt.UseBlockModelDip || gpt.UseBlockModelDipDirection;

                return generalized && block_applicable && block_used;
            }
            /// <summary>
            /// Method to determine if a given property can receive block model data
            /// </summary>
            private static bool IsBlockDataOptionApplicable(MaterialData m)
            {
                // A null material gives a null block type, which matches neither value, so null
                // counts as not applicable instead of throwing.
                var block_type = m?.BlockType;
                return block_type == MaterialData.BlockModelType.MASTER || block_type == MaterialData.BlockModelType.CHILD;
            }
        }

        /// <summary>
        /// Section written to solver string
        /// </summary>
        public enum Sections
        {
            /// <summary>
            /// material types
            /// </summary>
            [Description("material types")]
            MATERIAL_TYPES,
            /// <summary>
            /// joint material types
            /// </summary>
            [Description("joint material types")]
            JOINT_MATERIAL_TYPES,
            /// <summary>
            /// elements
            /// </summary>
            [Description("elements")]
            ELEMENTS,
            /// <summary>
            /// nodes
            /// </summary>
            [Description("nodes")]
            NODES,
            /// <summary>
            /// add elements
            /// </summary>
            [Description("add elements")]
            ADD_ELEMENTS,
            /// <summary>
            /// delete elements
            /// </summary>
            [Description("delete elements")]
            DELETE_ELEMENTS,
            /// <summary>
            /// slave
            /// </summary>
            [Description("slave")]
            SLAVE,
            /// <summary>
            /// add nodes
            /// </summary>
            [Description("add nodes")]
            ADD_NODES,
            /// <summary>
            /// change element nodes
            /// </summary>
            [Description("change element nodes")]
            CHANGE_ELEMENT_NODES,
            /// <summary>
            /// change element nodes full
            /// </summary>
            [Description("change element nodes full")]
            CHANGE_ELEMENT_NODES_FULL,
            /// <summary>
            /// solid restraints
            /// </summary>
            [Description("solid restraints")]
            SOLID_RESTRAINTS,
            /// <summary>
            /// stresses
            /// </summary>
            [Description("stresses")]
            STRESSES,
            /// <summary>
            /// fluid flux
            /// </summary>
            [Description("fluid flux")]
            FLUID_FLUX
        }
    }

    /// <summary>
    /// Class to hold the return of the compute file writer
    /// </summary>
    public class ComputeFileWriterResult
    {
        /// <summary>
        /// did it pass
        /// </summary>
        public bool Success;
        /// <summary>
        /// warning message
        /// </summary>
        public string WarningMessage;
        /// <summary>
        /// error messaeg
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComputeFileWriterResult()
        {
            // Starts every result as a failure with empty messages, so a writer has to set Success
            // explicitly.
            Reset();
        }

        /// <summary>
        /// resets the variables
        /// </summary>
        public void Reset()
        {
            Success = false;
            WarningMessage = "";
            ErrorMessage = "";
        }
    }

    /// <summary>
    /// Class to write the preconditioner to the compute file
    /// </summary>
    class PreconditionerWriter : ISolverDataWritable
    {
        readonly string preconditioner;

        /// <summary>
        /// Constructor
        /// </summary>
        public PreconditionerWriter(string val)
        {
            preconditioner = val;
        }

        /// <summary>
        /// Writes the preconditioner setting
        /// </summary>
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            return SolverWriter.FormatSolverPropertyData("preconditioner", preconditioner);
        }

        /// <summary>
        /// These are exactly the types that GetPreconditionerByType maps to a name; keep the two
        /// lists in step, or a type will write an empty preconditioner.
        /// </summary>
        public static bool RequiredBySolverType(AnalysisSettings.SolverType type)
        {
            return type == AnalysisSettings.SolverType.DIRECT_GPU
                   || type == AnalysisSettings.SolverType.FGMRES_AMG_GPU
                   || type == AnalysisSettings.SolverType.FGMRES_AMG_PRECONDITIONER
                   || type == AnalysisSettings.SolverType.ITERATIVE;
        }

        public static string GetPreconditionerByType(AnalysisSettings.SolverType type)
        {
            switch (type)
            {
                case AnalysisSettings.SolverType.DIRECT_GPU:
                    return "DIRECT";
                case AnalysisSettings.SolverType.FGMRES_AMG_GPU:
                // Both FGMRES AMG variants, GPU and CPU, use the AMG preconditioner.
                case AnalysisSettings.SolverType.FGMRES_AMG_PRECONDITIONER:
                    return "AMG";
                case AnalysisSettings.SolverType.ITERATIVE:
                    return "ICT";
                default:
                    // Solver types with no preconditioner map to an empty string;
                    // RequiredBySolverType keeps those types from being written.
                    return String.Empty;
            }
        }
    }

    class GPURequirementWriter : ISolverDataWritable
    {
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            return SolverWriter.FormatSolverPropertyData("forceGPU", 1);
        }

        public static bool RequiredBySolverType(AnalysisSettings.SolverType type)
        {
            // Only the GPU FGMRES AMG solver forces the GPU; DIRECT_GPU still gets a
            // preconditioner but no forceGPU flag.
            return type == AnalysisSettings.SolverType.FGMRES_AMG_GPU;
        }
    }

    class FillLeveltWriter : ISolverDataWritable
    {
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            // Fill level is written as held in the settings, with no conversion.
            return SolverWriter.FormatSolverPropertyData("fillin", analysis.SolverFillLevel);
        }

        public static bool RequiredBySolverType(AnalysisSettings.SolverType type)
        {
            // AUTO also gets a fill level, and so does the ILU-preconditioned FGMRES type, even
            // though that type gets no preconditioner entry.
            return type == AnalysisSettings.SolverType.ITERATIVE
                   || type == AnalysisSettings.SolverType.AUTO  
                   || type == AnalysisSettings.SolverType.FGMRESG_ILU_PRECONDITONER;
        }
    }

    class SolverToleranceWriter : ISolverDataWritable
    {
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            return SolverWriter.FormatSolverPropertyData("tolSolver", analysis.SolverTolerance);
        }

        public static bool RequiredBySolverType(AnalysisSettings.SolverType type)
        {
            // Every type other than the two direct solvers writes a tolerance, including AUTO and
            // any type added later.
            return type != AnalysisSettings.SolverType.DIRECT && type != AnalysisSettings.SolverType.DIRECT_GPU;
        }
    }

    class DropSolverToleranceWriter : ISolverDataWritable
    {
        /// <summary>
        /// Scales the solver tolerance to get the drop tolerance, e.g. a tolerance of 1e-5 writes
        /// dropTol 1e-8.
        /// </summary>
        const double DROP_SOLVER_TOLERANCE_CONVERTING_FACTOR = 0.001;
        public string WriteFormatedData(AnalysisSettings analysis)
        {
            return SolverWriter.FormatSolverPropertyData("dropTol", DROP_SOLVER_TOLERANCE_CONVERTING_FACTOR * analysis.SolverTolerance);
        }
        public static bool RequiredBySolverType(AnalysisSettings.SolverType type)
        {
            // Drop tolerance goes only to ITERATIVE and AUTO, a narrower set than the one that
            // gets fill level.
            return type == AnalysisSettings.SolverType.ITERATIVE
                   || type == AnalysisSettings.SolverType.AUTO;
        }
    }
}
