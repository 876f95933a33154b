/*
 * Describes a chart's evaluation point as two dimensions, a stage-and-SRF pair and a data type,
 * and exposes them both through the generic dimension interface and through stage-time properties.
 * The constructor starts with no stage or SRF selected and with placeholder material and data type
 * values, and callers set the properties of the nested dimensions afterwards. Labels, stage index
 * and primary data values are read from those dimensions and from the project on each access, so
 * they follow later changes. Both dimension classes define value equality, hash codes and
 * operators so they can be compared against any dimension.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class RS3LocalEvaluationContext : IGraphableEvaluationContextForStageTime
    {
        public RS3LocalEvaluationContext(RS3Project proj)
        {
            RS3Proj = proj;

            // All four stage and SRF values start null, so the stage label stays empty until a
            // caller assigns both Stage and SRF.
            StageAndSRF = new StageAndSRFDimension(proj, null, null, null, null);
            // The material count and ulong.MaxValue are placeholders that hold until a caller sets
            // ResultsMaterial and DataType.
            DataType = new DataTypeDimension(proj, Results.Material.NUM_MATERIALS, ulong.MaxValue);
        }

        public StageAndSRFDimension StageAndSRF { get; private set; }

        public DataTypeDimension DataType { get; private set; }

        public RS3Project RS3Proj { get; private set; }

        #region IGraphableEvaluationContext overrides

        public IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            // A new list is built on each read, in the same order getDimension uses: index 0 is
            // the stage and SRF, index 1 the data type; NumDimensions only sets the list's
            // starting capacity.
            get { return new List<IGraphableEvaluationContextDimension>(NumDimensions) { StageAndSRF, DataType }; }
        }

        public int NumDimensions { get { return 2; } }

        public IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            IGraphableEvaluationContextDimension dimension = null;
            // Any index other than 0 or 1 falls through to the default case and yields null rather
            // than throwing.
            switch (dimensionIndex)
            {
                case 0: dimension = StageAndSRF; break;
                case 1: dimension = DataType; break;
                default:
                    break;
            }

            return dimension;
        }

        public string Label
        {
            // Data type label first, then stage label: a data type label "A" and a stage label "B"
            // give "A - B", and with no stage set the text ends in " - ".
            get { return DataType.Label + " - " + StageAndSRF.Label; }
        }

        public string ChartTitle
        {
            get { return string.Empty; }
        }

        #endregion

        #region IGraphableEvaluationContextForStageTime Overrides

        public int StageIndex
        {
            // The stage is looked up in the project on each read, so the index follows whatever
            // Stage currently holds.
            get { return RS3Proj.getIndex(StageAndSRF.Stage); }
        }

        public SRFValue SRFValue
        {
            get { return StageAndSRF.SRF; }
        }

        public ulong PrimaryDataType
        {
            get { return DataType.DataType; }
        }

        public string PrimaryDataLabel
        {
            get { return DataType.Label; }
        }

        #endregion

        #region Helper Classes

        public class StageAndSRFDimension : IGraphableEvaluationContextDimension, IEquatable<IGraphableEvaluationContextDimension>
        {
            public StageAndSRFDimension(RS3Project proj, Stage stage, SRFValue srf, Stage referenceStage, SRFValue referenceSRF)
            {
                RS3Proj = proj;

                Stage = stage;
                SRF = srf;
                ReferenceStage = referenceStage;
                ReferenceSRF = referenceSRF;
            }

            public RS3Project RS3Proj { get; private set; }

            public Stage Stage { get; set; }

            public SRFValue SRF { get; set; }

            public Stage ReferenceStage { get; set; }

            public SRFValue ReferenceSRF { get; set; }

            /// <summary>
            /// Built from the stage's full name plus " SRF " and its value unless SRF is SRFNONE; a
            /// reference pair, when both its parts are set, is appended after " - " in the same
            /// form. If Stage or SRF is null the label is empty and the reference pair is ignored.
            /// </summary>
            public string Label
            {
                get
                {
                    var label = "";
                    if (Stage != null && SRF != null)
                    {
                        label = Stage.GetFullName(RS3Proj.Units, RS3Proj.isTimeOn);

                        if (SRF != SRFValue.SRFNONE)
                        {
                            label += " SRF " + SRF.SRF.ToString();
                        }

                        if (ReferenceStage != null && ReferenceSRF != null)
                        {
                            label += " - ";
                            label += ReferenceStage.GetFullName(RS3Proj.Units, RS3Proj.isTimeOn);

                            if (ReferenceSRF != SRFValue.SRFNONE)
                            {
                                label += " SRF " + ReferenceSRF.SRF.ToString();
                            }
                        }
                    }
                    return label;
                }
            }

            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                var retVal = false;

                var otherDimen = other as StageAndSRFDimension;
                if (otherDimen != null)
                {
                    // Equal only when all four parts match under ==; any other dimension type, or
                    // null, gives false.
                    retVal = Stage == otherDimen.Stage && SRF == otherDimen.SRF &&
                             ReferenceStage == otherDimen.ReferenceStage && ReferenceSRF == otherDimen.ReferenceSRF;
                }

                return retVal;
            }

            public override bool Equals(object obj)
            {
                // Requires the exact same runtime type before handing over to the typed Equals
                // comparison.
                if (obj == null || !GetType().Equals(obj.GetType()))
                {
                    return false;
                }

                var dimen = (StageAndSRFDimension)obj;
                return Equals(dimen);
            }

            public static bool operator ==(StageAndSRFDimension v1, IGraphableEvaluationContextDimension v2)
            {
                // The object casts keep these checks from calling this operator again; if either
                // side is null, object.Equals returns true only when both are null.
                if ((object)v1 == null || (object)v2 == null)
                {
                    return object.Equals(v1, v2);
                }

                return v1.Equals(v2);
            }

            public static bool operator !=(StageAndSRFDimension v1, IGraphableEvaluationContextDimension v2)
            {
                // Here v1 == null goes through the == operator above, which settles the null case
                // itself.
                if (v1 == null || (object)v2 == null)
                {
                    return !object.Equals(v1, v2);
                }

                return !v1.Equals(v2);
            }

            public override int GetHashCode()
            {
                // Stage and SRF are weighted 17 and 23; the reference parts are added only when
                // both are set, the same condition under which Label shows them.
                var hashCode = (17 * Stage.GetHashCode()) + (23 * SRF.GetHashCode());
                if (ReferenceStage != null && ReferenceSRF != null)
                {
                    hashCode += (23 * ReferenceStage.GetHashCode()) + (23 * ReferenceSRF.GetHashCode());
                }

                return hashCode;
            }
        }

        public class DataTypeDimension : IGraphableEavaluationContextDimensionForStageTime,IEquatable<IGraphableEvaluationContextDimension>
        {
            /// <summary>
            /// The project is cast with as, so a project that is not an RS3Project leaves RS3Proj
            /// null.
            /// </summary>
            public DataTypeDimension(Project proj, Results.Material resultsMaterial, ulong dataType)
            {
                RS3Proj = proj as RS3Project;
                DataType = dataType;
                ResultsMaterial = resultsMaterial;
            }

            public RS3Project RS3Proj { get; private set; }

            public Results.Material ResultsMaterial { get; set; }

            public ulong DataType { get; set; }

            public string Label 
            {
                get
                {
                    // The name comes from the project's cached results, given this dimension and
                    // the project's units.
                    return RS3Proj.CachedResults.chartingDataTypeToName(this, RS3Proj.Units, true);
                }
            }

            public string getUnits(bool includeBrackets = false, Units.LabelLength labelLength = Units.LabelLength.SHORT)
            {
                // Units depend on both the material and the data type, together with the project's
                // unit settings.
                return Results.DataTypeUnits(ResultsMaterial, DataType, RS3Proj.Units, includeBrackets, labelLength);
            }


            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                var retVal = false;

                var otherDimen = other as DataTypeDimension;
                if (otherDimen != null)
                {
                    // Equal only when both material and data type match; other dimension types
                    // give false.
                    retVal = ResultsMaterial == otherDimen.ResultsMaterial && DataType == otherDimen.DataType;
                }

                return retVal;
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !GetType().Equals(obj.GetType()))
                {
                    return false;
                }

                var dimen = (DataTypeDimension)obj;
                return Equals(dimen);
            }

            public static bool operator ==(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if ((object)v1 == null || (object)v2 == null)
                {
                    return object.Equals(v1, v2);
                }

                return v1.Equals(v2);
            }

            public static bool operator !=(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if (v1 == null || (object)v2 == null)
                {
                    return !object.Equals(v1, v2);
                }

                return !v1.Equals(v2);
            }

            public override int GetHashCode()
            {
                // Material and data type weighted 17 and 23, using the same two fields that Equals
                // compares.
                return (17 * ResultsMaterial.GetHashCode()) + (23 * DataType.GetHashCode());
            }

            /// <summary>
            /// Each flag tests the data type against one fixed code.
            /// </summary>
            public bool IsStageNumberSecondaryData => DataType == 10007ul;
            public bool IsStageTimeSecondaryData => DataType == 10008ul;
        }

        #endregion
    }
}
