using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Results kept in memory once worked out, per analysis method: the geology pieces left after
    /// cutting away the sliding mass (CutEntities) and the stamp mesh of the slip surface
    /// (StampMeshes), and their multi-modal counterparts keyed by the index of the minimum
    /// (CutEntitiesMMO, StampMeshesMMO, each index stored when it is first worked out).
    /// GlobalMinResultsMM holds the surfaces of the multi-modal search.
    /// </summary>
    public class ResultsCache : PropertyChangedRaiser
    {
        private readonly SlideProject _project;

        public Dictionary<AnalysisMethod, List<InsetEntityData>> CutEntities { get; } = new Dictionary<AnalysisMethod, List<InsetEntityData>>();
        public Dictionary<AnalysisMethod, InsetMeshModal> StampMeshes { get; } = new Dictionary<AnalysisMethod, InsetMeshModal>();
        public Dictionary<AnalysisMethod, Dictionary<int, List<InsetEntityData>>> CutEntitiesMMO { get; } = new Dictionary<AnalysisMethod, Dictionary<int, List<InsetEntityData>>>();
        public Dictionary<AnalysisMethod, Dictionary<int, InsetMeshModal>> StampMeshesMMO { get; } = new Dictionary<AnalysisMethod, Dictionary<int, InsetMeshModal>>();
        public List<SurfaceResults> GlobalMinResultsMM { get; } = new List<SurfaceResults>();

        public ResultsCache(SlideProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Results are available when the CRC written beside the compute file and the one the
        /// engine wrote into the results folder both exist, are neither 0 nor uint.MaxValue, and
        /// are equal: the results were computed from the compute file as it is.
        /// </summary>
        public bool check_results_available()
        {
            uint computeCRC, engineCRC;
            try
            {
                string baseFilename = Path.Combine(Path.GetDirectoryName(_project.Location), Path.GetFileNameWithoutExtension(_project.Location));
                computeCRC = System.Convert.ToUInt32(File.ReadAllText(Path.ChangeExtension(_project.Location, PersisterConstants.Slide_COMPUTE_EXTENSION) + ".crc"));
                engineCRC = System.Convert.ToUInt32(File.ReadAllText(Results.getResultsFolderName(baseFilename) + PersisterConstants.Slide_ENGINE_CRC_FILE));
            }
            catch (System.Exception)
            {
                return false;
            }
            return computeCRC != 0 && computeCRC != uint.MaxValue && computeCRC == engineCRC;
        }

        /// <summary>
        /// Writes the stamp mesh of a method's slip surface into the results folder, so it need not
        /// be rebuilt when the project is opened again: "inset-METHOD.sl3p", or
        /// "inset-METHOD-INDEX.sl3p" for a multi-modal minimum (mmoIndex -1 for none). The file
        /// lists the vertices (x y z altZ), the triangles (three indices and the two colours as
        /// ARGB) and the outline points, each block after its count. The cut geology pieces are
        /// worked out again from the stamp mesh and are not written. Returns false with the
        /// message when the file can't be written.
        /// </summary>
        public bool WriteInsetCuts(AnalysisMethod method, InsetMeshModal stampMesh, List<InsetEntityData> cuts, out string errorMessage, int mmoIndex)
        {
            errorMessage = "";
            if (stampMesh == null)
                return true;

            string baseFilename = Path.Combine(Path.GetDirectoryName(_project.Location), Path.GetFileNameWithoutExtension(_project.Location));
            string fileName = Results.getResultsFolderName(baseFilename) + "inset-" + method.ToString().ToLowerInvariant()
                + (mmoIndex >= 0 ? "-" + mmoIndex : "") + ".sl3p";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (var fw = new StreamWriter(fileName))
                {
                    var c = System.Globalization.CultureInfo.InvariantCulture;
                    fw.WriteLine(stampMesh.Verts.Count);
                    foreach (InsetPoint3D v in stampMesh.Verts)
                        fw.WriteLine(string.Format(c, "{0} {1} {2} {3}", v.X, v.Y, v.Z, v.AltZ));
                    fw.WriteLine(stampMesh.Tris.Count);
                    foreach (InsetColourTriangle t in stampMesh.Tris)
                        fw.WriteLine(string.Format(c, "{0} {1} {2} {3} {4}", t.V1, t.V2, t.V3, t.SolidColor.ToArgb(), t.MaterialColor.ToArgb()));
                    fw.WriteLine(stampMesh.InsetOutline.Count);
                    foreach (var p in stampMesh.InsetOutline)
                        fw.WriteLine(string.Format(c, "{0} {1} {2}", p.X, p.Y, p.Z));
                }
            }
            catch (IOException e)
            {
                errorMessage = e.Message;
                return false;
            }
            catch (System.UnauthorizedAccessException e)
            {
                errorMessage = e.Message;
                return false;
            }
            return true;
        }
    }
}
