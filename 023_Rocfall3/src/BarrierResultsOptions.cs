/*
 * Holds the settings for a barrier results chart: which quantity is plotted, the slider range, the
 * bin count, how values are summarised, and the label, colour and orientation choices.
 * ToSerialObject writes the fields in a fixed order and FromSerialObject reads them back in that
 * same order, so the two methods must always change together. The chosen quantity is kept twice,
 * as a BarrierResultType in SelectedOption and as a Results.IResultType in SelectedResultType;
 * SetDisplayOption sets both from the BarrierDisplayOptions enum and GetDisplayOption maps
 * SelectedOption back. The copy helpers split data settings from display settings so callers can
 * copy either group alone.
 */
using System.Collections.Generic;
using System.Windows.Media;
using static Rocfall3.BarrierResultsOptions;
using static Rocfall3.BarrierResultsOptions.BarrierResultType;

namespace Rocfall3
{
    public class BarrierResultsOptions
    {
        /// <summary>
        /// Neither ToSerialObject nor the copy helpers touch this flag, so a copied or reloaded
        /// instance keeps false.
        /// </summary>
        public bool ChangeAll { get; set; }

        /// <summary>
        /// GetDisplayOption compares this by reference, which works because BarrierResultType has a
        /// private constructor and only its static instances exist.
        /// </summary>
        public BarrierResultType SelectedOption { get; set; }
        /// <summary>
        /// Set alongside SelectedOption only for the five energy and velocity quantities; for the
        /// barrier-only quantities SetDisplayOption leaves it at TotalKineticEnergy.
        /// </summary>
        public Results.IResultType SelectedResultType { get; set; }
        public double BarrierSliderStart { get; set; }
        public double BarrierSliderEnd { get; set; }
        /// <summary>
        /// copyDataProperties can leave this unchanged when asked to skip it, so a target can keep
        /// its own bin count.
        /// </summary>
        public int NumberOfBins { get; set; }
        public eValueDisplayOptions ValueDisplayOption { get; set; }
        /// <summary>
        /// Stored as a whole number and defaults to 95 in the parameterless constructor.
        /// </summary>
        public int PercentileNumber { get; set; }
        /// <summary>
        /// The display settings from here down are public fields, not properties, and are grouped
        /// together by copyDisplayOptions.
        /// </summary>
        public eValueLabel DisplayValueLabel;
        public eChartOrientation DisplayChartOrientation;
        public bool FlipOrientation;
        /// <summary>
        /// The four colours are saved as text from Color.ToString and parsed back with
        /// ColorConverter when loading.
        /// </summary>
        public Color LabelTextColour;
        public Color LabelBackgroundColour;
        public Color PositiveColour;
        public Color NegativeColour;
        public int LabelFontSize;
        public double LengthScaleFactor;
        public double BarHeightPercentage;

        /// <summary>
        /// Defaults: total kinetic energy shown over the full 0 to 1 slider span with 20 bins,
        /// maximum values, min/max labels, normal orientation, and 100 percent bar height.
        /// </summary>
        public BarrierResultsOptions()
        {
            SelectedResultType = Results.ResultType.TotalKineticEnergy;
            SelectedOption = TotalKineticEnergy;
            BarrierSliderStart = 0.0;
            BarrierSliderEnd = 1.0;
            NumberOfBins = 20;
            ValueDisplayOption = eValueDisplayOptions.Max;
            PercentileNumber = 95;
            DisplayValueLabel = eValueLabel.MinMax;
            DisplayChartOrientation = eChartOrientation.Normal;
            FlipOrientation = false;
            LabelTextColour = Colors.White;
            LabelBackgroundColour = Colors.Gray;
            PositiveColour = Colors.Orange;
            NegativeColour = Colors.Purple;
            LabelFontSize = 8;
            LengthScaleFactor = 1.0;
            BarHeightPercentage = 100.0;
        }

        /// <summary>
        /// Copies every serialised field through copyAllProperties with skipNumberOfBins left
        /// false.
        /// </summary>
        public BarrierResultsOptions(BarrierResultsOptions other)
        {
            copyAllProperties(other);
        }

        /// <summary>
        /// Writes 17 values in a fixed order onto shObject and returns the same element, so
        /// FromSerialObject must read the same types in the same sequence.
        /// </summary>
        public LORRAVIA.SerialHierarchicalObjectElement ToSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Both selections are saved as label strings rather than as positions, so renaming a
            // BarrierResultType label means older saved files no longer match it when loaded.
            shObject.Write(SelectedResultType.FileLabel);
            shObject.Write(SelectedOption.label);
            shObject.Write(BarrierSliderStart);
            shObject.Write(BarrierSliderEnd);
            shObject.Write(NumberOfBins);
            shObject.WriteEnum<eValueDisplayOptions>(ValueDisplayOption);
            shObject.Write(PercentileNumber);
            shObject.WriteEnum<eValueLabel>(DisplayValueLabel);
            shObject.WriteEnum<eChartOrientation>(DisplayChartOrientation);
            shObject.Write(FlipOrientation);
            // Color.ToString gives a hex form such as "#FFFFFFFF" for white, which
            // ColorConverter.ConvertFromString accepts when reading.
            shObject.Write(LabelTextColour.ToString());
            shObject.Write(LabelBackgroundColour.ToString());
            shObject.Write(PositiveColour.ToString());
            shObject.Write(NegativeColour.ToString());
            shObject.Write(LabelFontSize);
            shObject.Write(LengthScaleFactor);
            shObject.Write(BarHeightPercentage);
            return shObject;
        }

        /// <summary>
        /// Reads values in the order ToSerialObject wrote them; a missing or extra read would shift
        /// every later field onto the wrong value.
        /// </summary>
        public void FromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            SelectedResultType = Results.ResultType.getResultTypeByFileLabel(shObject.ReadString());
            // Resolved through the nested BarrierResultType lookup, so an unknown label loads as
            // TotalKineticEnergy.
            SelectedOption = getResultTypeByFileLabel(shObject.ReadString());
            BarrierSliderStart = shObject.ReadDouble();
            BarrierSliderEnd = shObject.ReadDouble();
            NumberOfBins = shObject.ReadInt32();
            ValueDisplayOption = shObject.ReadEnum<eValueDisplayOptions>();
            PercentileNumber = shObject.ReadInt32();
            DisplayValueLabel = shObject.ReadEnum<eValueLabel>();
            DisplayChartOrientation = shObject.ReadEnum<eChartOrientation>();
            FlipOrientation = shObject.ReadBoolean();
            // ConvertFromString returns an object, hence the cast to Color.
            LabelTextColour = (Color)ColorConverter.ConvertFromString(shObject.ReadString());
            LabelBackgroundColour = (Color)ColorConverter.ConvertFromString(shObject.ReadString());
            PositiveColour = (Color)ColorConverter.ConvertFromString(shObject.ReadString());
            NegativeColour = (Color)ColorConverter.ConvertFromString(shObject.ReadString());
            LabelFontSize = shObject.ReadInt32();
            LengthScaleFactor = shObject.ReadDouble();
            BarHeightPercentage = shObject.ReadDouble();
        }

        /// <summary>
        /// skipNumberOfBins only affects the data step, since the display group has no bin count.
        /// </summary>
        public void copyAllProperties(BarrierResultsOptions other, bool skipNumberOfBins = false)
        {
            copyDataProperties(other, skipNumberOfBins);
            copyDisplayOptions(other);
        }

        /// <summary>
        /// The result-type values are references, so after the copy both instances point to the
        /// same result-type objects.
        /// </summary>
        public void copyDataProperties(BarrierResultsOptions other, bool skipNumberOfBins = false)
        {
            SelectedResultType = other.SelectedResultType;
            SelectedOption = other.SelectedOption;
            BarrierSliderStart = other.BarrierSliderStart;
            BarrierSliderEnd = other.BarrierSliderEnd;
            // When skipNumberOfBins is true the target keeps its current NumberOfBins while every
            // other data setting is copied.
            if (!skipNumberOfBins)
            {
                NumberOfBins = other.NumberOfBins;
            }
            ValueDisplayOption = other.ValueDisplayOption;
            PercentileNumber = other.PercentileNumber;
        }

        /// <summary>
        /// Color is a value type, so each colour is copied, not shared, between the two instances.
        /// </summary>
        public void copyDisplayOptions(BarrierResultsOptions other)
        {
            DisplayValueLabel = other.DisplayValueLabel;
            DisplayChartOrientation = other.DisplayChartOrientation;
            FlipOrientation = other.FlipOrientation;
            LabelTextColour = other.LabelTextColour;
            LabelBackgroundColour = other.LabelBackgroundColour;
            PositiveColour = other.PositiveColour;
            NegativeColour = other.NegativeColour;
            LabelFontSize = other.LabelFontSize;
            LengthScaleFactor = other.LengthScaleFactor;
            BarHeightPercentage = other.BarHeightPercentage;
        }

        /// <summary>
        /// A fixed set of named quantities, each paired with the unit type its values are measured
        /// in; the private constructor means the eleven static instances below are the only ones.
        /// </summary>
        public class BarrierResultType
        {
            public LORRAVIA.Unit.UnitType unit { get; }
            public string label { get; }

            private BarrierResultType(LORRAVIA.Unit.UnitType unitType, string labelName)
            {
                unit = unitType;
                label = labelName;
            }

            /// <summary>
            /// Each label also serves as the identifier written to saved files, so it must stay
            /// unique among these instances.
            /// </summary>
            public static readonly BarrierResultType TotalKineticEnergy = new BarrierResultType(LORRAVIA.Unit.UnitType.ENERGY, "Total Kinetic Energy");
            public static readonly BarrierResultType TranslationalKineticEnergy = new BarrierResultType(LORRAVIA.Unit.UnitType.ENERGY, "Translational Kinetic Energy");
            public static readonly BarrierResultType RotationalKineticEnergy = new BarrierResultType(LORRAVIA.Unit.UnitType.ENERGY, "Rotational Kinetic Energy");
            public static readonly BarrierResultType TranslationalVelocity = new BarrierResultType(LORRAVIA.Unit.UnitType.LENGTH_PER_TIME, "Translational Velocity");
            public static readonly BarrierResultType RotationalVelocity = new BarrierResultType(LORRAVIA.Unit.UnitType.ANGLE_PER_TIME, "Rotational Velocity");
            public static readonly BarrierResultType ImpactHeight = new BarrierResultType(LORRAVIA.Unit.UnitType.LENGTH, "Impact Height");
            public static readonly BarrierResultType ImpactAngle = new BarrierResultType(LORRAVIA.Unit.UnitType.ANGLE, "Impact Angle");
            public static readonly BarrierResultType ImpactAngleAbs = new BarrierResultType(LORRAVIA.Unit.UnitType.ANGLE, "Impact Angle (Absolute)");
            public static readonly BarrierResultType HeightOverBarrier = new BarrierResultType(LORRAVIA.Unit.UnitType.LENGTH, "Height Over Barrier");
            public static readonly BarrierResultType NumHits = new BarrierResultType(LORRAVIA.Unit.UnitType.UNITLESS, "Number of Hits");
            public static readonly BarrierResultType NumRocksOverBarrier = new BarrierResultType(LORRAVIA.Unit.UnitType.UNITLESS, "Number of Rocks Over Barrier");

            /// <summary>
            /// getResultTypeByFileLabel searches only this list, so a new instance must be added
            /// here or saved files naming it will load as TotalKineticEnergy.
            /// </summary>
            public static IEnumerable<BarrierResultType> GetAllDisplayOptions()
            {
                yield return TotalKineticEnergy;
                yield return TranslationalKineticEnergy;
                yield return RotationalKineticEnergy;
                yield return TranslationalVelocity;
                yield return RotationalVelocity;
                yield return ImpactHeight;
                yield return ImpactAngle;
                yield return ImpactAngleAbs;
                yield return HeightOverBarrier;
                yield return NumHits;
                yield return NumRocksOverBarrier;
            }

            /// <summary>
            /// Linear search on an exact, case-sensitive label match; for example "Impact Angle
            /// (Absolute)" returns ImpactAngleAbs, while null or any unmatched text falls through
            /// to TotalKineticEnergy.
            /// </summary>
            public static BarrierResultType getResultTypeByFileLabel(string fileLabel)
            {
                foreach(BarrierResultType r in GetAllDisplayOptions())
                {
                    if(r.label == fileLabel)
                    {
                        return r;
                    }
                }

                return TotalKineticEnergy; 
            }
        }

        /// <summary>
        /// Has one member for each BarrierResultType instance, declared in the same order; its
        /// attribute labels are separate text and differ for ImpactAngleAbs, where the enum has
        /// "Impact Angle (Abs)" and the instance label is "Impact Angle (Absolute)".
        /// </summary>
        public enum BarrierDisplayOptions
        {
            [LORRAVIA.DescriptionWithFileLabel("Total Kinetic Energy", "Total Kinetic Energy")]
            TotalKineticEnergy,

            [LORRAVIA.DescriptionWithFileLabel("Translational Kinetic Energy", "Translational Kinetic Energy")]
            TranslationalKineticEnergy,

            [LORRAVIA.DescriptionWithFileLabel("Rotational Kinetic Energy", "Rotational Kinetic Energy")]
            RotationalKineticEnergy,

            [LORRAVIA.DescriptionWithFileLabel("Translational Velocity", "Translational Velocity")]
            TranslationalVelocity,

            [LORRAVIA.DescriptionWithFileLabel("Rotational Velocity", "Rotational Velocity")]
            RotationalVelocity,

            [LORRAVIA.DescriptionWithFileLabel("Impact Height", "Impact Height")]
            ImpactHeight,

            [LORRAVIA.DescriptionWithFileLabel("Impact Angle", "Impact Angle")]
            ImpactAngle,

            [LORRAVIA.DescriptionWithFileLabel("Impact Angle (Abs)", "Impact Angle (Abs)")]
            ImpactAngleAbs,

            [LORRAVIA.DescriptionWithFileLabel("Height Over Barrier", "Height Over Barrier")]
            HeightOverBarrier,

            [LORRAVIA.DescriptionWithFileLabel("Number of Hits", "Number of Hits")]
            NumberOfHits,

            [LORRAVIA.DescriptionWithFileLabel("Number of Rocks Over Barrier", "Number of Rocks Over Barrier")]
            NumberOfRocksOverBarrier,
        }
        /// <summary>
        /// Yields the enum members in declaration order, matching the order of
        /// BarrierResultType.GetAllDisplayOptions.
        /// </summary>
        public static IEnumerable<BarrierDisplayOptions> GetAllDisplayOptions()
        {
            yield return BarrierDisplayOptions.TotalKineticEnergy;
            yield return BarrierDisplayOptions.TranslationalKineticEnergy;
            yield return BarrierDisplayOptions.RotationalKineticEnergy;
            yield return BarrierDisplayOptions.TranslationalVelocity;
            yield return BarrierDisplayOptions.RotationalVelocity;
            yield return BarrierDisplayOptions.ImpactHeight;
            yield return BarrierDisplayOptions.ImpactAngle;
            yield return BarrierDisplayOptions.ImpactAngleAbs;
            yield return BarrierDisplayOptions.HeightOverBarrier;
            yield return BarrierDisplayOptions.NumberOfHits;
            yield return BarrierDisplayOptions.NumberOfRocksOverBarrier;
        }

        /// <summary>
        /// Both selections are reset first, so the barrier-only choices end with SelectedResultType
        /// at TotalKineticEnergy and any value the switch does not list leaves both at their total
        /// kinetic energy defaults.
        /// </summary>
        public void SetDisplayOption(BarrierDisplayOptions selected)
        {
            SelectedOption = TotalKineticEnergy;
            SelectedResultType = Results.ResultType.TotalKineticEnergy;

            switch (selected)
            {
                // The five kinetic energy and velocity cases set a matching Results.ResultType as
                // well as the BarrierResultType.
                case BarrierDisplayOptions.TotalKineticEnergy:
                    {
                        SelectedResultType = Results.ResultType.TotalKineticEnergy;
                        SelectedOption = TotalKineticEnergy;
                        break;
                    }
                case BarrierDisplayOptions.TranslationalKineticEnergy:
                    {
                        SelectedResultType = Results.ResultType.TranslationalKineticEnergy;
                        SelectedOption = TranslationalKineticEnergy;
                        break;
                    }
                case BarrierDisplayOptions.RotationalKineticEnergy:
                    {
                        SelectedResultType = Results.ResultType.RotationalKineticEnergy;
                        SelectedOption = RotationalKineticEnergy;
                        break;
                    }
                case BarrierDisplayOptions.TranslationalVelocity:
                    {
                        SelectedResultType = Results.ResultType.TranslationalVelocity;
                        SelectedOption = TranslationalVelocity;
                        break;
                    }
                case BarrierDisplayOptions.RotationalVelocity:
                    {
                        SelectedResultType = Results.ResultType.RotationalVelocity;
                        SelectedOption = RotationalVelocity;
                        break;
                    }
                // From here on only SelectedOption changes; for example ImpactHeight gives
                // SelectedOption ImpactHeight with SelectedResultType still TotalKineticEnergy.
                case BarrierDisplayOptions.ImpactHeight:
                    {
                        SelectedOption = BarrierResultType.ImpactHeight;
                        break;
                    }
                case BarrierDisplayOptions.ImpactAngle:
                    {
                        SelectedOption = BarrierResultType.ImpactAngle;
                        break;
                    }
                case BarrierDisplayOptions.ImpactAngleAbs:
                    {
                        SelectedOption = BarrierResultType.ImpactAngleAbs;
                        break;
                    }
                case BarrierDisplayOptions.HeightOverBarrier:
                    {
                        SelectedOption = BarrierResultType.HeightOverBarrier;
                        break;
                    }
                case BarrierDisplayOptions.NumberOfHits:
                    {
                        SelectedOption = NumHits;
                        break;
                    }
                case BarrierDisplayOptions.NumberOfRocksOverBarrier:
                    {
                        SelectedOption = NumRocksOverBarrier;
                        break;
                    }
            }
        }

        /// <summary>
        /// Reverses SetDisplayOption by comparing SelectedOption against each static instance in
        /// turn, so passing any of the eleven enum values to SetDisplayOption and then calling this
        /// returns that same value.
        /// </summary>
        public BarrierDisplayOptions GetDisplayOption() 
        {
            // Default returned when SelectedOption matches none of the instances, for example when
            // it is null.
            BarrierDisplayOptions option = BarrierDisplayOptions.TotalKineticEnergy;
            if(SelectedOption == TotalKineticEnergy)
            {
                option = BarrierDisplayOptions.TotalKineticEnergy;
            }
            else if (SelectedOption == TranslationalKineticEnergy)
            {
                option = BarrierDisplayOptions.TranslationalKineticEnergy;
            }
            else if (SelectedOption == RotationalKineticEnergy)
            {
                option = BarrierDisplayOptions.RotationalKineticEnergy;
            }
            else if(SelectedOption == TranslationalVelocity)
            {
                option = BarrierDisplayOptions.TranslationalVelocity;
            }
            else if(SelectedOption == RotationalVelocity)
            {
                option = BarrierDisplayOptions.RotationalVelocity;
            }
            else if(SelectedOption == ImpactHeight)
            {
                option = BarrierDisplayOptions.ImpactHeight;
            }
            else if(SelectedOption == ImpactAngle)
            {
                option = BarrierDisplayOptions.ImpactAngle;
            }
            else if(SelectedOption == ImpactAngleAbs)
            {
                option = BarrierDisplayOptions.ImpactAngleAbs;
            }
            else if(SelectedOption == HeightOverBarrier)
            {
                option = BarrierDisplayOptions.HeightOverBarrier;
            }
            else if(SelectedOption == NumHits)
            {
                option = BarrierDisplayOptions.NumberOfHits;
            }
            else if(SelectedOption == NumRocksOverBarrier)
            {
                option = BarrierDisplayOptions.NumberOfRocksOverBarrier;
            }

            return option;
        }

        /// <summary>
        /// How the values for each bin are summarised; the two groups below split Max and
        /// Percentile from Frequency.
        /// </summary>
        public enum eValueDisplayOptions
        {
            [LORRAVIA.DescriptionWithFileLabel("Max", "Max")]
            Max,

            [LORRAVIA.DescriptionWithFileLabel("Percentile", "Percentile")]
            Percentile,

            [LORRAVIA.DescriptionWithFileLabel("Frequency", "Frequency")]
            Frequency
        }
        /// <summary>
        /// All three summary modes in declaration order.
        /// </summary>
        public static IEnumerable<eValueDisplayOptions> GetAllValueOptions()
        {
            yield return eValueDisplayOptions.Max;
            yield return eValueDisplayOptions.Percentile;
            yield return eValueDisplayOptions.Frequency;
        }

        /// <summary>
        /// The summary modes that yield a numeric value, without Frequency.
        /// </summary>
        public static IEnumerable<eValueDisplayOptions> GetNumericValueOptions()
        {
            yield return eValueDisplayOptions.Max;
            yield return eValueDisplayOptions.Percentile;
        }

        /// <summary>
        /// The frequency mode on its own, as a one-item list.
        /// </summary>
        public static IEnumerable<eValueDisplayOptions> GetFreqValueOptions()
        {
            yield return eValueDisplayOptions.Frequency;
        }

        /// <summary>
        /// Chooses whether bars carry no value labels or min/max labels.
        /// </summary>
        public enum eValueLabel
        {
            [LORRAVIA.DescriptionWithFileLabel("None", "None")]
            None,

            [LORRAVIA.DescriptionWithFileLabel("Min / Max", "Min / Max")]
            MinMax
        }
        /// <summary>
        /// Both label choices in declaration order, for filling a selection list.
        /// </summary>
        public static IEnumerable<eValueLabel> GetDisplayValueLabelOptions()
        {
            yield return eValueLabel.None;
            yield return eValueLabel.MinMax;
        }

        /// <summary>
        /// Chart direction, set either relative to the barrier or to the fixed horizontal and
        /// vertical axes.
        /// </summary>
        public enum eChartOrientation
        {
            [LORRAVIA.DescriptionWithFileLabel("Normal to Barrier", "Normal to Barrier")]
            Normal,

            [LORRAVIA.DescriptionWithFileLabel("Parallel to Barrier", "Parallel to Barrier")]
            Parallel, 

            [LORRAVIA.DescriptionWithFileLabel("Horizontal", "Horizontal")]
            Horizontal, 

            [LORRAVIA.DescriptionWithFileLabel("Vertical", "Vertical")]
            Vertical
        }
        /// <summary>
        /// All four orientations in declaration order.
        /// </summary>
        public static IEnumerable<eChartOrientation> GetDisplayChartOrientationOptions()
        {
            yield return eChartOrientation.Normal;
            yield return eChartOrientation.Parallel;
            yield return eChartOrientation.Horizontal;
            yield return eChartOrientation.Vertical;
        }
    }
}
