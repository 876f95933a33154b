/*
 * Backs a slope-definition dialog by wrapping a SlopeWizardModel and exposing its heights,
 * lengths, angles, extrusion settings, origin, base material and material planes as bindable
 * properties. Most geometry setters write straight into the model, ask it to recompute its derived
 * height and length, and raise a change notification named UPDATE_PREVIEW. The Preview property
 * rebuilds slope entities from the model through SlopeWizardView.construct_slope each time it is
 * read. The origin and extrusion vector are edited through wrapper view models, which are rebuilt
 * whenever the model reports that those properties changed. OnOkay validates the planes and the
 * slope polyline before the dialog may close, and Close detaches the model event handler attached
 * by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System.Collections.ObjectModel;
using LORRAVIA.UserInterface.ViewModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using static devDept.Eyeshot.ObjectManipulator;
using devDept.Geometry;

namespace LORRAVIA.ViewModel
{
    public class SlopeWizardVM : DialogViewModelBase
    {
        /// <summary>
        /// Property-change name raised after any edit that alters the slope geometry and by
        /// UpdatePreviewCommand; no property on this class carries this name.
        /// </summary>
        public const string UPDATE_PREVIEW = "slope_data";

        IMessageBoxService msgBoxService;

        public override string DefaultTitle { get { return "Slope Wizard"; } }

        /// <summary>
        /// Fixed at construction; when false, apply_symmetric_option reads false and the checkbox
        /// is collapsed, whatever _apply_symmetric_option holds.
        /// </summary>
        bool allowSymmetricOption = true;

        bool _apply_symmetric_option = true;
        /// <summary>
        /// Descriptions of the three extrusion types in the order Y_AXIS, VECTOR, TREND;
        /// ExtrusionTypes hands out this same list instance.
        /// </summary>
        List<string> _extrusionTypes = new List<string>
        {
           EnumExtension.GetDescription(SlopeWizardModel.SlopeWizardExtrusionType.Y_AXIS),
           EnumExtension.GetDescription(SlopeWizardModel.SlopeWizardExtrusionType.VECTOR),
           EnumExtension.GetDescription(SlopeWizardModel.SlopeWizardExtrusionType.TREND)
        };

        /// <summary>
        /// Starts as a fresh plane that is not in MaterialPlanes, so IndexOf gives -1 until the
        /// user selects a row, and the insert and delete commands fall back to their default
        /// positions.
        /// </summary>
        SlopeWizard_MaterialPlane _materialPlaneSelectedItem = new SlopeWizard_MaterialPlane();

        /// <summary>
        /// matList needs at least one entry, because its first item supplies BaseMaterialID here
        /// and the material of every inserted plane. The model's existing BaseMaterialID is
        /// overwritten with that first ID.
        /// </summary>
        public SlopeWizardVM(IMessageBoxService _msgBoxService, ObservableCollection<PropertyData> matList, Units _units, SlopeWizardModel _slope, bool _allowSymmetricOption = true)
        {
            this.msgBoxService = _msgBoxService;

            this.units = _units;
            this.allowSymmetricOption = _allowSymmetricOption;

            this.MaterialList = matList;
            this.slope = _slope;
            if (_slope != null)
            {
                // Lets replacement of the model's origin or extrusion vector rebuild the wrapper
                // view models; Close removes this handler again.
                _slope.PropertyChanged += slope_PropertyChanged;
            }

            setSlopeOriginViewModel();
            setSlopeExtrusionVectorViewModel();

            slope.BaseMaterialID = MaterialList[0].ID;
        }


        public SlopeWizardModel slope { get; private set; }
        /// <summary>
        /// Matches the raw property names "origin" and "extrusion_vector"; any other name is
        /// ignored.
        /// </summary>
        private void slope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "origin")
            {
                setSlopeOriginViewModel();
            }
            else if (e.PropertyName == "extrusion_vector")
            {
                setSlopeExtrusionVectorViewModel();
            }
        }

        public Point3DViewModel slopeOriginViewModel { get; private set; }
        public Vector3DViewModel slopeExtrusionVectorViewModel { get; private set; }

        /// <summary>
        /// Creates a new wrapper from the current slope.origin, so the SlopeOriginX/Y/Z properties
        /// act on the wrapper built from the latest origin.
        /// </summary>
        private void setSlopeOriginViewModel()
        {
            if (slope == null)
            {
                slopeOriginViewModel = null;
                return;
            }
            slopeOriginViewModel = new Point3DViewModel(slope.origin);
        }

        private void setSlopeExtrusionVectorViewModel()
        {
            if (slope == null)
            {
                slopeExtrusionVectorViewModel = null;
                return;
            }
            slopeExtrusionVectorViewModel = new Vector3DViewModel(slope.extrusion_vector);
        }

        /// <summary>
        /// Called by every height, length and angle setter after the new value is stored, so the
        /// model's derived values follow the edit before the notifications go out.
        /// </summary>
        private void CalculateSlopeLengthHeight()
        {
            slope.calculate_height_value();
            slope.calculate_length_value();
        }

        public ObservableCollection<PropertyData> MaterialList { get; protected set; }

        #region Insertion / Deletion of Material Planes
        /// <summary>
        /// Each read returns a new RelayCommand bound to the handler.
        /// </summary>
        public ICommand InsertBeforeMaterialPlaneCommand
        {
            get { return new RelayCommand(InsertBeforeMaterialPlane); }
        }

        /// <summary>
        /// Handler for insert before command.  Adds a new material plane.
        /// </summary>
        void InsertBeforeMaterialPlane(object a)
        {
            // The new plane takes the selected plane's index and pushes it down one place; for
            // example, with the selection at index 2 the new plane goes to 2 and the old one to 3.
            // With no selection in the list it goes to the top.
            int itemIndex = MaterialPlanes.IndexOf(MaterialPlanesSelectedItem);
            if (itemIndex == -1)
            {
                itemIndex = 0;
            }

            InsertNewMaterialPlane(itemIndex);
        }


        public ICommand InsertAfterMaterialPlaneCommand
        {
            get { return new RelayCommand(InsertAfterMaterialPlane); }
        }

        /// <summary>
        /// Handler for insert after command.  Adds a new material plane.
        /// </summary>
        void InsertAfterMaterialPlane(object a)
        {
            int itemIndex = MaterialPlanes.IndexOf(MaterialPlanesSelectedItem);
            if (itemIndex == -1)
            {
                // Both branches of the conditional give Count, so without a selection the plane is
                // appended; for example, 3 planes and no selection gives index 3.
                itemIndex = MaterialPlanes.Count == 0 ? 0 : MaterialPlanes.Count;
            }
            else
            {
                // Places the new plane just below the selection: selected index 1 gives insertion
                // at 2.
                ++itemIndex;
            }

            InsertNewMaterialPlane(itemIndex);
        }

        /// <summary>
        /// Shared by both insert commands. An out-of-range index falls back to 0 instead of
        /// throwing.
        /// </summary>
        private void InsertNewMaterialPlane(int index)
        {
            // If the index is invalid, we can add to the beginning of the list
            if (!(index >= 0 && index <= MaterialPlanes.Count))
            {
                index = 0;
            }

            // MaterialPlanes returns slope.material_planes itself, so the index computed against
            // MaterialPlanes is valid for this list. The new plane is built from 15, 15 and the
            // first material's ID.
            slope.material_planes.Insert(index, new SlopeWizard_MaterialPlane(15, 15, MaterialList[0].ID));

            NotifyPropertyChanged("material_planes");
            // List<T> raises no collection-change events, so the bound view is refreshed by hand
            // after the change notification.
            CollectionViewSource.GetDefaultView(this.MaterialPlanes).Refresh();
        }

        public ICommand DeleteMaterialPlaneCommand
        {
            get { return new RelayCommand(DeleteMaterialPlane); }
        }

        /// <summary>
        /// Delete a material plane from the list.
        /// </summary>
        public void DeleteMaterialPlane(object a)
        {
            // OK, in this case we actually probably get rid of the current selected record.
            if (slope.material_planes.Count > 0)
            {
                // Removes the selected plane, or the last one when the selection is not in the
                // list; for example, 4 planes and no selection removes index 3. Because the
                // selection setter ignores null, the removed plane can stay as the selection, and
                // the next delete then falls back to the last plane.
                int itemIndex = MaterialPlanes.IndexOf(MaterialPlanesSelectedItem);
                if (itemIndex == -1)
                {
                    itemIndex = MaterialPlanes.Count - 1;
                }
                slope.material_planes.RemoveAt(itemIndex);

                NotifyPropertyChanged("material_planes");
                CollectionViewSource.GetDefaultView(this.MaterialPlanes).Refresh();
            }
        }
        #endregion Insertion of Material Planes

        /// <summary>
        /// Whether or not the symmetric option should be applied
        /// </summary>
        public bool apply_symmetric_option
        {
            get
            {
                // The stored flag keeps its own value while the option is disallowed; only the
                // reported value is forced to false.
                return this._apply_symmetric_option && allowSymmetricOption;
            }
            set
            {
                if (this._apply_symmetric_option != value)
                {
                    this._apply_symmetric_option = value;
                    this.NotifyPropertyChanged("apply_symmetric_option");
                }
            }
        }

        /// <summary>
        /// Whether or not the symmetric option checkbox should be visible
        /// </summary>
        public Visibility SymmetricOptionVisibility
        {
            get
            {
                // Collapsed when the extrusion type is none of the three listed types, or when the
                // symmetric option is disallowed.
                if ((slope.extrusion_type != SlopeWizardModel.SlopeWizardExtrusionType.Y_AXIS &&
                    slope.extrusion_type != SlopeWizardModel.SlopeWizardExtrusionType.VECTOR &&
                    slope.extrusion_type != SlopeWizardModel.SlopeWizardExtrusionType.TREND) ||
                    !allowSymmetricOption)
                {
                    return Visibility.Collapsed;
                } else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Current model units
        /// </summary>
        public Units units { get; set; }

        public ICommand UpdatePreviewCommand
        {
            get { return new RelayCommand(UpdatePreview); }
        }

        /// <summary>
        /// Raises the preview notification without changing any data, so the preview can be
        /// refreshed on demand.
        /// </summary>
        private void UpdatePreview(object a)
        {
            NotifyPropertyChanged(UPDATE_PREVIEW);
        }

        /// <summary>
        /// Preview for slopes
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            // Rebuilt on every read. Each entity is labelled "Slope Entity" with null PropertyData
            // and LabelModel. The origin and extrusion vector returned by construct_slope are
            // discarded, and a null result gives an empty list.
            get
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> returnList = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

                // Create the slopes: don't translate the model, do use the set extrusion vector so we can see it in the 3d view.
                Point3D origin;
                Point3D extrusion_vector;

                List<Entity> slope_entities = SlopeWizardView.construct_slope(slope, out origin, out extrusion_vector, false, false);

                // If invalid slope, don't show anything.
                if (slope_entities != null)
                {
                    foreach (Entity e in slope_entities)
                    {
                        returnList.Add(new Tuple<Entity, string, PropertyData, LabelModel>(e, "Slope Entity", null, null));
                    }
                }

                return returnList;
            }
        }

        /// <summary>
        /// Sorts the model's planes in place with SlopeWizard_MatPlaneComparator, so their order
        /// changes even when validation fails. After sorting, right-hand elevations must never
        /// fall: sorted values 10, 20, 15 fail at the pair 20 and 15, while equal values pass. With
        /// no planes this check is skipped and only the polyline is tested.
        /// </summary>
        private bool ValidateData(out string error_msg)
        {
            error_msg = "";

            if (slope.material_planes.Count > 0)
            {
                // First sort the list.
                slope.material_planes.Sort(new SlopeWizard_MatPlaneComparator());

                // Then make sure no material plane crosses another
                for (int i = 0; i < slope.material_planes.Count; ++i)
                {
                    for (int j = i + 1; j < slope.material_planes.Count; ++j)
                    {
                        if (slope.material_planes[j].elevation_right < slope.material_planes[i].elevation_right)
                        {
                            error_msg = "Material planes cannot cross each other.";
                            return false;
                        }
                    }
                }
            }

            // Check that the model is a proper polyline.
            error_msg = "Cannot generate valid polyline.";
            // The polyline message is set before this call, so a null polyline reports it; a
            // self-intersecting polyline replaces it with its own message.
            Polyline2 p = SlopeWizardView.get_slope_polyline(slope);
            if (p == null)
            {
                return false;
            }
            if (Geometer.IsSelfIntersecting(p))
            {
                error_msg = "Polyline cannot self-intersect.";
                return false;
            }

            // We pass!
            error_msg = "";
            return true;
        }

        /// <summary>
        /// On failure the message is shown and base.OnOkay is skipped, which leaves the dialog open
        /// for correction.
        /// </summary>
        public override void OnOkay(object a)
        {
            // Check for invalid model (self intersection, crossing material planes, etc.)
            string error_msg;
            if (!ValidateData(out error_msg))
            {
                msgBoxService.ShowMessageBox(error_msg, "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);

                return;
            }

            base.OnOkay(a);
        }


        /// <summary>
        /// Detaches the model handler before the base close, so the model no longer calls into this
        /// view model.
        /// </summary>
        public override void Close()
        {
            if (slope != null)
            {
                slope.PropertyChanged -= slope_PropertyChanged;
            }
            base.Close();
        }

        /// <summary>
        /// UseH2 and UseH3 are two views of the one flag slope.use_h2, with UseH3 as its negation.
        /// Each setter raises UseH2, UseH3 and use_h2 so that both paired controls update together.
        /// </summary>
        public bool UseH2
        {
            get
            {
                return slope.use_h2;
            }
            set
            {
                if (slope.use_h2 != value)
                {
                    slope.use_h2 = value;
                    NotifyPropertyChanged("UseH2");
                    NotifyPropertyChanged("UseH3");
                    NotifyPropertyChanged("use_h2");
                }
            }
        }

        public bool UseH3
        {
            get
            {
                return !slope.use_h2;
            }
            set
            {
                // Equality here means UseH3 currently differs from value. For example, setting
                // UseH3 to true while use_h2 is true makes use_h2 false.
                if (slope.use_h2 == value)
                {
                    slope.use_h2 = !value;
                    NotifyPropertyChanged("UseH2");
                    NotifyPropertyChanged("UseH3");
                    NotifyPropertyChanged("use_h2");
                }

            }
        }

        /// <summary>
        /// Pattern shared by every height, length and angle property: an unchanged value does
        /// nothing; otherwise the value is stored, derived values are recalculated, and the
        /// property and the preview are notified.
        /// </summary>
        public double Height1
        {

            get
            {
                return slope.h1;
            }
            set
            {
                if (slope.h1 != value)
                {
                    slope.h1 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Height1");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Height2
        {
            get
            {
                return slope.h2;
            }
            set
            {
                if (slope.h2 != value)
                {
                    slope.h2 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Height2");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Height3
        {
            get
            {
                return slope.h3;
            }
            set
            {
                if (slope.h3 != value)
                {
                    slope.h3 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Height3");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        /// <summary>
        /// Same paired-flag pattern as UseH2 and UseH3, applied to slope.use_l2.
        /// </summary>
        public bool UseL2
        {
            get
            {
                return slope.use_l2;
            }
            set
            {
                if (slope.use_l2 != value)
                {
                    slope.use_l2 = value;
                    NotifyPropertyChanged("UseL2");
                    NotifyPropertyChanged("UseL3");
                    NotifyPropertyChanged("use_l2");
                }
            }
        }

        public bool UseL3
        {
            get
            {
                return !slope.use_l2;
            }
            set
            {
                // True when UseL3 currently differs from value; use_l2 is then set to the opposite
                // of value.
                if (slope.use_l2 == value)
                {
                    slope.use_l2 = !value;
                    NotifyPropertyChanged("UseL2");
                    NotifyPropertyChanged("UseL3");
                    NotifyPropertyChanged("use_l2");
                }
            }
        }


        public double Length1
        {

            get
            {
                return slope.l1;
            }
            set
            {
                if (slope.l1 != value)
                {
                    slope.l1 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Length1");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Length2
        {
            get
            {
                return slope.l2;
            }
            set
            {
                if (slope.l2 != value)
                {
                    slope.l2 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Length2");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Length3
        {
            get
            {
                return slope.l3;
            }
            set
            {
                if (slope.l3 != value)
                {
                    slope.l3 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Length3");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Angle1
        {

            get
            {
                return slope.a1;
            }
            set
            {
                if (slope.a1 != value)
                {
                    slope.a1 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Angle1");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double Angle2
        {

            get
            {
                return slope.a2;
            }
            set
            {
                if (slope.a2 != value)
                {
                    slope.a2 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Angle2");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }
        public double Angle3
        {

            get
            {
                return slope.a3;
            }
            set
            {
                if (slope.a3 != value)
                {
                    slope.a3 = value;
                    this.CalculateSlopeLengthHeight();
                    NotifyPropertyChanged("Angle3");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public List<string> ExtrusionTypes
        {
            get
            {
                return _extrusionTypes;
            }
        }

        /// <summary>
        /// Changes only the extrusion, so no length or height recalculation runs before the preview
        /// is notified.
        /// </summary>
        public double ExtrusionDistance
        {
            get
            {
                return slope.extrusion_distance;
            }
            set
            {
                if (slope.extrusion_distance != value)
                {
                    slope.extrusion_distance = value;
                    NotifyPropertyChanged("ExtrusionDistance");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }


        /// <summary>
        /// Also notifies TrendInputVisibility, because that value is derived from the extrusion
        /// type.
        /// </summary>
        public SlopeWizardModel.SlopeWizardExtrusionType ExtrusionType
        {
            get
            {
                return slope.extrusion_type;
            }
            set
            {
                if (slope.extrusion_type != value)
                {
                    slope.extrusion_type = value;
                    NotifyPropertyChanged("TrendInputVisibility");
                    NotifyPropertyChanged("ExtrusionType");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }


        /// <summary>
        /// A bool rather than a Visibility; it is true only for the TREND extrusion type.
        /// </summary>
        public bool TrendInputVisibility
        {
            get
            {
                return ExtrusionType == SlopeWizardModel.SlopeWizardExtrusionType.TREND;
            }
        }

        /// <summary>
        /// Reads and writes through slopeOriginViewModel, so these properties act on the wrapper
        /// built from the latest model origin.
        /// </summary>
        public double SlopeOriginX
        {
            get
            {
                return slopeOriginViewModel.X;
            }
            set
            {
                if (slopeOriginViewModel.X != value)
                {
                    slopeOriginViewModel.X = value;
                    NotifyPropertyChanged("SlopeOriginX");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double SlopeOriginY
        {

            get
            {
                return slopeOriginViewModel.Y;
            }
            set
            {
                if (slopeOriginViewModel.Y != value)
                {
                    slopeOriginViewModel.Y = value;
                    NotifyPropertyChanged("SlopeOriginY");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        public double SlopeOriginZ
        {

            get
            {
                return slopeOriginViewModel.Z;
            }
            set
            {
                if (slopeOriginViewModel.Z != value)
                {
                    slopeOriginViewModel.Z = value;
                    NotifyPropertyChanged("SlopeOriginZ");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }

        /// <summary>
        /// Only the X and Y components of the extrusion vector are exposed here, through the
        /// wrapper built from the latest model vector.
        /// </summary>
        public double SlopeExtrusionVectorX
        {

            get
            {
                return slopeExtrusionVectorViewModel.X;
            }
            set
            {
                if (slopeExtrusionVectorViewModel.X != value)
                {
                    slopeExtrusionVectorViewModel.X = value;
                    NotifyPropertyChanged("SlopeExtrusionVectorX");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }
        public double SlopeExtrusionVectorY
        {
            get
            {
                return slopeExtrusionVectorViewModel.Y;
            }
            set
            {
                if (slopeExtrusionVectorViewModel.Y != value)
                {
                    slopeExtrusionVectorViewModel.Y = value;
                    NotifyPropertyChanged("SlopeExtrusionVectorY");
                    NotifyPropertyChanged(UPDATE_PREVIEW);
                }
            }
        }


        /// <summary>
        /// Writes straight to the model without raising a change notification or a preview update.
        /// </summary>
        public string BaseMaterialID
        {
            get
            {
                return slope.BaseMaterialID;
            }
            set
            {
                if (slope.BaseMaterialID != value)
                {
                    slope.BaseMaterialID = value;
                }
            }
        }

        /// <summary>
        /// Returns the model's list itself, so the insert and delete commands and the sort in
        /// ValidateData all change the model directly. The setter swaps the reference without a
        /// notification.
        /// </summary>
        public List<SlopeWizard_MaterialPlane> MaterialPlanes
        {
            get
            {
                return slope.material_planes;
            }
            set
            {
                if (slope.material_planes != value)
                {
                    slope.material_planes = value;
                }
            }
        }

        /// <summary>
        /// A null value is ignored, so the last non-null selection is kept.
        /// </summary>
        public SlopeWizard_MaterialPlane MaterialPlanesSelectedItem
        {
            get
            {
                return this._materialPlaneSelectedItem;
            }
            set
            {
                if (value != null)
                {
                    this._materialPlaneSelectedItem = value;
                }
            }
        }

    }
}
