// Stand-in for the native CM2 meshers (remesher, tetrahedral mesher, intersector) behind the CM2
// wrappers (native meshing kernel, not to be had): it keeps the settings and the index and
// coordinate arrays set on it, keyed by the wrapper's setting and data numbers, and gives them
// back. A remesh gives the surface back unchanged: its arrays already hold the input where the
// wrapper reads the output, the face colour maps it fills say each output face is its input face,
// and no error is reported. A run of the tetrahedral mesher or the intersector meshes nothing: it
// clears the arrays, so no mesh comes out, and reports the error NOT_AVAILABLE.
using System.Collections.Generic;
using System.Linq;

namespace CM2Native
{
    public class CM2Mesher
    {
        /// <summary>
        /// The error code of a run when the native mesher is not available.
        /// </summary>
        public const int NOT_AVAILABLE = -1;

        private readonly Dictionary<int, double> _settings = new Dictionary<int, double>();
        private readonly Dictionary<int, List<uint>> _indices = new Dictionary<int, List<uint>>();
        private readonly Dictionary<int, List<double>> _coordinates = new Dictionary<int, List<double>>();

        /// <summary>
        /// The error code of the last run; 0 when none went wrong or none ran.
        /// </summary>
        public int Error { get; private set; }

        /// <summary>
        /// The warning code of the last run; 0 when there was none.
        /// </summary>
        public int Warning { get; private set; }

        /// <summary>
        /// Forgets every setting and array and the codes of the last run.
        /// </summary>
        public void Reset()
        {
            _settings.Clear();
            _indices.Clear();
            _coordinates.Clear();
            Error = 0;
            Warning = 0;
        }

        public void SetSetting(int setting, double value)
        {
            _settings[setting] = value;
        }

        /// <summary>
        /// The value set for the setting; false when it was never set.
        /// </summary>
        public bool GetSetting(int setting, out double value)
        {
            return _settings.TryGetValue(setting, out value);
        }

        /// <summary>
        /// Keeps a copy of the indices; null drops the array.
        /// </summary>
        public void SetIndices(int data, IEnumerable<uint> values)
        {
            if (values == null)
                _indices.Remove(data);
            else
                _indices[data] = values.ToList();
        }

        /// <summary>
        /// Keeps a copy of the coordinates; null drops the array.
        /// </summary>
        public void SetCoordinates(int data, IEnumerable<double> values)
        {
            if (values == null)
                _coordinates.Remove(data);
            else
                _coordinates[data] = values.ToList();
        }

        /// <summary>
        /// Fills the list with the indices held for the data (empty when none are).
        /// </summary>
        public void GetIndices(int data, List<uint> values)
        {
            values.Clear();
            if (_indices.TryGetValue(data, out var held))
                values.AddRange(held);
        }

        /// <summary>
        /// Fills the list with the coordinates held for the data (empty when none are).
        /// </summary>
        public void GetCoordinates(int data, List<double> values)
        {
            values.Clear();
            if (_coordinates.TryGetValue(data, out var held))
                values.AddRange(held);
        }

        /// <summary>
        /// A count or measure of the last run's output (a number of faces, a volume); a run of the
        /// stand-in has no output, so it is 0.
        /// </summary>
        public double GetMeasure(int data)
        {
            return 0;
        }

        /// <summary>
        /// Remeshes the surface that was set. The native remesher is not available: the surface is
        /// given back as it was given (its arrays are the ones read as the output), with no error.
        /// Each output face is its input face, so the colour maps are filled to say so: input face
        /// i gets colour i (inputFaceColours, one a triangle of the cells) and output face i
        /// carries colour i (outputFaceColours).
        /// </summary>
        public void Remesh(int cells, int inputFaceColours, int outputFaceColours)
        {
            _indices.TryGetValue(cells, out var held);
            var colours = Enumerable.Range(0, held == null ? 0 : held.Count / 3).Select(face => (uint)face).ToList();
            _indices[inputFaceColours] = colours;
            _indices[outputFaceColours] = colours.ToList();
            Error = 0;
            Warning = 0;
        }

        /// <summary>
        /// Runs the mesher on what was set. The native mesher is not available: the arrays are
        /// cleared, so there is no mesh to read, and the error is NOT_AVAILABLE.
        /// </summary>
        public void Run()
        {
            _indices.Clear();
            _coordinates.Clear();
            Error = NOT_AVAILABLE;
            Warning = 0;
        }
    }
}
