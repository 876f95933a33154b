/*
 * Shows a grid dialog for editing the mesh refinement of several geometry entities and, on OK,
 * writes the edits into the caller's MeshRefinementSettings objects. The constructor wraps each
 * entity, name and settings triple in a MeshRefinementInfo row, matched by index. The grid builds
 * its columns from those rows' DisplayName attributes. OK checks the element sizes, copies
 * distribution, element size and offset back by index, then hands over to the base handler. Rows
 * whose geometry is marked used are shown disabled.
 */
namespace LORRAVIA
{
    using System;
    using System.Linq;
    using System.Windows;
    using LORRAVIA.UserInterface;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using devDept.Eyeshot.Entities;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Interaction logic for MeshRefinementWindow.xaml
    /// </summary>
    public partial class MeshRefinementWindow : ModelessWindow
    {
        #region Fields

        private bool _shouldShowImmediateMeshingOption;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        private bool _meshAfterRefinementChange = true;
        /// <summary>
        /// The caller's own list; okayButtonHandler writes into its objects in place, so the caller
        /// sees the edits after OK.
        /// </summary>
        private List<MeshRefinementSettings> _mesh_refinement_settings;
        /// <summary>
        /// The rows the grid shows, one per entity, in the same order as _mesh_refinement_settings.
        /// </summary>
        private ObservableCollection<MeshRefinementInfo> _settings;

        #endregion

        #region Properties

        public bool ShouldShowImmediateMeshingOption
        {
            get
            {
                return _shouldShowImmediateMeshingOption;
            }
            set
            {
                if (_shouldShowImmediateMeshingOption != value)
                {
                    _shouldShowImmediateMeshingOption = value;
                    NotifyPropertyChanged("ShouldShowImmediateMeshingOption");
                }
            }
        }

        public bool MeshAfterRefinementChange
        {
            get
            {
                return _meshAfterRefinementChange;
            }
            set
            {
                if (_meshAfterRefinementChange != value)
                {
                    _meshAfterRefinementChange = value;
                    NotifyPropertyChanged("MeshAfterRefinementChange");
                }
            }
        }

        public Units Units
        {
            get; private set;
        }

        public ObservableCollection<MeshRefinementInfo> MeshRefinementParameters
        {
            get
            {
                return _settings;
            }
            protected set
            {
                if (value != _settings)
                {
                    _settings = value;
                }
            }
        }

        #endregion

        #region Constructors

        public MeshRefinementWindow(Window parent, Units model_units, List<Entity> geometry, List<MeshRefinementSettings> settings, List<string> names, bool showImmediateMeshingOption, List<bool> used = null) : base(parent, true)
        {
            // DataContext is the window itself, set before InitializeComponent, so XAML bindings
            // resolve against these properties as soon as they are created.
            DataContext = this;

            Units = model_units;

            _mesh_refinement_settings = settings;
            _shouldShowImmediateMeshingOption = showImmediateMeshingOption;
            _settings = new ObservableCollection<MeshRefinementInfo>();
            // Rows are built only when geometry, settings and names have equal counts and used is
            // null or just as long; otherwise the grid starts empty. For example, three entities
            // with only two names give no rows.
            if (geometry.Count == settings.Count && geometry.Count == names.Count)
            {
                if (used == null || used.Count == geometry.Count)
                {
                    for (int i = 0; i < geometry.Count; ++i)
                    {
                        // Each row takes its type from the entity and its size, distribution and
                        // offset from the settings at the same index; a missing used list marks
                        // every row unused.
                        _settings.Add(new MeshRefinementInfo(MeshRefinementInfo.get_geometry_type(geometry[i]), names[i], settings[i].AbsoluteElementSize, settings[i].Distribution, settings[i].Offset, used != null ? used[i] : false));
                    }
                }
            }

            // _settings is filled before InitializeComponent, so the grid sees the full collection
            // when it is built.
            InitializeComponent();
        }
        #endregion

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (!CheckValidityOfCurrentControls())
            {
                return;
            }

            // Every row must have an element size above zero; a single zero or negative size stops
            // OK with a message and leaves the settings untouched.
            bool elementSizeIsNonzero = true;
            foreach (MeshRefinementInfo setting in _settings)
            {
                elementSizeIsNonzero &= setting.ElementSize > 0;
            }
            if (!elementSizeIsNonzero)
            {
                MessageBox.Show("Can not have 0-sized elements.");
                return;
            }

            // Write-back is by index and happens only when the counts agree; when the constructor
            // built no rows, the counts differ for any non-empty settings list and nothing is
            // copied.
            if (_settings.Count == _mesh_refinement_settings.Count)
            {
                for (int i = 0; i < _settings.Count(); ++i)
                {
                    MeshRefinementSettings.DistributionType dist = _settings[i].Distribution;
                    _mesh_refinement_settings[i].Distribution = dist;
                    _mesh_refinement_settings[i].AbsoluteElementSize = _settings[i].ElementSize;
                    _mesh_refinement_settings[i].Offset = _settings[i].Offset;
                }
            }

            // The base handler runs only after validation and write-back have succeeded.
            base.okayButtonHandler(sender, e);
        }

        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            //Changing the column name
            string propertyDisplayName = ComponentModelUtilities.GetPropertyDisplayName(e.PropertyDescriptor);
            // The header comes from the property's DisplayName, and the switch below keys on that
            // same text, so renaming a DisplayName changes which template the column gets, or
            // drops the column.
            if (!String.IsNullOrEmpty(propertyDisplayName))
            {
                e.Column.Header = propertyDisplayName;
            }

            switch (propertyDisplayName)
            {
                case ("Name"):
                    var textColumn = new DataGridTemplateColumn();
                    textColumn.CellTemplate = (DataTemplate)Resources["NameTextBox"];
                    textColumn.CellEditingTemplate = (DataTemplate)Resources["NameTextBox"];
                    textColumn.Header = e.Column.Header;
                    // The Name column is at least 35 percent of the window width, e.g. 280 for a
                    // width of 800.
                    textColumn.MinWidth = 0.35 * Width;
                    e.Column = textColumn;
                    break;
                case ("Distribution"):
                    var distributionColumn = new DataGridTemplateColumn();
                    distributionColumn.CellTemplate = (DataTemplate)Resources["DistributionComboBox"];
                    distributionColumn.CellEditingTemplate = (DataTemplate)Resources["DistributionComboBox"];
                    distributionColumn.Header = e.Column.Header;
                    e.Column = distributionColumn;
                    break;
                case ("Element Size"):
                    var sizeColumn = new DataGridTemplateColumn();
                    sizeColumn.CellTemplate = (DataTemplate)Resources["ElementSizeUpDown"];
                    sizeColumn.CellEditingTemplate = (DataTemplate)Resources["ElementSizeUpDown"];
                    sizeColumn.HeaderTemplate = (DataTemplate)Resources["ElementSizeHeader"];
                    sizeColumn.Header = e.Column.Header;
                    e.Column = sizeColumn;
                    break;
                case ("Offset"):
                    var offsetColumn = new DataGridTemplateColumn();
                    offsetColumn.CellTemplate = (DataTemplate)Resources["OffsetSizeUpDown"];
                    offsetColumn.CellEditingTemplate = (DataTemplate)Resources["OffsetSizeUpDown"];
                    offsetColumn.HeaderTemplate = (DataTemplate)Resources["OffsetHeader"];
                    offsetColumn.Header = e.Column.Header;
                    e.Column = offsetColumn;
                    break;
                // Any other property, here GeometryType and IsUsed, gets no column.
                default:
                    //Removing unwanted columns
                    e.Cancel = true;
                    break;
            }
        }

        private void MeshRefinementGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e == null || e.Row == null)
            {
                return;
            }

            DataGridRow row = e.Row;
            // IndexFromContainer gives -1 when the row is not matched to an item, hence the range
            // check.
            int index = MeshRefinementGrid.ItemContainerGenerator.IndexFromContainer(row);
            if (0 <= index && index < this.MeshRefinementParameters.Count)
            {
                // Rows whose geometry is already used are disabled, so their refinement cannot be
                // edited here.
                row.IsEnabled = !this.MeshRefinementParameters[index].IsUsed;
            }
        }
    }

    /// <summary>
    /// Wrapper for mesh refinement settings.
    /// </summary>
    public class MeshRefinementInfo : INotifyPropertyChanged
    {
        #region Enums

        public enum GeometryType
        {
            VOLUME,
            SURFACE,
            CURVE,
            POINT,
            NONE
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// The tests run in order and the first match wins: open surface before closed surface,
        /// then any ICurve, then the point types; an entity matching none of them is NONE.
        /// </summary>
        public static GeometryType get_geometry_type(Entity e)
        {
            if (Geometer.IsOpenSurface(e))
            {
                return GeometryType.SURFACE;
            }
            else if (Geometer.IsClosedSurface(e))
            {
                return GeometryType.VOLUME;
            }
            else if (e is ICurve)
            {
                return GeometryType.CURVE;
            }
            if (e is FastPointCloud || e is PointCloud || e is devDept.Eyeshot.Entities.Point)
            {
                return GeometryType.POINT;
            }
            return GeometryType.NONE;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The name of the geometry this model is wrapping.
        /// </summary>
        [DisplayName("Name")]
        public string Name { get; set; }

        private MeshRefinementSettings.DistributionType _distribution;

        /// <summary>
        /// The mesh distribution.
        /// </summary>
        [DisplayName("Distribution")]
        public MeshRefinementSettings.DistributionType Distribution
        {
            get
            {
                return _distribution;
            }
            set
            {
                if (_distribution != value)
                {
                    _distribution = value;
                    NotifyPropertyChanged("Distribution");
                }
            }
        }

        private double _elementSize;

        /// <summary>
        /// The size of the mesh elements.
        /// </summary>
        [DisplayName("Element Size")]
        public double ElementSize
        {
            get
            {
                return _elementSize;
            }
            set
            {
                if (_elementSize != value)
                {
                    _elementSize = value;
                    NotifyPropertyChanged("ElementSize");
                    // For any distribution other than UNIFORM, the offset follows the element
                    // size; e.g. setting ElementSize to 0.5 also sets Offset to 0.5. Setting the
                    // same size again changes neither.
                    if (Distribution != MeshRefinementSettings.DistributionType.UNIFORM)
                    {
                        Offset = value;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers here pass the property name explicitly, so CallerMemberName is not relied on.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double _offset;

        [DisplayName("Offset")]
        public double Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    NotifyPropertyChanged("Offset");
                }
            }
        }

        /// <summary>
        /// The type of geometry this model is wrapping.
        /// </summary>
        [DisplayName("GeometryType")]
        public GeometryType Geometry { get; private set; }

        /// <summary>
        /// Fixed at construction; MeshRefinementGrid_LoadingRow reads it to disable the row.
        /// </summary>
        [DisplayName("IsUsed")]
        public bool IsUsed { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Offset is set before Distribution and ElementSize, so for a non-uniform distribution a
        /// nonzero esize overwrites it: offset 2 with esize 1 gives Offset 1. With UNIFORM, or with
        /// esize 0 (equal to the field's default, so the setter does nothing), the given offset, by
        /// default -1, is kept.
        /// </summary>
        public MeshRefinementInfo(GeometryType type, string name, double esize, MeshRefinementSettings.DistributionType d, double offset = -1, bool isUsed = false)
        {
            Geometry = type;
            Name = name;
            Offset = offset;
            Distribution = d;
            ElementSize = esize;
            IsUsed = isUsed;
        }

        /// <summary>
        /// Builds a row from an existing refinement node with the same setter order, so the Offset
        /// rule above applies; the geometry type is not known here and is set to NONE.
        /// </summary>
        public MeshRefinementInfo(MeshRefinementNode n)
        {
            Geometry = GeometryType.NONE;
            Name = n.Name;
            Offset = n.RefinementSettings.Offset;
            Distribution = n.RefinementSettings.Distribution;
            ElementSize = n.RefinementSettings.AbsoluteElementSize;
            IsUsed = n.IsUsed;
        }

        #endregion
    }
}
