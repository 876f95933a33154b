using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// Represents an evaluation context of a SSR RS3 Analysis
    /// </summary>
    public class SSRGraphableEvaluationContext : LORRAVIA.IGraphableEvaluationContext
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SSRGraphableEvaluationContext()
        {
            // The convergence dimension starts as not converged, so Label reads "Failed to
            // Converge" until a caller sets Converged.
            Convergence = new ConvergenceDimension(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Dimension indicating if the SSR context converged
        /// </summary>
        public ConvergenceDimension Convergence { get; private set; }

        #endregion

        #region IGraphableEvaluationContext

        public System.Collections.Generic.IEnumerable<LORRAVIA.IGraphableEvaluationContextDimension> Dimensions
        {
            get
            {
                // The list is built on first read and then reused, so it holds this same
                // Convergence instance; Convergence is never reassigned after construction, so the
                // cached list stays in step.
                if (_dimensions == null)
                {
                    _dimensions = new List<LORRAVIA.IGraphableEvaluationContextDimension>(1);
                    _dimensions.Add(Convergence);
                }

                return _dimensions;
            }
        }

        /// <summary>
        /// This must match the size of Dimensions and the one index getDimension accepts.
        /// </summary>
        public int NumDimensions => 1;

        public string Label => Convergence.Label;

        /// <summary>
        /// The chart title is always empty; Label carries the text instead.
        /// </summary>
        public string ChartTitle => string.Empty;

        /// <summary>
        /// Only index 0 is valid and returns Convergence; any other index, negative or too large,
        /// returns null rather than throwing.
        /// </summary>
        public LORRAVIA.IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            LORRAVIA.IGraphableEvaluationContextDimension dimension = null;
            if (dimensionIndex == 0)
                dimension = Convergence;

            return dimension;
        }

        #endregion

        #region Members

        private List<LORRAVIA.IGraphableEvaluationContextDimension> _dimensions;

        #endregion

        #region Nested Classes

        /// <summary>
        /// Represents the convergence dimension in an evaluation context of an RS3 analysis.
        /// </summary>
        public class ConvergenceDimension : LORRAVIA.IGraphableEvaluationContextDimension, IEquatable<LORRAVIA.IGraphableEvaluationContextDimension>
        {
            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="converged">Indicates if the analysis converged</param>
            public ConvergenceDimension(bool converged)
            {
                Converged = converged;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Indicates if the analysis converged
            /// </summary>
            public bool Converged { get; set; }

            #endregion

            #region IGraphableEvaluationContextDimension

            /// <summary>
            /// Label of the dimension
            /// </summary>
            public string Label => (Converged) ? "Converged" : "Failed to Converge";

            #endregion

            #region Object Implementation

            /// <summary>
            /// Determines if this Convergence object is equal to the object passed in
            /// </summary>
            /// <param name="other">Object to compare to</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public bool Equals(LORRAVIA.IGraphableEvaluationContextDimension other)
            {
                // Any dimension that is not a ConvergenceDimension, including an SSRDimension or
                // null, compares unequal.
                bool equals = false; //'other' should either be null, a IGraphableEvaluationContextDimension, or a ConvergenceDimension from above

                //Make sure 'other' is not null, and is an appropriate type
                if (other is ConvergenceDimension _other)
                {
                    // Two convergence dimensions are equal exactly when their Converged flags
                    // match, so every converged instance equals every other converged one.
                    equals = Converged == _other.Converged;
                }

                return equals;
            }

            /// <summary>
            /// Determines if this Convergence object is equal to the object passed in
            /// </summary>
            /// <param name="obj">Object to compare to</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                //We want to make sure the objects are null, or are the same type, before we cast it
                if (null == obj || !this.GetType().Equals(obj.GetType()))
                    return false;

                //Cast it
                var other = (ConvergenceDimension) obj;

                //Call overloaded Equals function
                return this.Equals(other);
            }

            /// <summary>
            /// Overridden equality operator for comparison between a objects of this type and the base IGraphableEvaluationContextDimension
            /// </summary>
            /// <param name="v1">Object 1 </param>
            /// <param name="v2">Object 2</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public static bool operator == (ConvergenceDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
            {
                // If either side is null, the result is true only when both are null; this avoids
                // calling Equals on a null reference.
                if (v1 is null || v2 is null)
                    return Object.Equals(v1, v2);

                return v1.Equals(v2);
            }

            /// <summary>
            /// Overridden "not equal" operator for comparison between a objects of this type and the base IGraphableEvaluationContextDimension
            /// </summary>
            /// <param name="v1">Object 1 </param>
            /// <param name="v2">Object 2</param>
            /// <returns>True if the objects are NOT equal, false otherwise.</returns>
            public static bool operator != (ConvergenceDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
            {
                // Inside this operator, v2 == null resolves to reference comparison on the
                // interface type, so it does not recurse into this operator.
                if (v1 is null || v2 == null)
                    return !Object.Equals(v1, v2);

                return !v1.Equals(v2);
            }

            /// <summary>
            /// The hash uses only Converged, which keeps it consistent with Equals; because
            /// Converged has a public setter, changing it while the object is a dictionary key
            /// moves it to another bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return Converged.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Represents a dimension in an evaluation context of an RS3 analysis.
        /// </summary>
        public class SSRDimension : LORRAVIA.IGraphableEvaluationContextDimension, IEquatable<LORRAVIA.IGraphableEvaluationContextDimension>
        {
            #region Nested Enumerations

            /// <summary>
            /// Dimension types for an SSR context
            /// </summary>
            public enum DimensionEnum
            {
                /// <summary>
                /// Max total displacement
                /// </summary>
                MAX_TOTAL_DISPLACEMENT,
                /// <summary>
                /// Strength Reduction Factor
                /// </summary>
                SRF,
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="dimension">Dimension type</param>
            /// <param name="units">Unit system to use when display the dimension label</param>
            public SSRDimension(DimensionEnum dimension, LORRAVIA.Units units)
            {
                // The units are used only for the displacement label and do not take part in
                // equality or hashing.
                Dimension = dimension;
                Units = units;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Dimension
            /// </summary>
            public DimensionEnum Dimension { get; set; }
            /// <summary>
            /// Unit System
            /// </summary>
            public LORRAVIA.Units Units { get; set; }

            #endregion

            #region IGraphableEvaluationContextDimension

            /// <summary>
            /// Label of the dimension
            /// </summary>
            public string Label
            {
                // The label is rebuilt on every read, so changing Units is reflected at once.
                get
                {
                    string label = null;
                    switch (Dimension)
                    {
                        case DimensionEnum.MAX_TOTAL_DISPLACEMENT:
                            // For example, with a short length label of "m" this yields "Maximum
                            // Total Displacement [m]".
                            label = "Maximum Total Displacement [" + Units.length(LORRAVIA.Units.LabelLength.SHORT) + "]";
                            break;
                        case DimensionEnum.SRF:
                            label = "Strength Reduction Factor";
                            break;
                        // A DimensionEnum value with no case leaves the label null.
                        default:
                            break;
                    }

                    return label;
                }
            }

            #endregion

            #region Object Implementation

            /// <summary>
            /// Determines if this SSRDimension object is equal to the object passed in
            /// </summary>
            /// <param name="other">Object to compare to</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public bool Equals(LORRAVIA.IGraphableEvaluationContextDimension other)
            {
                bool equals = false; //'other' should either be null, a IGraphableEvaluationContextDimension, or a SSRDimension from above

                //Make sure 'other' is not null, and is an appropriate type
                if (other is SSRDimension _other)
                {
                    // Equality compares the Dimension only; two SSRDimensions with different Units
                    // are still equal.
                    equals = Dimension == _other.Dimension;
                }

                return equals;
            }

            /// <summary>
            /// Determines if this SSRDimension object is equal to the object passed in
            /// </summary>
            /// <param name="obj">Object to compare to</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                //We want to make sure the objects are null, or are the same type, before we cast it
                if (null == obj || !this.GetType().Equals(obj.GetType()))
                    return false;

                //Cast it
                var other = (SSRDimension) obj;

                //Call overloaded Equals function
                return this.Equals(other);
            }

            /// <summary>
            /// Overridden equality operator for comparison between a objects of this type and the base IGraphableEvaluationContextDimension
            /// </summary>
            /// <param name="v1">Object 1 </param>
            /// <param name="v2">Object 2</param>
            /// <returns>True if the objects are equal, false otherwise.</returns>
            public static bool operator ==(SSRDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
            {
                if (v1 is null || v2 is null)
                    return Object.Equals(v1, v2);

                return v1.Equals(v2);
            }

            /// <summary>
            /// Overridden "not equal" operator for comparison between a objects of this type and the base IGraphableEvaluationContextDimension
            /// </summary>
            /// <param name="v1">Object 1 </param>
            /// <param name="v2">Object 2</param>
            /// <returns>True if the objects are NOT equal, false otherwise.</returns>
            public static bool operator !=(SSRDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
            {
                // Inside this operator, v1 == null binds to the == operator declared above, which
                // takes its null branch, so it does not recurse.
                if (v1 == null || v2 == null)
                    return !Object.Equals(v1, v2);

                return !v1.Equals(v2);
            }

            /// <summary>
            /// The hash depends only on Dimension, matching Equals, so Units can change without
            /// affecting the hash.
            /// </summary>
            public override int GetHashCode()
            {
                return Dimension.GetHashCode();
            }


            #endregion
        }
        #endregion
    }
}
