/*
 * Parses a bracketed resource string into a list of colours at construction, then hands out
 * colours from that list by linear interpolation. PopulateSampleColours pins the first and last
 * samples to the ends of the list and fills the rest by position through GetColourByIntervalIndex.
 * The direction chosen in PopulateSampleColours is kept in _hot_to_cold and also steers
 * Interpolate, so it affects later GetColourByIntervalIndex calls as well.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    internal class TurboColourTable
    {
        private readonly List<Color> _colours = new List<Color>();
        private bool _hot_to_cold = true;

        public TurboColourTable()
        {
            BuildColorsListFromDataString();
        }

        private void BuildColorsListFromDataString()
        {
            var color_data_string = Properties.Resources.TurboColourValues;
            // Each '[' pushes its position, and each ']' parses the text since the nearest open
            // '[' as one colour. Position 0 is pushed up front and the loop stops before the final
            // character, so the outermost bracket pair is never parsed itself.
            var stack = new Stack<int>();
            stack.Push(0);

            for (var i = 1; i < Properties.Resources.TurboColourValues.Length - 1; i++)
                if (color_data_string[i] == '[')
                {
                    stack.Push(i);
                }
                else if (color_data_string[i] == ']')
                {
                    var start_index = stack.Peek();
                    var section = color_data_string.Substring(start_index + 1, i - start_index - 1);
                    var color = ColorDataStringToColour(section);
                    _colours.Add(color);
                    stack.Pop();
                }
        }

        private Color ColorDataStringToColour(string color_data)
        {
            // Expects exactly three comma-separated components, each parsed as a float in
            // invariant culture and turned into one byte.
            var color_values = color_data.Split(new [] { ',' });
            if (color_values == null || color_values.Length != 3)
                throw new ArgumentException("Turbo color data format is incorrect.");

            return Color.FromRgb(ColorValueStringToByte(color_values[0]), ColorValueStringToByte(color_values[1]),
                ColorValueStringToByte(color_values[2]));
        }

        private static byte ColorValueStringToByte(string value)
        {
            return FloatToByte(float.Parse(value, CultureInfo.InvariantCulture));
        }

        private static byte FloatToByte(float value)
        {
            // Scales 0..1 to a byte and truncates: 0.5 becomes 127 and 1.0 becomes 255.
            return (byte)(value * 255.0f);
        }

        public bool PopulateSampleColours<T>(IList<ContourRangeSampleBase<T>> samples, bool turbo_colour_hot_to_cold)
        {
            // The flag is stored inverted, so passing true reverses the list. The stored value
            // also sets the direction used in Interpolate.
            _hot_to_cold = !turbo_colour_hot_to_cold;
            var adjusted_colours = new List<Color>(_colours);
            if (!_hot_to_cold)
                adjusted_colours.Reverse();
            var num_samples = samples.Count;
            // An empty list throws at ElementAt(0). With one sample, the last-colour assignment
            // overwrites the first.
            samples.ElementAt(0).SampleColour = adjusted_colours.First();
            for (var i = 1; i < num_samples - 1; i++)
            {
                bool result;
                // Interior sample i takes position i/num_samples: with 5 samples, sample 2 sits at
                // 0.4 of the table.
                samples.ElementAt(i).SampleColour = GetColourByIntervalIndex(i, num_samples, out result);
                if (!result)
                    return false;
            }

            samples.ElementAt(num_samples - 1).SampleColour = adjusted_colours.Last();

            return true;
        }

        public Color GetColourByIntervalIndex(int index, int all_intervals, out bool result)
        {
            // An index outside 0..all_intervals, or a zero count, yields opaque black and sets
            // result to false.
            if (index < 0 || index > all_intervals || all_intervals == 0)
            {
                result = false;
                return Color.FromScRgb(1.0f, 0.0f, 0.0f, 0.0f);
            }

            result = true;
            return Interpolate(index / (float)all_intervals);
        }

        private Color Interpolate(float value)
        {
            var adjusted_colours = new List<Color>(_colours);
            if (!_hot_to_cold) adjusted_colours.Reverse();
            // The clamped position picks two neighbouring table entries and blends them. For
            // example, 0.5 maps to 127.5, so entries 127 and 128 are mixed half and half.
            value = Math.Max(0.0f, Math.Min(1.0f, value));
            var lower_index = (int)(value * 255.0);
            var upper_index = Math.Min(254, lower_index + 1);
            var local_value = value * 255.0f - lower_index;
            var intensity = Color.Multiply(adjusted_colours[upper_index] - adjusted_colours[lower_index], local_value);
            return adjusted_colours[lower_index] + intensity;
        }
    }
}
