/*
 * Wraps a MaterialModel for editing, exposing its longitudinal range, stage-selection bounds and
 * default material as properties that write straight to the model and raise change notifications.
 * At construction, Staging is built from the model's (stage, material id) pairs, with each id
 * resolved to a MaterialProperty through the tunnel's material library. After that, two handlers
 * keep the model's pairs in step with the view: one reacts to collection edits and the other to
 * edits of a single assignment. MaterialAssignment reports each change as an old and new tuple so
 * the matching model entry can be swapped. A converter maps a sequence type to true only for
 * SINGLE_BACKFILL.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using devDept.Geometry;
using LORRAVIA;
using Tooler;

namespace TunnelDesigner
{
    internal class MaterialViewModel : SequenceViewModel
    {
        #region Private

        /// <summary>
        /// Backing store for every scalar property below; only Staging holds separate view-side
        /// state, and that state is mirrored back into this model's Staging.
        /// </summary>
        private MaterialModel _MaterialModel;

        #endregion

        #region Constructors
        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="parentVM"></param>
        public MaterialViewModel(MaterialModel m, object parentVM) : base(m, parentVM)
        {
            _MaterialModel = m;

            // Must follow the assignment of _MaterialModel, because Initialize reads the model's
            // Staging and resolves ids against it.
            Initialize();
        }

        #endregion

        /// <summary>
        /// Start of the sequence along the longitudinal axis of the tunnel geometry.
        /// </summary>
        public double Start
        {
            get => _MaterialModel.D0;
            set
            {
                // Skips the write and the notification when the value is unchanged, so rebinding
                // the same number does not trigger dependent updates.
                if(_MaterialModel.D0 != value)
                {
                    _MaterialModel.D0 = value;

                    RaisePropertyChanged(nameof(Start), -1, -1,
                        AuxChangeRaiserValues(this));
                }
            }
        }

        /// <summary>
        /// End of the sequence along the longitudinal axis of the tunnel geometry.
        /// </summary>
        public double End
        {
            get => _MaterialModel.D1;
            set
            {
                if (_MaterialModel.D1 != value)
                {
                    _MaterialModel.D1 = value;

                    RaisePropertyChanged(nameof(End), -1, -1,
    AuxChangeRaiserValues(this));
                }
            }
        }
    
        /// <summary>
        /// Staged arrangement of material zones.
        /// </summary>
        [DisplayName("Staging")]
        public StagedAssignments Staging { get; private set; }

        /// <summary>
        /// Min longitudinal pos for stage selection.
        /// </summary>
        public double MinT
        {
            get => _MaterialModel.MinD;
            set
            {
                // Same pattern as Start and End: the stored bound is MinD, exposed under the name
                // MinT.
                if (_MaterialModel.MinD != value)
                {
                    _MaterialModel.MinD = value;

                    RaisePropertyChanged(nameof(MinT), -1, -1,
    AuxChangeRaiserValues(this));
                }
            }
        }

        /// <summary>
        /// Max longitudinal pos for stage selection.
        /// </summary>
        public double MaxT
        {
            get => _MaterialModel.MaxD;
            set
            {
                if (_MaterialModel.MaxD != value)
                {
                    _MaterialModel.MaxD = value;

                    RaisePropertyChanged(nameof(MaxT), -1, -1,
    AuxChangeRaiserValues(this));
                }
            }
        }


        /// <summary>
        /// Determines default material.
        /// </summary>
        [DisplayName("Default Material")]
        public MaterialProperty DefaultMaterial
        {
            get => _MaterialModel.DefaultMaterial;
            set
            {
                if (_MaterialModel.DefaultMaterial != value)
                {
                    _MaterialModel.DefaultMaterial = value;

                    RaisePropertyChanged(nameof(DefaultMaterial), -1, -1,
    AuxChangeRaiserValues(this));
                }
            }
        }

        /// <summary>
        /// There is never a special staged value in a material assignment.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool ReApply(object args) => false;

        #region Methods

        // Formats the model into view model.
        private void Initialize()
        {
            Staging = new StagedAssignments();
            // Each model entry is a stage number paired with a material id; the pair is
            // deconstructed directly in the loop header.
            foreach ((int stage, string matid) in _MaterialModel.Staging)
            {
                MaterialProperty prop;
                // The id becomes a MaterialProperty through the property library reached via
                // TunnelVM, so the view shows the full material rather than its id.
                TunnelVM.TunnelM.PropertyLibrary.MaterialLibrary.GetProperty(matid, out prop);
                MaterialAssignment m = new MaterialAssignment
                {
                    Stage = stage,
                    Material = prop
                };
                // The assignment is subscribed before it is added, so later edits to its stage or
                // material reach the model.
                m.PropertyChangedExtended += StagedMaterialPropertyChanged;
                Staging.Add(m);
            }

            // This subscription is attached only after the loop. If it were attached first, every
            // initial Add would append its tuple to the model again and duplicate the existing
            // entries.
            Staging.CollectionChanged += StagingCollectionChanged;
        }
        private void StagedMaterialPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Only MaterialAssignment senders carry the old and new tuples this handler relies on.
            if (!(sender is MaterialAssignment))
                return;

            // The old tuple is swapped for the new one. For example, changing the stage from 2 to
            // 3 on material "A" removes (2,"A") and adds (3,"A"). Tuple equality compares values,
            // so Contains and Remove find the entry by its contents.
            if (_MaterialModel.Staging.Contains(e.OldValue))
            {
                _MaterialModel.Staging.Remove(e.OldValue as Tuple<int, string>);
            }
            _MaterialModel.Staging.Add(e.NewValue as Tuple<int, string>);

            // The notification is named after the nested type rather than a property, so listeners
            // learn that the staging changed without a specific member name.
            RaisePropertyChanged(nameof(MaterialAssignment), -1, -1,
                AuxChangeRaiserValues(this));
        }
        private void StagingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // New assignments are appended to the model and subscribed, so their later
                        // edits go through StagedMaterialPropertyChanged.
                        foreach (MaterialAssignment m in e.NewItems.Cast<MaterialAssignment>())
                        {
                            _MaterialModel.Staging.Add(m.ToTuple());
                            m.PropertyChangedExtended += StagedMaterialPropertyChanged;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Removed assignments lose their model tuple and their subscription, so
                        // edits to a detached instance no longer touch the model.
                        foreach (MaterialAssignment m in e.OldItems.Cast<MaterialAssignment>())
                        {
                            _MaterialModel.Staging.Remove(m.ToTuple());
                            m.PropertyChangedExtended -= StagedMaterialPropertyChanged;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Subscribe new tuple and add to model
                        foreach(MaterialAssignment m in e.NewItems.Cast<MaterialAssignment>())
                        {
                            _MaterialModel.Staging.Add(m.ToTuple());
                            // Unsubscribing before subscribing leaves exactly one handler
                            // attached, even if this instance was already subscribed.
                            m.PropertyChangedExtended -= StagedMaterialPropertyChanged;
                            m.PropertyChangedExtended += StagedMaterialPropertyChanged;
                        }
                        // Remove old tuple
                        foreach (MaterialAssignment m in e.OldItems.Cast<MaterialAssignment>())
                        {
                            _MaterialModel.Staging.Remove(m.ToTuple());
                            m.PropertyChangedExtended -= StagedMaterialPropertyChanged;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Reset empties the whole model staging to match the emptied collection.
                        _MaterialModel.Staging.Clear();
                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        // Reordering leaves the set of pairs unchanged, so the model needs no
                        // update.
                        break;
                    }
                default:
                    // Reached only for an action value outside the five handled ones.
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        /// <summary>
        /// A stage plus a material. Both setters raise PropertyChanged with tuples captured before
        /// and after the change, which the owning view model uses to update its model.
        /// </summary>
        public class MaterialAssignment : PropertyChangedRaiser
        {
            public MaterialAssignment() { }
            public MaterialAssignment(MaterialAssignment m)
            {
                _stage = m.Stage;
                _material = m.Material;
            }
            public MaterialAssignment(int s, MaterialProperty m)
            {
                _stage = s;
                _material = m;
            }

            /// <summary>
            /// Starts at -1, which IsValid treats as not yet assigned.
            /// </summary>
            private int _stage = -1;
            public int Stage
            {
                get { return _stage; }
                set
                {
                    if (_stage != value)
                    {
                        // Captured before the field changes so that subscribers receive the exact
                        // tuple still stored in the model.
                        var oldval = ToTuple();
                        _stage = value;
                        var newval = ToTuple();

                        RaisePropertyChanged(nameof(Stage), oldval, newval, null);
                    }

                }
            }

            private MaterialProperty _material;
            public MaterialProperty Material
            {
                get { return _material; }
                set
                {
                    // A null material is ignored rather than stored, so once a material has been
                    // set, it can only be replaced and never cleared.
                    if (value != null && _material != value)
                    {
                        var oldval = ToTuple();
                        _material = value;
                        var newval = ToTuple();

                        RaisePropertyChanged(nameof(Material), oldval, newval, null);
                    }

                }
            }

            /// <summary>
            /// True once a non-negative stage and a material are both present; a
            /// default-constructed instance fails on both counts.
            /// </summary>
            public bool IsValid()
            {
                return
                    Stage >= 0 &&
                    Material != null;
            }

            public override string ToString()
            {
                return Stage.ToString() +", " + (Material == null ? "<not set>" : Material.Name);
            }

            /// <summary>
            /// This tuple is the form used to identify the assignment in the model, so its equality
            /// decides which model entries are matched.
            /// </summary>
            public Tuple<int, string> ToTuple()
            {
                return Tuple.Create(Stage, GetMaterialID());
            }

            private string GetMaterialID()
            {
                // When no material is set, a placeholder id is returned instead of dereferencing
                // null.
                if (_material != null)
                    return _material.ID;
                else
                    return "";
            }
        }

        /// <summary>
        /// An observable list of assignments whose ToString gives a fixed label for display.
        /// </summary>
        public class StagedAssignments : System.Collections.ObjectModel.ObservableCollection<MaterialAssignment>
        {
            public StagedAssignments() : base() { }
            public override string ToString() => "Material Assignments";
        }
    }

    #region Converters

    class IsBackfillTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-enum input returns an empty array instead of a boolean.
            if (value == null || !(value is MaterialAssignmentSequenceType))
                return new object[] { }; // Return this to not mess with layout

            // Rebuilds the enum value from its name before comparing it with SINGLE_BACKFILL.
            MaterialAssignmentSequenceType typeval = (MaterialAssignmentSequenceType)Enum.Parse(value.GetType(), value.ToString());
            string s = typeval.GetDescription();
            // True only for SINGLE_BACKFILL.
            return typeval == MaterialAssignmentSequenceType.SINGLE_BACKFILL;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always yields an empty array, so the binding is effectively one-way.
            return new object[] { }; // Return this to not mess with layout
        }
    }

    #endregion
}
