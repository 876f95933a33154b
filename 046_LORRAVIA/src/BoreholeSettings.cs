/*
 * Holds the borehole display and surface settings bound to a view, and writes and reads them as
 * XML. BoreholeSettings owns a list of nine BoreholeIcon entries built from its current Exterior
 * and Interior brushes, and SelectedIcon points into that list. copyFrom rebuilds the list with
 * new icon objects and reselects by index. fromXML reselects by the stored index and then pushes
 * the loaded brushes onto every icon. Setters raise PropertyChanged so bound views refresh, and
 * getLabel turns a borehole's top location and the selected icon type into a label model.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// One selectable icon shape with its name and two brushes; each setter raises PropertyChanged
    /// with the property's name.
    /// </summary>
    public class BoreholeIcon : INotifyPropertyChanged
    {

        /// <summary>
        /// The explicit values match the positions at which initialize_iconsList adds the icons,
        /// and since the selection is saved as a list index, that order decides which icon a saved
        /// index reopens as.
        /// </summary>
        public enum IconType { VCross = 0, DCross = 1, Dot = 2, Square = 3, TUp = 4, TDown = 5, Rhomb = 6, Circle = 7, Target = 8 };
        //IconType district
        private IconType type;
        public IconType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }
        //name  district
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        //icon exterior color
        private SolidColorBrush exterior;
        public SolidColorBrush Exterior
        {
            get
            {
                return exterior;
            }
            set
            {
                exterior = value;
                OnPropertyChanged("Exterior");
            }
        }
        //icon interior color
        private SolidColorBrush interior;
        public SolidColorBrush Interior
        {
            get
            {
                return interior;
            }
            set
            {
                interior = value;
                OnPropertyChanged("Interior");
            }
        }

        public BoreholeIcon(IconType type, string name, SolidColorBrush exterior, SolidColorBrush interior)
        {
            Type = type;
            Name = name;
            Exterior = exterior;
            Interior = interior;
        }

        /// <summary>
        /// Copies the four values into a new icon; the brushes are the same objects as in bhi, not
        /// duplicates.
        /// </summary>
        public BoreholeIcon(BoreholeIcon bhi)
        {
            Type = bhi.Type;
            Name = bhi.Name;
            Exterior = bhi.Exterior;
            Interior = bhi.Interior;
        }

        #region INotifyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reading the event into a local before the null test means a handler removed between the
        /// test and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }
        #endregion

    }

    public class BoreholeSettings : IXMLConvertible, INotifyPropertyChanged
    {
        #region enums
        public enum SoilLayerPositionType
        {
            [DescriptionWithFileLabel("Elevation", "Elevation")]
            Elevation,
            [DescriptionWithFileLabel("Thickness", "Thickness")]
            Thickness
        }
        #endregion

        //layer position mode  needs to be it's own enum because auto position changes the interpretation of value
        public SoilLayerPositionType LayerPositionMode = SoilLayerPositionType.Elevation;
        //orientation mode
        public LinearDirectionType OrientationMode = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
        //interpolation method
        public SurfaceInterpolationMethod InterpolationMode = SurfaceInterpolationMethod.TINTriangulation;
        //Geological Surface Graph Resolution
        public SurfaceResolutionType SurfaceResolution = SurfaceResolutionType.Standard;

        //icon exterior color
        private SolidColorBrush _exterior;
        /// <summary>
        /// The setter does not touch the icons; they take a new brush only through updateIcons,
        /// which fromXML calls.
        /// </summary>
        public SolidColorBrush Exterior
        {
            get
            {
                return _exterior;
            }
            set
            {
                _exterior = value;
                OnPropertyChanged("Exterior");
            }
        }
        //icon interior color
        private SolidColorBrush _interior;
        public SolidColorBrush Interior
        {
            get
            {
                return _interior;
            }
            set
            {
                _interior = value;
                OnPropertyChanged("Interior");
            }
        }

        //IconsList district
        public ObservableCollection<BoreholeIcon> IconsList;
        private BoreholeIcon _SelectedIcon;
        /// <summary>
        /// Must be an element of IconsList, because toXML saves its position through IndexOf; an
        /// icon not in the list would save as −1, which fromXML maps back to the first icon.
        /// </summary>
        public BoreholeIcon SelectedIcon
        {
            get
            {
                return _SelectedIcon;
            }
            set
            {
                _SelectedIcon = value;
                OnPropertyChanged("SelectedIcon");
            }
        }

        /// <summary>
        /// Backing fields for generate_top and generate_bottom, whose setters raise PropertyChanged
        /// only when the value actually changes.
        /// </summary>
        private bool generate_top_ = false;
        public bool generate_bottom_ = false;

        public BoreholeSettings()
        {
            // Builds the icon list with the default brushes and selects the Target icon.
            restore_defaults();
        }

        public BoreholeSettings(BoreholeSettings other)
        {
            // skipInitIcons is true here because copyFrom creates IconsList itself when it is
            // null.
            restore_defaults(true);
            this.generate_bottom = other.generate_bottom;
            this.generate_top = other.generate_top;
            copyFrom(other);
        }


        /// <param name="skipInitIcons"></param>
        public void restore_defaults(bool skipInitIcons = false)
        {
            // The brushes are set before initialize_iconsList so the new icons take the default
            // colours. With skipInitIcons true, an existing IconsList and SelectedIcon are left as
            // they were, keeping their old brushes.
            LayerPositionMode = SoilLayerPositionType.Elevation;
            OrientationMode = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            InterpolationMode = SurfaceInterpolationMethod.TINTriangulation;
            SurfaceResolution = SurfaceResolutionType.Standard;
            Exterior = System.Windows.Media.Brushes.LightSkyBlue;
            Interior = System.Windows.Media.Brushes.LightSkyBlue;
            generate_bottom = true;
            generate_top = true;
            if (!skipInitIcons) initialize_iconsList();
        }

        /// <summary>
        /// Copy the settings from the input, using deep copy as to not
        /// change the input nor adjust the output in the future.
        /// </summary>
        /// <param name="other"></param>
        public void copyFrom(BoreholeSettings other)
        {
            // Copying from the same instance returns at once; without this check, Clear would
            // empty other.IconsList before the loop reads it.
            if (this.Equals(other)) return;
            this.LayerPositionMode = other.LayerPositionMode;
            this.OrientationMode = other.OrientationMode;
            this.InterpolationMode = other.InterpolationMode;
            this.SurfaceResolution = other.SurfaceResolution;
            this.Exterior = other.Exterior;
            this.Interior = other.Interior;
            if (this.IconsList == null) this.IconsList = new ObservableCollection<BoreholeIcon>();
            else this.IconsList.Clear();
            foreach (BoreholeIcon n in other.IconsList)
            {
                this.IconsList.Add(new BoreholeIcon(n));
            }
            // The selection is matched by position, and a selection missing from other's list
            // (index −1) falls back to index 0, so other.IconsList must not be empty.
            int not_found = other.IconsList.IndexOf(other.SelectedIcon);
            if (not_found < 0 || not_found >= this.IconsList.Count) not_found = 0;
            this.SelectedIcon = this.IconsList[not_found];
            this.generate_bottom = other.generate_bottom;
            this.generate_top = other.generate_top;
        }
        public bool generate_top
        {
            get { return generate_top_; }
            set
            {
                if (value != generate_top_)
                {
                    generate_top_ = value;
                    OnPropertyChanged("generate_top");
                }
            }
        }
        #region INotifyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }
        #endregion

        public bool generate_bottom
        {
            get { return generate_bottom_; }
            set
            {
                if (value != generate_bottom_)
                {
                    generate_bottom_ = value;
                    OnPropertyChanged("generate_bottom");
                }
            }
        }
        /// <summary>
        /// Function for initializing borehole icons
        /// </summary>
        private void initialize_iconsList()
        {
            //initializing list
            IconsList = new ObservableCollection<BoreholeIcon>();
            // Every icon starts with the same Exterior and Interior brush objects as the settings.
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.VCross, "VCross", Exterior, Interior)); // 0
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.DCross, "Dcross", Exterior, Interior)); // 1
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Dot, "Dot", Exterior, Interior));       // 2
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Square, "Square", Exterior, Interior)); // 3
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.TUp, "TUp", Exterior, Interior));       // 4
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.TDown, "TDown", Exterior, Interior));   // 5
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Rhomb, "Rhomb", Exterior, Interior));   // 6
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Circle, "Circle", Exterior, Interior)); // 7
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Target, "Target", Exterior, Interior)); // 8

            //setting default Icon
            this.SelectedIcon = IconsList[8];
        }
        /// <summary>
        /// Assigns the settings' brushes to every icon, so each icon raises PropertyChanged for
        /// both properties.
        /// </summary>
        private void updateIcons()
        {
            foreach (BoreholeIcon icon in IconsList)
            {
                icon.Exterior = Exterior;
                icon.Interior = Interior;
            }
        }

        /// <summary>
        /// Copies the hole's top location into a new point and passes SelectedIcon.Type, so
        /// SelectedIcon must be set; the text is black with a fixed offset of (15, 15).
        /// </summary>
        public LeaderAndBoreholeImageModel getLabel(string id, BoreholeData hole)
        {

            System.Drawing.Color textColor = System.Drawing.Color.Black;
            devDept.Geometry.Vector2D textOffset = new devDept.Geometry.Vector2D(15, 15);
            devDept.Geometry.Point3D startPoint = new devDept.Geometry.Point3D(hole.TopLocation.X, hole.TopLocation.Y, hole.TopLocation.Z);
            return new LeaderAndBoreholeImageModel(id, startPoint,textColor, textOffset, SelectedIcon.Type,Exterior,Interior, hole.Name);
        }

        /// <summary>
        /// output in the Xdocument in XML format
        /// </summary>
        /// <returns></returns>
        public XObjectElement toXML(XObjectElement xBoreholesSettings, XDocumentWithMetadata xDoc)
        {
            // Enums are written as their file labels, and the brushes only as their Color.
            // selectedIcon stores the list index, not the icon type.
            xBoreholesSettings.Item("LayerPositionMode", EnumViewConverter.GetEnumFileLabel(LayerPositionMode));
            xBoreholesSettings.Item("OrientationMode", EnumViewConverter.GetEnumFileLabel(OrientationMode));
            xBoreholesSettings.Item("InterpolationMode", EnumViewConverter.GetEnumFileLabel(InterpolationMode));
            xBoreholesSettings.Item("eMode", EnumViewConverter.GetEnumFileLabel(SurfaceResolution));
            xBoreholesSettings.Item("selectedIcon", IconsList.IndexOf(SelectedIcon));
            xBoreholesSettings.Item("exterior", Exterior.Color);
            xBoreholesSettings.Item("interior", Interior.Color);
            xBoreholesSettings.Item("generate_top", generate_top);
            xBoreholesSettings.Item("generate_bottom", generate_bottom);
            return xBoreholesSettings;
        }

        /// <summary>
        /// read the Xdocument in xML format
        /// </summary>
        public void fromXML(XObjectElement xBoreholesSettings, XDocumentWithMetadata xDoc)
        {
            if (xBoreholesSettings == null)
                return;
            // Each read passes the current setting as the default argument of Item, and the label
            // read back is converted to the enum value.
            string layerPositionMode = xBoreholesSettings.Item("LayerPositionMode", EnumViewConverter.GetEnumFileLabel(LayerPositionMode));
            LayerPositionMode = (SoilLayerPositionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SoilLayerPositionType), layerPositionMode);
            string orientation = xBoreholesSettings.Item("OrientationMode", EnumViewConverter.GetEnumFileLabel(OrientationMode));
            OrientationMode = (LinearDirectionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(LinearDirectionType), orientation);
            string interpolationMode = xBoreholesSettings.Item("InterpolationMode", EnumViewConverter.GetEnumFileLabel(InterpolationMode));
            InterpolationMode = (SurfaceInterpolationMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceInterpolationMethod), interpolationMode);
            string gmode = xBoreholesSettings.Item("eMode", EnumViewConverter.GetEnumFileLabel(SurfaceResolution));
            SurfaceResolution = (SurfaceResolutionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SurfaceResolutionType), gmode);
            // New brushes are built from the stored colours, and updateIcons at the end copies
            // them onto every icon so the icons match the loaded colours.
            this.Exterior = new SolidColorBrush(xBoreholesSettings.Item("exterior", Exterior.Color));
            this.Interior = new SolidColorBrush(xBoreholesSettings.Item("interior", Interior.Color));
            // An index outside the list falls back to the first icon.
            int iconIndex = xBoreholesSettings.Item("selectedIcon", 0);
            if (iconIndex < 0 || iconIndex >= IconsList.Count) iconIndex = 0;
            this.SelectedIcon = IconsList[iconIndex];
            generate_top = xBoreholesSettings.Item("generate_top", generate_top);
            generate_bottom = xBoreholesSettings.Item("generate_bottom", generate_bottom);
            updateIcons();

        }
    }

}
