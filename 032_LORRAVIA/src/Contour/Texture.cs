using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LORRAVIA.Contour
{
    /// <summary>
    /// Maps result values to 1D texture coordinates, leaving end slots for the out-of-range
    /// colours.
    /// </summary>
    public class ContourRangeNormalizer
    {
        readonly double _min;
        readonly double _max;
        readonly double _range;

        public Vector2D TexCoordinateRange { get; }

        readonly double _normalize_factor;
        const double EPSILON_FACTOR = 1e-4;
        const double EPSILON = 1e-10;

        public ContourRangeNormalizer(ContourRange contour_range)
        {
            // The range is widened by an epsilon so that values exactly at min or max still count
            // as inside.
            contour_range.getMinMaxFromSource(out _min, out _max);
            double epsilon = GetEpsilon();
            _max += epsilon;
            _min -= epsilon;
            _range = _max - _min;

            // Two extra colours are added: one below min and one above max.
            int number_of_colours = contour_range.SamplesGeneric.Count + 2;
            // Example: 5 samples give 7 colours. The coordinate range becomes [1/7, 6/7] and the
            // factor 5/7, so min maps to 1/7 and max to 6/7.
            double min_coord = 1 / Convert.ToDouble(number_of_colours);
            TexCoordinateRange = new Vector2D(min_coord, 1 - min_coord);

            _normalize_factor = Convert.ToDouble(contour_range.SamplesGeneric.Count) / Convert.ToDouble(number_of_colours);
        }

        public double GetMin()
        {
            return _min;
        }

        public double GetMax()
        {
            return _max;
        }

        public double NormalizeValue(double val)
        {
            // Out-of-range values map to the texture ends, which hold the outlier colours.
            if (val < _min)
                return 0;
            else if (val > _max)
                return 1;
            else
                return TexCoordinateRange.X + (val - _min) / _range * _normalize_factor;
        }

        private double GetEpsilon()
        {
            double range = Math.Abs(_max - _min);
            // A zero-width range gets a fixed epsilon so that _range is never zero.
            if (range < double.Epsilon)
                return EPSILON;

            double min_abs = Math.Abs(_min);
            if (min_abs > double.Epsilon && min_abs < 1e-15)
                return EPSILON;

            return range * EPSILON_FACTOR;
        }
    }

    /// <summary>
    /// Owns a 1D colour texture that several renderers can share. Its lifetime is reference-counted
    /// by CreateTexture and Dispose.
    /// </summary>
    public class Texture 
    {
        readonly ContourRangeNormalizer _normalizer;
        TextureBase _texture;
        public static string ContourRangeMaterialName = "ContourRangeMaterial";
        readonly List<Color> _all_colours; 
        int _shared_instance_counter;
        readonly object _shared_instance_lock = new object();

        public static Material MakeContourRangeMaterial()
        {
            Color contourMaterialColor = Color.FromArgb(255, Color.White); 
            return new Material(ContourRangeMaterialName, contourMaterialColor)
            {
                Ambient = Color.FromArgb(255, Color.White),
            };
        }

        /// <summary>
        /// Create texture from contour range's discrete intervals.
        /// Including colours which at the same time determines output color.
        /// </summary>
        /// <param name="contour_range">User selected contour range</param>
        /// <param name="lessThanMinColour">Optional variable to determine colour of value less than min in contour range</param>
        /// <param name="greaterThanMaxColour">Optional variable to determine colour of value greater than max in contour range</param>
        public Texture(ContourRange contour_range, Color? lessThanMinColour = null, Color? greaterThanMaxColour = null)
        {
            _normalizer = new ContourRangeNormalizer(contour_range);

            Color left_outlier_colour = lessThanMinColour ?? Color.White;
            Color right_outlier_colour = greaterThanMaxColour ?? Color.White;
            // The colour order (below-min, interval colours, above-max) must match the slots used
            // by ContourRangeNormalizer.
            _all_colours = new List<Color>(2 + contour_range.SamplesGeneric.Count);
            _all_colours.Add(left_outlier_colour);
            for (int i = 0; i < contour_range.SamplesGeneric.Count; ++i)
            {
                _all_colours.Add(ColourManagement.ConvertColour(contour_range.getColourForIntervalIndex(i)));
            }
            _all_colours.Add(right_outlier_colour);
        }

        /// <summary>
        /// Always like this. Create texture using render context.
        /// </summary>
        /// <param name="render_context">The parameter is renderer context which renders contour color.</param>
        public void CreateTexture(RenderContextBase render_context)
        {
            // If two meshes are too close or same - like superelevate surface with tire surface, they share this class instance,
            // therefore the number of references they share will be stored in the below variable.
            // If two meshes are too close or same, and Render is called multiple times in short time interval in async method, 
            // both of them can pass the first comparison statement and create texture too fastly. 
            // So, we need this "lock" here to synchronize the code from those multiple instances running in multiple threads!
            lock (_shared_instance_lock)
            {  // Also you can use "Monitor.Enter(_shared_instance_lock);" as an alternative. 
                if (_texture == null)
                {
                    // Nearest filtering keeps the bands sharp, with no blending between adjacent
                    // colours.
                    _texture = render_context.CreateTexture1D(_all_colours.ToArray(), textureFilteringFunctionType.Nearest, textureFilteringFunctionType.Nearest, true);
                }
                // Every call counts, even when the texture already exists, so each call needs a
                // matching Dispose.
                _shared_instance_counter++;
            }
        }

        public void Dispose()
        {
            lock (_shared_instance_lock)
            {
                _shared_instance_counter--;
                // Only the last release frees the GPU texture.
                if (_shared_instance_counter == 0 && IsTextureValid())
                {
                    _texture.Dispose();
                    _texture = null;
                }
            }
        }

        /// <summary>
        /// If exists, gets texture.
        /// </summary>
        /// <returns>Return weak reference so that it doesn't account for much memory</returns>
        public WeakReference<TextureBase> GetTexture()
        {
            if (!IsTextureValid())
                return null;
            // Callers must check whether the target is still alive.
            return new WeakReference<TextureBase>(_texture);
        }

        public ContourRangeNormalizer GetNormalizer()
        {
            return _normalizer;
        }

        /// <summary>
        /// Check if texture is created and alive.
        /// </summary>
        /// <returns>True if texture is created and didn't expire.</returns>
        private bool IsTextureValid()
        {
            return _texture != null && _texture.IsValid();
        }

        public int GetColoursCount()
        {
            return _all_colours.Count;
        }
    }
}
