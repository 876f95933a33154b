/*
 * Snap settings dialog model for imported line segments: snap method, integer tolerance, and
 * whether unsnapped segments are removed. The method list is built once in the constructor from
 * the feature context. Direction comes first, with a pile or bolt wording, followed by Closest
 * point, and Direction is selected initially.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Pairs a snap method with the label shown for it in a picker.
    /// </summary>
    public sealed class SnapMethodOption
    {
        public SnapMethodOption(LineSegmentSnapMethodType value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public LineSegmentSnapMethodType Value { get; }
        public string DisplayText { get; }
    }

    public class SnapSettingsVM : DialogViewModelBase
    {
        /// <summary>
        /// Used both as the constructor default and by the pile import option model.
        /// </summary>
        public const int DefaultSnapTolerance = 10;

        private LineSegmentSnapMethodType _snapMethod;
        private int _snapTolerance;
        private bool _removeUnsnappedSegments;

        public override string DefaultTitle => "Snap Settings";

        public SnapSettingsVM(int snapTolerance = DefaultSnapTolerance, LineSegmentSnapFeatureContext featureContext = LineSegmentSnapFeatureContext.Pile)
        {
            _snapMethod = LineSegmentSnapMethodType.Direction;
            _snapTolerance = snapTolerance;
            SnapMethodOptions = BuildSnapMethodOptions(featureContext);
        }

        public IReadOnlyList<SnapMethodOption> SnapMethodOptions { get; }

        public LineSegmentSnapMethodType SnapMethod
        {
            get => _snapMethod;
            set
            {
                // SnapMethod notifies only on a real change, while SnapTolerance and
                // RemoveUnsnappedSegments below notify on every set.
                if (_snapMethod != value)
                {
                    _snapMethod = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int SnapTolerance
        {
            get => _snapTolerance;
            set
            {
                // There is no range check: any integer, zero or negative included, is stored.
                _snapTolerance = value;
                NotifyPropertyChanged();
            }
        }

        public bool RemoveUnsnappedSegments
        {
            get => _removeUnsnappedSegments;
            set
            {
                _removeUnsnappedSegments = value;
                NotifyPropertyChanged();
            }
        }

        private static IReadOnlyList<SnapMethodOption> BuildSnapMethodOptions(LineSegmentSnapFeatureContext featureContext)
        {
            string directionText;

            switch (featureContext)
            {
                case LineSegmentSnapFeatureContext.Pile:
                    directionText = "Intersection point (in Pile Direction)";
                    break;
                case LineSegmentSnapFeatureContext.Bolt:
                    directionText = "Intersection point (in Bolt Direction)";
                    break;
                default:
                    // Contexts other than Pile and Bolt throw here, which makes the constructor
                    // fail.
                    throw new InvalidOperationException();
            }

            var directionText1 = directionText;

            return new[]
            {
                new SnapMethodOption(LineSegmentSnapMethodType.Direction, directionText1),
                new SnapMethodOption(LineSegmentSnapMethodType.ClosestPoint, "Closest point")
            };
        }
    }
}
