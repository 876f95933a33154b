/*
 * Holds how one DFN set is applied in the model: its placement point, its install and remove
 * stages, and the material and control volumes it binds. Besides the source set in DFN, it keeps a
 * working copy in DFNToUse and a private map from set ID to working copy. Because of that map,
 * switching the source set through Update and later switching back reuses the copy made earlier,
 * including any edits applied through UpdateEditedDFN, instead of rebuilding it. The copy
 * constructor gives the new settings their own map but shares the sets and volume collections with
 * the source.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System.Collections.Generic;
using System.Windows.Media;

namespace DFN3DModel
{
    public class DFNApplicationSettings
    {

        #region public properties

        public string Name { get; private set; }
        public Color Colour { get; private set; }
        public DFNSetModel DFN { get; private set; }
        public DFNSetModel DFNToUse { get; private set; }

        public IDictionary<string,string> MaterialVolumesID2Name { get; private set; }
            = new Dictionary<string, string>();
        public IDictionary<string, string> ControlVolumesID2Name { get; private set; }
            = new Dictionary<string, string>();
        /// <summary>
        /// The control volumes the set is applied in, each with the material volumes it binds.
        /// </summary>
        public IReadOnlyList<ControlVolume> ControlVolumes { get; private set; }
            = new List<ControlVolume>();
        public Point3D LocationSmCoords { get; private set; }
        public Stage InstallStage { get; private set; }
        public Stage RemoveStage { get; private set; }

        #endregion public properties
        #region private fields

        /// <summary>
        /// Working copies keyed by the source set's ID. Entries are added by the constructors,
        /// Update and UpdateEditedDFN and never removed, so an ID seen before maps back to its last
        /// working copy.
        /// </summary>
        private Dictionary<string, DFNSetModel> _DFNID2DFNToUse 
            = new Dictionary<string, DFNSetModel>();

        #endregion private fields

        #region public methods
        /// <summary>
        /// Makes DFNToUse a fresh copy of dfn through the DFNSetModel copy constructor and records
        /// it under dfn.ID. The two dictionaries are stored as passed, not copied, and Colour keeps
        /// its default value.
        /// </summary>
        public DFNApplicationSettings(string name, DFNSetModel dfn, 
            Point3D place_pt, Stage instage, Stage rmstage, 
            IDictionary<string, string> mvol, IDictionary<string, string> cvol)
        {
            Name = name;
            DFN = dfn;
            LocationSmCoords = place_pt;
            InstallStage = instage;
            RemoveStage = rmstage;
            MaterialVolumesID2Name = mvol;
            ControlVolumesID2Name = cvol;
            DFNToUse = new DFNSetModel(dfn);
            _DFNID2DFNToUse[dfn.ID] = DFNToUse;
        }
        /// <summary>
        /// Uses dfn_to_use as the working copy instead of making one, and records it under the
        /// source set's ID.
        /// </summary>
        public DFNApplicationSettings(string name, DFNSetModel dfn, DFNSetModel dfn_to_use,
            Point3D place_pt, Stage instage, Stage rmstage, 
            IDictionary<string,string> mvol, IDictionary<string, string> cvol)
        {
            Name = name;
            DFN = dfn;
            LocationSmCoords = place_pt;
            InstallStage = instage;
            RemoveStage = rmstage;
            MaterialVolumesID2Name = mvol;
            ControlVolumesID2Name = cvol;
            DFNToUse = dfn_to_use;
            _DFNID2DFNToUse[dfn.ID] = DFNToUse;
        }
        /// <summary>
        /// Settings named after the set, with the material volumes (ID to name) and the control
        /// volumes it is applied in.
        /// </summary>
        public DFNApplicationSettings(DFNSetModel dfn, Point3D place_pt, Stage instage, Stage rmstage,
            IDictionary<string, string> mvol, IReadOnlyList<ControlVolume> cvols)
            : this(dfn.Name, dfn, place_pt, instage, rmstage, mvol, new Dictionary<string, string>())
        {
            // ControlVolumesID2Name stays the empty dictionary passed by the chained constructor,
            // so the control volumes are held only in this list.
            ControlVolumes = cvols;
        }
        public DFNApplicationSettings(DFNApplicationSettings d)
        {
            Name = d.Name;
            Colour = d.Colour;
            DFN = d.DFN; //this assumes that the DFNDefinition is deep-copied elsewhere
            DFNToUse = d.DFNToUse;
            LocationSmCoords = d.LocationSmCoords;
            InstallStage = d.InstallStage;
            RemoveStage = d.RemoveStage;
            MaterialVolumesID2Name = d.MaterialVolumesID2Name;
            ControlVolumesID2Name = d.ControlVolumesID2Name;
            ControlVolumes = d.ControlVolumes;
            // Only the map is copied, so later Update calls on either object can add entries
            // without affecting the other; the working copies it points to are still shared.
            _DFNID2DFNToUse = new Dictionary<string,DFNSetModel>(d._DFNID2DFNToUse);
        }
        /// <summary>
        /// Replaces all placement data, then switches the working copy to the one already stored
        /// for dfn.ID, or to a new copy of dfn if that ID has none yet. Example: settings built
        /// with set A, updated to set B, then back to A, end with the same A copy they started
        /// with.
        /// </summary>
        public void Update(string name, System.Windows.Media.Color col, 
            DFNSetModel dfn, Point3D pt, Stage instage, Stage rmstage)
        {
            Name = name;
            Colour = col;
            DFN = dfn;
            LocationSmCoords = pt;
            InstallStage = instage;
            RemoveStage = rmstage;
            if (!_DFNID2DFNToUse.ContainsKey(dfn.ID))
            {
                DFNSetModel new_dfn = new DFNSetModel(dfn);
                _DFNID2DFNToUse[dfn.ID] = new_dfn;
            }
            DFNToUse = _DFNID2DFNToUse[dfn.ID];
        }
        /// <summary>
        /// As Update, keeping the settings' name and colour.
        /// </summary>
        public void Update(DFNSetModel dfn, Point3D pt, Stage instage, Stage rmstage)
        {
            Update(Name, Colour, dfn, pt, instage, rmstage);
        }
        /// <summary>
        /// Replaces the working copy for dfn's ID with a fresh copy of dfn and makes it current,
        /// overwriting any earlier copy for that ID; DFN itself is left as it was.
        /// </summary>
        public void UpdateEditedDFN(DFNSetModel dfn)
        {
            DFNToUse = new DFNSetModel(dfn);
            _DFNID2DFNToUse[dfn.ID] = DFNToUse;
        }
        public void UpdateLocation(Point3D pt)
        {
            // Stores a clone, so later changes to the caller's point don't move the settings.
            LocationSmCoords = ((Point3D)pt).Clone() as Point3D;
        }
        #endregion public methods

    }
}
