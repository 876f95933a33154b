/*
 * Base for two-point annotations that carry a text label. It holds the label's border pen,
 * background pen, text brush, font and number format. The constructor sets defaults, and
 * AnnotationLabeledDisplaySettings replaces them along with the arrow-end flags. FormattedVal
 * turns measured numbers into label text using the configured decimal places.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LORRAVIA
{
    public abstract class AnnotationLabeledEntity : AnnotationTwoPointEntity
    {
        /// <summary>
        /// Stays null until labeled settings are applied; FormattedVal picks its format string
        /// based on whether this is set.
        /// </summary>
        System.Globalization.NumberFormatInfo numFormatInfo;

        protected AnnotationLabeledEntity( Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings ) : base( polyline, node, context, entDisplaySettings )
        {
            // The base constructor has already called the virtual DisplaySettingsUpdated, so these
            // assignments overwrite whatever it set; derived classes must apply their settings
            // again after this body runs.
            labelBorderPen = null;
            labelBackgroundPen = null;
            labelTextBrush = null;
            showUnits = true;
            decimalPlaces = 3;

            typeFace = new Typeface( AnnotationPolyEntity.DEFAULT_FONT_NAME );
            fontSize = LORRAVIADisplaySettings.GetDefaultFontSize();
        }

        protected bool showUnits { get; set; }
        protected int decimalPlaces { get; set; }
        protected Pen labelBorderPen { get; set; }
        protected Pen labelBackgroundPen { get; set; }
        protected SolidColorBrush labelTextBrush { get; set; }
        protected Typeface typeFace { get; set; }
        protected double fontSize { get; set; }

        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            if ( entDisplaySettings != null)
            {
                if (  entDisplaySettings is AnnotationLabeledDisplaySettings labeledDisplaySettings )
                {
                    // Pens and brush are frozen, making them immutable so they can be shared by
                    // every draw call without being changed afterward.
                    labelBorderPen = new Pen(new SolidColorBrush(labeledDisplaySettings.LabelBorder), labeledDisplaySettings.LabelBorderThickness);
                    labelBorderPen.Freeze();
                    labelBackgroundPen = new Pen(new SolidColorBrush(labeledDisplaySettings.LabelBackgroundColor), labeledDisplaySettings.LabelBorderThickness);
                    labelBackgroundPen.Freeze();
                    labelTextBrush = new SolidColorBrush(labeledDisplaySettings.LabelFontColor);
                    labelTextBrush.Freeze();
                    fontSize = labeledDisplaySettings.LabelFontSize;
                    typeFace = new Typeface(new FontFamily(labeledDisplaySettings.LabelFont), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    showUnits = labeledDisplaySettings.ShowUnits;
                    decimalPlaces = labeledDisplaySettings.LabelDecimalPlaces;
                    // "F" without a precision takes its digit count from NumberDecimalDigits; with
                    // decimalPlaces = 2, the value 3.14159 formats as "3.14".
                    numFormatInfo = new System.Globalization.NumberFormatInfo() { NumberDecimalDigits = decimalPlaces };

                    DrawArrowAtHead = labeledDisplaySettings.ArrowAtHead;
                    DrawArrowAtTail = labeledDisplaySettings.ArrowAtTail;
                }
            }
        }

        /// <summary>
        /// Without a configured format, the value falls back to three decimals in the current
        /// culture, e.g. 12.5 becomes "12.500".
        /// </summary>
        protected string FormattedVal( double val )
        {
            if (numFormatInfo != null)
                return String.Format(numFormatInfo, "{0:F}", val );
            return String.Format(numFormatInfo, "{0:F3}", val );
        }
    }
}
