/*
 * Lists the annotation kinds, each tagged with a display name and a file label. Every file label
 * here is distinct, so each label maps to exactly one kind.
 */
namespace LORRAVIA
{
    /// <summary>
    /// Values run from 0 in declaration order, so inserting or reordering members changes the
    /// number of every later member.
    /// </summary>
    public enum eAnnotationType
    {
        /// <summary>
        /// First member, so its value 0 is the enum's default.
        /// </summary>
        [DescriptionWithFileLabel("Arrow", "AnnotationArrow")]
        ANNOTATION_ARROW,
        [DescriptionWithFileLabel("Text Box", "AnnotationTextBox")]
        ANNOTATION_TEXT_BOX,
        [DescriptionWithFileLabel("Axes", "AnnotationAxes")]
        ANNOTATION_AXES,
        [DescriptionWithFileLabel("Image", "AnnotationImage")]
        ANNOTATION_IMAGE,
        [DescriptionWithFileLabel("Polyline", "AnnotationPolyline")]
        ANNOTATION_POLYLINE,
        [DescriptionWithFileLabel("Polygon", "AnnotationPolygon")]
        ANNOTATION_POLYGON,
        [DescriptionWithFileLabel("Dimension Length", "AnnotationDimensionLength")]
        ANNOTATION_DIM_LENGTH,
        [DescriptionWithFileLabel("Dimension X", "AnnotationDimensionX")]
        ANNOTATION_DIM_X,
        [DescriptionWithFileLabel("Dimension Y", "AnnotationDimensionY")]
        ANNOTATION_DIM_Y,
        [DescriptionWithFileLabel("Dimension Angle", "AnnotationDimensionAngle")]
        ANNOTATION_DIM_ANGLE,
        /// <summary>
        /// Its own file label: it once shared "AnnotationLine" with ANNOTATION_LINE, and a file
        /// with that label loads as a line.
        /// </summary>
        [DescriptionWithFileLabel("Dimension Ratio", "AnnotationDimensionRatio")]
        ANNOTATION_DIM_RATIO,
        [DescriptionWithFileLabel("Line", "AnnotationLine")]
        ANNOTATION_LINE,
        [DescriptionWithFileLabel("Measure", "AnnotationMeasure")]
        ANNOTATION_MEASURE,
        [DescriptionWithFileLabel("Rectangle", "AnnotationRectangle")]
        ANNOTATION_RECTANGLE,
        [DescriptionWithFileLabel("Circle", "AnnotationCircle")]
        ANNOTATION_CIRCLE,
        /// <summary>
        /// Last member, so new kinds appended after it leave the values of all existing members
        /// unchanged.
        /// </summary>
        [DescriptionWithFileLabel("Property Table", "AnnotationPropertyTable")]
        ANNOTATION_PROPERTYTABLE,
    }


}
