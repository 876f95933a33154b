/*
 * Event-argument types passed between the DFN tool and its callers. DFN3DToolArgs carries a
 * bounding box and an optional set to edit into the tool. SetState then loads it with the
 * selection, per-set change flags, the current DFN list and imported properties.
 * EditDFNPropertyArgs carries a property ID with snapshots of the DFN and property lists.
 * SelectedDFNChangedEventArgs pairs the old and new set and DFN view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRAVIA;

using devDept.Geometry;

using DFN3DModel;

namespace DFN3D
{
    public class DFN3DToolArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Empty IDs mean nothing is selected yet; DefaultBoxMin and DefaultBoxMax stay null if
        /// either corner is null.
        /// </summary>
        public DFN3DToolArgs(Point3D bmin, Point3D bmax) 
        {
            SetDefaultBoundingBox(bmin, bmax);

            this.SelectedSetID = "";
            this.SelectedDFNID = "";
        }

        /// <summary>
        /// Edit mode keeps a reference to the set in DFNToEdit; otherwise the set only supplies its
        /// box and ID.
        /// </summary>
        public DFN3DToolArgs(DFNSetModel d, bool isEdit) 
            : this(d.BoxMin, d.BoxMax)
        {
            this.SelectedSetID = d.ID;
            this.SelectedDFNID = "";

            this.IsEditMode = isEdit;
            if (this.IsEditMode)
            {
                this.DFNToEdit = d;
            }
        }
        #endregion


        #region Properties

        public string SelectedSetID { get; private set; }
        public string SelectedDFNID { get; private set; }

        public Point3D DefaultBoxMin { get; private set; }
        public Point3D DefaultBoxMax { get; private set; }
        #endregion

        public IReadOnlyList<DFNSetModel> DFNs { get; private set; }
        /// <summary>
        /// Keyed by set ID, with two change flags per set; the dictionary passed to SetState is
        /// stored as given.
        /// </summary>
        public IDictionary<string, Tuple<bool, bool>> SetID2IsGeomPropChg
        {
            get; private set;
        }
        public IReadOnlyList<PropertyData> NewProperties { get; private set; }
        /// <summary>
        /// Fills in the tool's result; the two lists are copied with ToList, so later changes to
        /// the caller's lists do not show here, and a null list throws.
        /// </summary>
        internal void SetState(string setid, string dfnid, 
            IDictionary<string, Tuple<bool, bool>> isDFNChg,
            IList<DFNSetModel> currDFNs, 
            IList<PropertyData> imported_props)
        {
            this.SelectedSetID = setid;
            this.SelectedDFNID = dfnid;
            this.DFNs = currDFNs.ToList().AsReadOnly();
            this.SetID2IsGeomPropChg = isDFNChg;
            this.NewProperties = imported_props.ToList();
        }

        public bool IsEditMode { get; private set; }
        public DFNSetModel DFNToEdit { get; private set; }

        #region Methods
        private void SetDefaultBoundingBox(Point3D bmin, Point3D bmax)
        {
            // Either corner missing leaves both defaults unset rather than building a half box.
            if (bmin == null || bmax == null)
            {
                return;
            }

            // Both corners come from the Aux helpers called on the same two points, so the order
            // of bmin and bmax passed in does not matter.
            this.DefaultBoxMin = Aux.GetMinComponents(bmin, bmax);
            this.DefaultBoxMax = Aux.GetMaxComponents(bmin, bmax);
        }
        #endregion
    }
    public class EditDFNPropertyArgs : Tooler.EditPropertyDataEventArgs
    {
        #region Constructor
        public EditDFNPropertyArgs(string currPropID, 
            IList<DFNSetModel> currDFNs, 
            IList<PropertyData> newProps) 
            : base(currPropID)
        {
            // Snapshots taken with ToList and wrapped read-only, so later edits to the caller's
            // lists do not show here.
            this.DFNs = currDFNs.ToList().AsReadOnly();
            this.ImportedPropertyData = newProps.ToList().AsReadOnly();
        }
        #endregion

        #region Properties
        public IReadOnlyList<DFNSetModel> DFNs { get; private set; }

        public IReadOnlyList<PropertyData> ImportedPropertyData { get; private set; }
        #endregion
    }

    /// <summary>
    /// Carries the old and new DFN set and DFN view models when the selection changes.
    /// </summary>
    internal class SelectedDFNChangedEventArgs : EventArgs
    {
        public SelectedDFNChangedEventArgs(
            DFNSetViewModel c_old,
            DFNSetViewModel c_new,
            DFNViewModel d_old,
            DFNViewModel d_new)
        {
            this.DFNSetOld = c_old;
            this.DFNSetNew = c_new;
            this.DFNOld = d_old;
            this.DFNNew = d_new;
        }

        public DFNSetViewModel DFNSetOld { get; }
        public DFNSetViewModel DFNSetNew { get; }
        public DFNViewModel DFNOld { get; }
        public DFNViewModel DFNNew { get; }
    }
}
