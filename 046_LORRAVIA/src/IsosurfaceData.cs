/*
 * Holds the settings of one isosurface: the value and data type to plot, how it is coloured, and
 * which stress grids it covers. A grid list is loaded as parallel name and UID lists. The
 * selection string, either a grid name or "All", is resolved into selected UIDs each time the list
 * or the selection changes. Every property setter raises change notifications through the base
 * raiser. ToSerialObject writes fields in a fixed order that FromSerialObject reads back field for
 * field.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA {
    public class IsosurfaceData : PropertyChangedRaiser {
        /// <summary>
        /// Selection value that means every loaded grid rather than one name; it is compared
        /// exactly, so case matters.
        /// </summary>
        public const string ALL_STRESS_GRIDS = "All";

        public enum ColourSource {
            [DescriptionWithFileLabel("From Legend", "FromLegend")]
            FROM_LEGEND,

            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM
        }

        /// <summary>
        /// Parallel to _stressGrids: index i of both lists describes the same grid node, so the two
        /// lists are always rebuilt together.
        /// </summary>
        protected List<string> _stressGridUIDs;
        protected List<string> _stressGrids;
        /// <summary>
        /// Result of resolving _stressGridSelection; it is replaced rather than edited whenever the
        /// selection or the grid list changes.
        /// </summary>
        protected List<string> _selectedStressGridUIDs;

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<string> SelectedStressGridUIDs => this._selectedStressGridUIDs;

        protected string _uid;
        /// <summary>
        /// Opaque mid grey until it is set.
        /// </summary>
        protected System.Windows.Media.Color _customColour =
            System.Windows.Media.Color.FromArgb(255, 128, 128, 128);
        #region Properties
        protected double _valueToPlot;
        protected ulong _dataType;
        protected ColourSource _sourceOfColour;
        protected string _stressGridSelection;

        /// <summary>
        /// Loads the grid list while the selection is still null, so the selection falls back to
        /// the first grid name; a new random GUID then identifies this instance.
        /// </summary>
        public IsosurfaceData(List<StressGridBoxFieldPointNode> stressGridList) {
            this.UpdateStressGridList(stressGridList);
            this._uid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Leaves the grid lists and the UID unset; FromSerialObject fills the UID and the
        /// selection but not the grid lists.
        /// </summary>
        public IsosurfaceData() { }

        /// <summary>
        /// Goes through the public setters, so each differing value raises its own notifications,
        /// and StressGridSelection is resolved against this instance's grid list, not the source's;
        /// the UID and grid lists are not copied.
        /// </summary>
        public void CopyFrom(IsosurfaceData otherData) {
            this.ValueToPlot = otherData.ValueToPlot;
            this.DataType = otherData.DataType;
            this.SourceOfColour = otherData.SourceOfColour;
            this.CustomColour = otherData.CustomColour;
            this.StressGridSelection = otherData.StressGridSelection;
        }

        public string UID => _uid;

        public double ValueToPlot {
            get { return this._valueToPlot; }
            set {
                // An equal value returns early, so no notification fires when nothing changes.
                if (this._valueToPlot != value) {
                    var oldValue = this._valueToPlot;
                    this._valueToPlot = value;
                    this.RaisePropertyChanged(nameof(ValueToPlot), oldValue, value);
                    // Also notifies listeners of CustomColour, as the DataType, SourceOfColour and
                    // StressGridSelection setters do.
                    this.RaisePropertyChanged(nameof(CustomColour));
                }
            }
        }

        public ulong DataType {
            get { return this._dataType; }
            set {
                if (this._dataType != value) {
                    var oldValue = this._dataType;
                    this._dataType = value;
                    this.RaisePropertyChanged(nameof(DataType), oldValue, value);
                    this.RaisePropertyChanged(nameof(CustomColour));
                }
            }
        }

        public ColourSource SourceOfColour {
            get { return this._sourceOfColour; }
            set {
                if (this._sourceOfColour != value) {
                    var oldValue = this._sourceOfColour;
                    this._sourceOfColour = value;
                    this.RaisePropertyChanged(nameof(SourceOfColour), oldValue, value);
                    this.RaisePropertyChanged(nameof(CustomColour));
                }
            }
        }

        public System.Windows.Media.Color CustomColour {
            get { return this._customColour; }
            set {
                if (this._customColour != value) {
                    var oldValue = this._customColour;
                    this._customColour = value;
                    this.RaisePropertyChanged(nameof(CustomColour), oldValue, value);
                }
            }
        }

        public string StressGridSelection {
            get { return this._stressGridSelection; }
            set {
                if (this._stressGridSelection != value) {
                    this._stressGridSelection = value;
                    // Can overwrite the value just stored: a name not in the grid list becomes the
                    // first grid name, so reading the property back may return something else.
                    // Unlike the other setters, the notifications here carry no old and new
                    // values.
                    this.UpdateSelectedUIDs();
                    this.RaisePropertyChanged(nameof(this.StressGridSelection));
                    this.RaisePropertyChanged(nameof(this.CustomColour));
                }
            }
        }

        #endregion Properties

        public void UpdateStressGridList(List<StressGridBoxFieldPointNode> stressGridList) {
            // Rebuilt from scratch on each call, so grids removed from the source list disappear;
            // names and UIDs are added in the same order to keep their indices aligned.
            this._stressGridUIDs = new List<string>(stressGridList.Count);
            this._stressGrids = new List<string>(stressGridList.Count);
            foreach (StressGridBoxFieldPointNode stressGridNode in stressGridList) {
                _stressGridUIDs.Add(stressGridNode.UID);
                _stressGrids.Add(stressGridNode.Name);
            }

            UpdateSelectedUIDs();
        }

        /// <summary>
        /// Resolves the selection. With names ["A","B"] and UIDs ["u1","u2"], "All" gives
        /// ["u1","u2"] and "B" gives ["u2"]. A null or unknown name such as "C" is first rewritten
        /// to "A" and gives ["u1"]. Outside the "All" case the grid list must hold at least one
        /// name, since First throws on an empty list.
        /// </summary>
        protected virtual void UpdateSelectedUIDs() {
            if (this._stressGridSelection == ALL_STRESS_GRIDS) {
                this._selectedStressGridUIDs = new List<string>(this._stressGridUIDs);
                return;
            }
            if(this._stressGridSelection == null || !this._stressGrids.Contains(this._stressGridSelection)) {
                this._stressGridSelection = this._stressGrids.First();
            }
            // The loop has no break, so if two grids share a name the UID of the last match wins.
            for (int i = 0; i < this._stressGrids.Count; i++) {
                if(this._stressGrids[i] == this._stressGridSelection) {
                    this._selectedStressGridUIDs = new List<string>() { this._stressGridUIDs[i] };
                }
            }
        }

        /// <summary>
        /// The field order here must match the read order in FromSerialObject. The colour goes
        /// through the document helper rather than the element, and the selected UIDs are written
        /// as a count followed by each UID.
        /// </summary>
        public virtual void ToSerialObject(SerialHierarchicalObjectElement shObjectElement, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObjectElement.Write(this._uid);
            shObjectElement.Write(_valueToPlot);
            shObjectElement.Write(_dataType);
            shObjectElement.WriteEnum(_sourceOfColour);
            shDoc.colourToBinary(_customColour);

            shObjectElement.Write(this._stressGridSelection);
            shObjectElement.Write(this._selectedStressGridUIDs.Count);
            foreach (string selectedUID in this._selectedStressGridUIDs)
                shObjectElement.Write(selectedUID);
        }

        /// <summary>
        /// Assigns fields directly, so no change notifications fire, and the selection and UIDs are
        /// taken as written, without checking them against any grid list.
        /// </summary>
        public virtual void FromSerialObject(SerialHierarchicalObjectElement shObjectElement, SerialHierarchicalDocumentWithMetadata shDoc) {
            this._uid = shObjectElement.ReadString();
            _valueToPlot = shObjectElement.ReadDouble();
            _dataType = shObjectElement.ReadUInt64();
            _sourceOfColour = shObjectElement.ReadEnum<ColourSource>();
            _customColour = shDoc.colourFromBinary();
            _stressGridSelection = shObjectElement.ReadString();
            // This count sizes the list and bounds the loop that follows.
            int _selectedStressGridUIDsCount = shObjectElement.ReadInt32();
            _selectedStressGridUIDs = new List<string>(_selectedStressGridUIDsCount);
            for (int i = 0; i < _selectedStressGridUIDsCount; i++)
                _selectedStressGridUIDs.Add(shObjectElement.ReadString());
        }
    }
}
