/*
 * Holds the sizing options for field-point meshing: the sizing mode, a min/max element size pair
 * for each of relative and absolute sizing, and two gradation values. The constructors chain, each
 * adding values on top of the previous one, and any field not supplied keeps its default. The
 * imprinter in this document reads all four sizes into its boundary remesher settings. In relative
 * mode it also multiplies the gradations by the maximum dimension.
 */
namespace LORRAVIA
{
    public class FieldPointMeshSettings
    {
        /// <summary>
        /// Left at the enum's zero value when the parameterless constructor is used.
        /// </summary>
        private eElementSize _meshElementSizeType;

        protected double _relativeMinElementSize = 10;
        protected double _relativeMaxElementSize = 100;
        protected double _absoluteMinElementSize = 1;
        protected double _absoluteMaxElementSize = 10;
        /// <summary>
        /// The cast makes the division floating-point, so 1/32 gives 0.03125 instead of the integer
        /// result 0. In relative mode the imprinter scales these, for example a maximum dimension
        /// of 200 gives a spacing of 200 * 0.03125 = 6.25 along edges.
        /// </summary>
        protected double _gradation1D = (double)1 / 32;
        protected double _gradation2D = (double)1 / 2;

        public FieldPointMeshSettings()
        {
        }

        public FieldPointMeshSettings(eElementSize meshElementSize)
        {
            _meshElementSizeType = meshElementSize;
        }

        public FieldPointMeshSettings(eElementSize meshElementSizeType, double gradation1d, double gradation2d)
            :this(meshElementSizeType)
        {
            _gradation1D = gradation1d;
            _gradation2D = gradation2d;
        }

        /// <summary>
        /// The min/max pair is stored only for the mode named by meshElementSizeType, and the other
        /// pair keeps its defaults. A mode that is neither ABSOLUTE nor RELATIVE stores neither
        /// pair.
        /// </summary>
        public FieldPointMeshSettings(eElementSize meshElementSizeType, double gradation1d, double gradation2d, double minElementSize, double maxElementSize)
            :this(meshElementSizeType, gradation1d, gradation2d)
        {
            if (meshElementSizeType == eElementSize.ABSOLUTE)
            {
                _absoluteMinElementSize = minElementSize;
                _absoluteMaxElementSize = maxElementSize;
            }
            else if (meshElementSizeType == eElementSize.RELATIVE)
            {
                _relativeMinElementSize = minElementSize;
                _relativeMaxElementSize = maxElementSize;
            }
        }

        /// <summary>
        /// Stores both pairs whatever the mode, because the remesher settings built from this
        /// object read all four values.
        /// </summary>
        public FieldPointMeshSettings(eElementSize meshElementSizeType, double gradation1d, double gradation2d, double relativeMinElementSize, double relativeMaxElementSize, double absoluteMinElementSize, double absoluteMaxElementSize)
            :this(meshElementSizeType, gradation1d, gradation2d)
        {
            _relativeMinElementSize = relativeMinElementSize;
            _relativeMaxElementSize = relativeMaxElementSize;
            _absoluteMinElementSize = absoluteMinElementSize;
            _absoluteMaxElementSize = absoluteMaxElementSize;
        }

        public eElementSize MeshElementSizeType => _meshElementSizeType;
        public double RelativeMinElementSize => _relativeMinElementSize;
        public double RelativeMaxElementSize => _relativeMaxElementSize;
        public double AbsoluteMinElementSize => _absoluteMinElementSize;
        public double AbsoluteMaxElementSize => _absoluteMaxElementSize;
        public double Gradation1D => _gradation1D;
        public double Gradation2D => _gradation2D;
    }
}
