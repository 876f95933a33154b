/*
 * Builds the filter strings and WPF open and save dialogs used for geometry files, and checks
 * whether a name has a geometry extension. The extension and label constants feed
 * FileFilterUtil.GetFilter, whose results FileFilterUtil.Merge joins, and the open, save and
 * surface-mesh filters each pick their own subset and order. IsGeomFile and IsGeomFileExtension
 * test against a separate hard-coded list, so a new format has to be added there as well as to
 * each filter method that should offer it.
 */
using Alphaleonis.Win32.Filesystem;
using devDept.Eyeshot.Translators;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class GeomFileDiaglog
    {
        public const string OBJ_EXT = "obj";
        public const string OBJ_LAB = "OBJ File";
        public const string STL_ASCII_EXT = "stl";
        public const string STL_BIN_EXT = "stlbin";
        public const string STL_LAB = "STL File";
        public const string DTM_EXT = "dtm";
        public const string DTM_LAB = "DTM File";
        public const string DXF_EXT = "dxf";
        public const string DWG_EXT = "dwg";
        public const string DXF_LAB = "DXF File";
        public const string DWG_LAB = "DWG File";
        public const string AUTODESK_LAB = "Autodesk File";
        public const string STP_EXT = "stp";
        public const string STEP_EXT = "step";
        public const string STEP_LAB = "STEP File";
        public const string IGS_EXT = "igs";
        public const string IGES_EXT = "iges";
        public const string IGES_LAB = "IGES File";
        public const string OFF_EXT = "off";
        public const string OFF_LAB = "OFF File";
        public const string TIN_EXT = "tin";
        public const string TIN_LAB = "TIN File";
        public const string FBX_EXT = "fbx";
        public const string FBX_LAB = "FBX File";
        public const string ASC_EXT = "asc";
        public const string ASC_LAB = "ASC File";
        public const string LAS_EXT = "las";
        public const string LAS_LAB = "LAS File";
        public const string LUSAS_EXT = "mdl";
        public const string LUSAS_LAB = "LUSAS File";
        public const string XYZ_EXT = "xyz";
        public const string SHP_EXT = "shp";
        public const string SHP_LAB = "SHP File";
        public const string PLY_EXT = "ply";
        public const string PLY_LAB = "PLY File";
        public const string DUF_EXT = "duf";
        public const string DUF_LAB = "Deswik DUF File";
        public const string TIF_EXT = "tif";
        public const string TIFF_EXT = "tiff";
        public const string TIFF_LAB = "TIFF File";


        public const string ALL_LAB = "All Files";
        /// <summary>
        /// WPF's FilterIndex is 1-based. Counting the filters passed to Merge in
        /// OpenGeomFileDialogFilter, All Files is the 18th, so inserting or removing an entry
        /// before it means this value must change too.
        /// </summary>
        public const int ALL_INDEX = 18;

        /// <summary>
        /// Produces a single combined All Files entry covering only the seven extensions listed,
        /// with no separate per-format entries.
        /// </summary>
        public static string getOpenSurfaceMeshFileDialogFilter()
        {
            return FileFilterUtil.GetFilter(ALL_LAB, "rsgeomobj", OBJ_EXT, STL_ASCII_EXT, STL_BIN_EXT, DXF_EXT, DWG_EXT, DTM_EXT);
        }
        /// <summary>
        /// Entry order matters: the save dialog opens with FilterIndex 1, so the RS Geometry Object
        /// entry is the preselected format.
        /// </summary>
        public static string SaveGeomFileDialogFilter()
        {
            return FileFilterUtil.Merge(
                FileFilterUtil.GetFilter("RS Geometry Object", "rsgeomobj"),
                FileFilterUtil.GetFilter(OBJ_LAB, OBJ_EXT),
                FileFilterUtil.GetFilter(STL_LAB, STL_ASCII_EXT, STL_BIN_EXT),
                FileFilterUtil.GetFilter(DXF_LAB, DXF_EXT),
                FileFilterUtil.GetFilter(DWG_LAB, DWG_EXT),
                FileFilterUtil.GetFilter(STEP_LAB, STEP_EXT, STP_EXT),
                FileFilterUtil.GetFilter(IGES_LAB, IGES_EXT, IGS_EXT),
                FileFilterUtil.GetFilter(OFF_LAB, OFF_EXT),
                FileFilterUtil.GetFilter(FBX_LAB, FBX_EXT),
                FileFilterUtil.GetFilter(PLY_LAB,PLY_EXT)
                );
        }


        /// <summary>
        /// Removes every character that is invalid in a file name or in a path, so on Windows
        /// "pit:A/B" becomes "pitAB". The input must not be null, because Replace is called on it.
        /// </summary>
        public static string FilterOutInvalidFileNameCharacters(string illegal)
        {
            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            for (int i = 0; i < invalidChars.Length; i++)
            {
                var invalidChar = invalidChars[i];
                illegal = illegal.Replace(invalidChar.ToString(), "");

            }
            return illegal;
        }
        /// <summary>
        /// Cleans the suggested name before it reaches the dialog, then uses the full save filter.
        /// </summary>
        public static Microsoft.Win32.SaveFileDialog getSaveGeomFileDialog(string defaultName)
        {
            defaultName = FilterOutInvalidFileNameCharacters(defaultName);

            return getSaveGeomFileDialog(SaveGeomFileDialogFilter(), defaultName);
        }

        /// <summary>
        /// With AddExtension set, the dialog appends the selected filter's extension when the user
        /// types a name without one.
        /// </summary>
        public static Microsoft.Win32.SaveFileDialog getSaveGeomFileDialog(string filter, string defaultName)
        {
            return new Microsoft.Win32.SaveFileDialog() { FilterIndex = 1, Filter = filter, AddExtension = true, FileName = defaultName };
        }

        /// <summary>
        /// Entry order fixes each FilterIndex position. The last, All Files, entry repeats every
        /// extension above except the Slide3 result one.
        /// </summary>
        public static string OpenGeomFileDialogFilter()
        {
            return FileFilterUtil.Merge(FileFilterUtil.GetFilter("RS Geometry Object", "rsgeomobj"),
                                FileFilterUtil.GetFilter(OBJ_LAB, OBJ_EXT),
                                FileFilterUtil.GetFilter(STL_LAB, STL_ASCII_EXT, STL_BIN_EXT),
                                FileFilterUtil.GetFilter(AUTODESK_LAB,  DXF_EXT, DWG_EXT),
                                FileFilterUtil.GetFilter(DTM_LAB, DTM_EXT),
                                FileFilterUtil.GetFilter(STEP_LAB, STEP_EXT, STP_EXT),
                                FileFilterUtil.GetFilter(IGES_LAB, IGES_EXT, IGS_EXT),
                                FileFilterUtil.GetFilter(TIN_LAB, TIN_EXT),
                                FileFilterUtil.GetFilter(OFF_LAB, OFF_EXT),
                                FileFilterUtil.GetFilter(ASC_LAB, ASC_EXT),
                                FileFilterUtil.GetFilter(LAS_LAB, LAS_EXT),
                                FileFilterUtil.GetFilter(LUSAS_LAB, LUSAS_EXT),
                                FileFilterUtil.GetFilter(SHP_LAB, SHP_EXT),
                                FileFilterUtil.GetFilter(PLY_LAB,PLY_EXT),
                                FileFilterUtil.GetFilter(DUF_LAB,DUF_EXT),
                                FileFilterUtil.GetFilter(TIFF_LAB, TIFF_EXT,TIF_EXT),
                                FileFilterUtil.GetFilter("Slide3 Result Object", ImportSlideResults.ROCSCI_SLIDERESULT_GEOM_OBJECT_EXTENSION),
                                FileFilterUtil.GetFilter(ALL_LAB, "rsgeomobj", OBJ_EXT, STL_ASCII_EXT, STL_BIN_EXT, DXF_EXT, DWG_EXT, DTM_EXT, STEP_EXT, STP_EXT, IGES_EXT, IGS_EXT, TIN_EXT, ASC_EXT, OFF_EXT, LAS_EXT, LUSAS_EXT, SHP_EXT, PLY_EXT, DUF_EXT, TIFF_EXT, TIF_EXT));
        }

        /// <summary>
        /// A null or empty name returns false. For "pit.obj", GetExtension gives ".obj" and
        /// Trim('.') strips the dot, so IsGeomFileExtension sees "obj".
        /// </summary>
        public static bool IsGeomFile(string file_name)
        {
            if (!string.IsNullOrEmpty(file_name))
            {
                return IsGeomFileExtension(Path.GetExtension(file_name)?.Trim('.'));
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "OBJ" is not accepted. This set is kept
        /// separately from the filter lists above.
        /// </summary>
        public static bool IsGeomFileExtension(string file_ext)
        {
            return !string.IsNullOrEmpty(file_ext)
                && (file_ext == "rsgeomobj"
              || file_ext == OBJ_EXT
              || file_ext == STL_ASCII_EXT
              || file_ext == STL_BIN_EXT
              || file_ext == DXF_EXT
              || file_ext == DWG_EXT
              || file_ext == DTM_EXT
              || file_ext == STEP_EXT
              || file_ext == STP_EXT
              || file_ext == IGES_EXT
              || file_ext == IGS_EXT
              || file_ext == TIN_EXT
              || file_ext == OFF_EXT
              || file_ext == ASC_EXT
              || file_ext == LAS_EXT
              || file_ext == LUSAS_EXT
              || file_ext == SHP_EXT
              || file_ext == ImportSlideResults.ROCSCI_SLIDERESULT_GEOM_OBJECT_EXTENSION
              || file_ext == PLY_EXT
              || file_ext == DUF_EXT);
        }

        /// <summary>
        /// A DXF-only filter with single selection and its one entry preselected.
        /// </summary>
        public static Microsoft.Win32.OpenFileDialog getOpenDXFFileDialog()
        {
            return getOpenGeomFileDialog(FileFilterUtil.GetFilter(DXF_LAB, DXF_EXT), false, 1);
        }
        /// <summary>
        /// Allows multiple selection and preselects All Files through ALL_INDEX.
        /// </summary>
        public static Microsoft.Win32.OpenFileDialog getOpenGeomFileDialog()
        {
            return getOpenGeomFileDialog(OpenGeomFileDialogFilter(), true, ALL_INDEX);
        }
        public static Microsoft.Win32.OpenFileDialog getOpenGeomFileDialog(string filter, bool multi_file = false, int index = 1)
        {
            return new Microsoft.Win32.OpenFileDialog() { Multiselect = multi_file, FilterIndex = index, Filter = filter };
        }
    }
}
