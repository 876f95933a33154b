/*
 * Holds the display settings of a CAD viewport as bindable properties for a dockable panel
 * captioned "Display". Most properties forward to a library object the class owns: the background
 * settings, the first toolbar, the first grid, the coordinate system icon or the first origin
 * symbol. Colours are converted with ColourConverter on every get and set, and each setter then
 * raises a change notification. View cube, legend, font, display type and auto-refresh values live
 * only in fields here. Initialize must hand over the control before setters that use _CADMV change
 * a value, and two commands add or remove one custom toolbar button, counted against the button
 * total captured at construction.
 */
using DevExpress.Xpf.Docking;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using GarveNix;
using LORRAVIA;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Tooler.Utils;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Environment = devDept.Eyeshot.Environment;
using Grid = devDept.Eyeshot.Grid;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Media.Imaging;

namespace CADModelSpace
{
    /// <summary>
    /// Each setter passes its own property name as a string literal to RaisePropertyChanged, so
    /// renaming a property means changing that string too.
    /// </summary>
    public class DisplayViewModel : PropertyChangedRaiser, IMVVMDockingProperties
    {
        /// <summary>
        /// Viewport control set by Initialize and null until then; setters that call it throw
        /// NullReferenceException if they change a value before Initialize runs.
        /// </summary>
        private CADControl _CADMV;

        /// <summary>
        /// These three flags reach the viewport only through the Invalidate calls in their setters;
        /// all start false.
        /// </summary>
        private bool _ShowExtents;
        private bool _ShowVertices;
        private bool _ShowCurveDirection;
        /// <summary>
        /// Starts true; within this class only its own property reads or writes it.
        /// </summary>
        private bool _AutoRefresh = true;
        /// <summary>
        /// Starts as Rendered; its setter only stores the value and notifies.
        /// </summary>
        private displayType _displayType = displayType.Rendered;

        #region Lights panel

        /// <summary>
        /// Driven by the Lighting setter, which shows or hides the lighting inputs through it.
        /// </summary>
        private Visibility _lightingVisibility;
        private bool _lighting;

        #endregion

        #region Background panel

        /// <summary>
        /// Every background property reads and writes through this object, so it must exist before
        /// any of them is used; the constructor creates it before it assigns BackgroundStyle.
        /// </summary>
        private BackgroundSettings _BackgroundSettings;
        /// <summary>
        /// These three are set from the switch in the BackgroundStyle setter and decide which
        /// gradient colour pickers show.
        /// </summary>
        private Visibility _topColorVisibility;
        private Visibility _bottomColorVisibility;
        private Visibility _intermediateColorVisibility;

        #endregion

        #region ToolBar panel

        /// <summary>
        /// The collection can hold several toolbars, but every toolbar property here works on the
        /// first one through the private ToolBar accessor.
        /// </summary>
        private ObservableCollection<ToolBar> _ToolBars;

        /// <summary>
        /// Button count of the default toolbar, taken in the constructor before any custom button
        /// exists; the add and remove commands compare the current count with it, which limits the
        /// command path to one extra button.
        /// </summary>
        private int _ToolBarButtonCount;

        /// <summary>
        /// Both commands are built on first access to their getters and then reused.
        /// </summary>
        private RelayCommand _AddToolbarButtonCmd;
        private RelayCommand _RemoveToolbarButtonCmd;

        #endregion

        #region Grid panel

        /// <summary>
        /// Every grid property reads and writes Grids[0] only.
        /// </summary>
        private ObservableCollection<Grid> _Grids;

        #endregion

        #region Coordinate System Icon panel

        /// <summary>
        /// All coordinate-system properties delegate to this one icon object.
        /// </summary>
        private CoordinateSystemIcon _CoordinateSystemIcon;
        /// <summary>
        /// Assigned only through its own setter, so it starts at Visibility's default value,
        /// Visible.
        /// </summary>
        private Visibility _CoordinateSystemIconArrowVisibility;

        #endregion

        #region Origin Symbol panel

        /// <summary>
        /// The origin symbol properties use only the first element, through OriginSymbol0.
        /// </summary>
        private ObservableCollection<OriginSymbol> _OriginSymbols;
        /// <summary>
        /// Set by the OriginSymbolStyleType setter.
        /// </summary>
        private Visibility _OriginSymbolArrowVisibility;

        #endregion

        #region ViewCube panel

        /// <summary>
        /// Assigned only through its own setter, so it starts at Visibility's default value,
        /// Visible.
        /// </summary>
        private Visibility _ViewCubeLabelVisibility;
        private bool _ViewCubeVisible = true;
        private bool _viewCubeShowRing = true;
        /// <summary>
        /// Alpha 240 of 255 makes the colour slightly translucent, and equal red, green and blue
        /// channels of 77 give a dark neutral grey.
        /// </summary>
        private Color _ViewCubeColor = Color.FromArgb(240, 77, 77, 77);
        /// <summary>
        /// The six face labels are kept in fields; this class does not pass them to the control.
        /// </summary>
        private string _ViewCubeFrontLabel = "FRONT";
        private string _ViewCubeBackLabel = "BACK";
        private string _ViewCubeRightLabel = "RIGHT";
        private string _ViewCubeLeftLabel = "LEFT";
        private string _ViewCubeTopLabel = "TOP";
        private string _ViewCubeBottomLabel = "BOTTOM";

        #endregion

        #region Legend panel

        /// <summary>
        /// Legend settings are stored only here and are not pushed to the control by this class.
        /// </summary>
        private bool _legendVisible = false;
        private string _legendTitle = "Legend Title";
        /// <summary>
        /// Angle-bracketed placeholder text, shown until a subtitle is set.
        /// </summary>
        private string _legendSubtitle = "<description>";
        /// <summary>
        /// Kept as a string and null until the setter runs.
        /// </summary>
        private string _legendItemSize;

        /// <summary>
        /// Starts at 1; only its own setter changes it.
        /// </summary>
        private int _selectedLegendColorIndex = 1;

        #endregion


        /// <summary>
        /// The order of steps matters here: OriginSymbols must exist before OriginSymbolStyleType
        /// is set, and ToolBars before ToolBar is read. BackgroundSettings must be built before
        /// BackgroundStyle is assigned, because each of those setters reads the object created just
        /// above it.
        /// </summary>
        public DisplayViewModel()
        {
            // _lighting already holds false, so the setter's guard returns at once and never
            // reaches OriginSymbol0, CoordinateSystemIcon or Grids[0], none of which exist yet;
            // assigning true at this point would dereference them.
            Lighting = false;

            // Created here so the Lighting setter and the coordinate-system properties have an
            // icon to work on.
            CoordinateSystemIcon = new CoordinateSystemIcon();

            // Starts with one default symbol, which OriginSymbol0 then returns.
            OriginSymbols = new ObservableCollection<OriginSymbol> { OriginSymbol.GetDefaultOriginSymbol() };
            // Set through the property so the setter also updates OriginSymbolArrowVisibility;
            // Ball is not Arrow, so the arrow colour inputs start Collapsed.
            OriginSymbolStyleType = originSymbolStyleType.Ball;

            // With Step 10 and MajorLinesEvery 4, every fourth line is a major line, 4 × 10 = 40
            // units apart.
            var grid0 = new Grid { Step = 10, MajorLinesEvery = 4 };

            // A single grid, which all grid properties address as Grids[0].
            Grids = new ObservableCollection<Grid> { grid0 };

            // ToolBar reads ToolBars[0], so the collection has to be assigned before the next two
            // lines touch ToolBar.
            ToolBars = new ObservableCollection<ToolBar> { ToolBar.GetDefaultToolBar() };
            ToolBar.Position = ToolBar.positionType.TopCenter;
            // Captured before any custom button is added, so it counts only the default buttons;
            // CanAddToolbarButton, CanRemoveToolbarButton, CustomButtonVisible and
            // OnRemoveToolbarButton all measure against it.
            _ToolBarButtonCount = ToolBar.Buttons.Count;

            // The hex strings are in ARGB order and are converted into the same colour type as the
            // System.Drawing.Color used for the intermediate colour.
            var topColor = ColourConverter.ConvertColor("#FF434752");
            var intermediateColor = System.Drawing.Color.White;
            var bottomColor = ColourConverter.ConvertColor("#FFEDEDED");

            // A linear gradient is the starting background style.
            BackgroundSettings = new BackgroundSettings(backgroundStyleType.LinearGradient, topColor, intermediateColor, bottomColor, 0.75, null);

            // Assigns the style back to itself only to run the setter's switch: with
            // LinearGradient, TopColorVisibility becomes Visible and the bottom and intermediate
            // visibilities become Collapsed.
            BackgroundStyle = BackgroundSettings.StyleMode;

            // Plain auto-property, so later changes to Caption raise no notification.
            Caption = "Display";
        }



        #region IMVVMDockingProperties Members

 

        /// <summary>
        /// Explicit implementation: reachable only through the interface. The getter always returns
        /// "CommonToolGroup", and the setter discards whatever it is given.
        /// </summary>
        string IMVVMDockingProperties.TargetName { get => "CommonToolGroup"; set { } }

        #endregion IMVVMDockingProperties Members

        /// <summary>
        /// Auto-property with no change notification.
        /// </summary>
        public string Caption { get; set; }

        #region Public methods

        /// <summary>
        /// Stores the control used by the extents, vertices, curve direction, turbo, pan and rotate
        /// setters. Calling it again swaps the control, but settings already held here are not
        /// re-applied to the new one by this method.
        /// </summary>
        public void Initialize(CADControl cadMV)
        {
            _CADMV = cadMV;

            // The name passed here belongs to no property of this class.
            RaisePropertyChanged("DisplayViewModel.Initialize");
        }

        #endregion


        public bool ShowExtents
        {
            get
            {
                return _ShowExtents;
            }
            set
            {
                // The equality guard skips both the repaint and the notification on redundant
                // sets, and it means _CADMV is only touched when the value really changes.
                if (_ShowExtents != value)
                {
                    _ShowExtents = value;
                    // Only the field changes here; the control is invalidated so its next repaint
                    // runs after the new value is stored.
                    _CADMV.Invalidate();
                    RaisePropertyChanged("ShowExtents");
                }
            }
        }

        public bool ShowVertices
        {
            get
            {
                return _ShowVertices;
            }
            set
            {
                // Same pattern as ShowExtents: store, invalidate the control, notify, and only on
                // a real change.
                if (_ShowVertices != value)
                {
                    _ShowVertices = value;
                    _CADMV.Invalidate();
                    RaisePropertyChanged("ShowVertices");
                }
            }
        }

        public bool ShowCurveDirection
        {
            get
            {
                return _ShowCurveDirection;
            }
            set
            {
                // Same guarded pattern; it needs Initialize to have run before the first real
                // change.
                if (_ShowCurveDirection != value)
                {
                    _ShowCurveDirection = value;
                    _CADMV.Invalidate();
                    RaisePropertyChanged("ShowCurveDirection");
                }
            }
        }

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool _EnableTurbo = true;
        public bool EnableTurbo
        {
            get => _EnableTurbo;
            set
            {
                if (_EnableTurbo != value)
                {
                    _EnableTurbo = value;

                    // Entity bounding boxes are recomputed before Invalidate, so the repaint that
                    // follows works from updated bounds.
                    _CADMV.Entities.UpdateBoundingBox();

                    _CADMV.Invalidate();
                    RaisePropertyChanged("EnableTurbo");
                }
            }
        }

        /// <summary>
        /// Starts at 3000; no range check, so zero or negative values are stored as given.
        /// </summary>
        private int _TurboMaxComplexity = 3000;
        public int TurboMaxComplexity
        {
            get => _TurboMaxComplexity;
            set
            {
                if (_TurboMaxComplexity != value)
                {
                    _TurboMaxComplexity = value;

                    // Same order as EnableTurbo: bounding boxes first, then the repaint request.
                    _CADMV.Entities.UpdateBoundingBox();

                    _CADMV.Invalidate();
                    RaisePropertyChanged("TurboMaxComplexity");
                }
            }
        }


        public bool AutoRefresh
        {
            get
            {
                return _AutoRefresh;
            }
            set
            {
                // Only stored and notified; no call reaches the control from here.
                if (_AutoRefresh != value)
                {
                    _AutoRefresh = value;

                    RaisePropertyChanged("AutoRefresh");
                }
            }
        }

        public colorThemeType ColorThemeType
        {
            // No field of its own: it reads BackgroundSettings.ColorTheme, so replacing
            // BackgroundSettings changes what this returns without any notification.
            get => BackgroundSettings.ColorTheme;
            set
            {
                if (BackgroundSettings.ColorTheme != value)
                {
                    BackgroundSettings.ColorTheme = value;

                    RaisePropertyChanged("ColorThemeType");
                }
            }
        }

        public displayType DisplayType
        {
            get
            {
                return _displayType;
            }
            set
            {
                if (_displayType != value)
                {
                    // Only stored and notified here.
                    _displayType = value;

                    RaisePropertyChanged("DisplayType");
                }
            }
        }

        #region Lights panel

        /// <summary>
        /// Gets or sets a value indicating whether lights panel visible.
        /// </summary>
        public Visibility LightingVisibility
        {
            get
            {
                return _lightingVisibility;
            }
            set
            {
                // Normally set from the Lighting setter rather than directly.
                if (_lightingVisibility != value)
                {
                    _lightingVisibility = value;

                    RaisePropertyChanged("LightingVisibility");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lighting is currently used.
        /// </summary>
        public bool Lighting
        {
            get
            {
                return _lighting;
            }
            set
            {
                if (_lighting != value)
                {
                    // The field is stored before the objects are updated, so a getter called while
                    // they change already sees the new value.
                    _lighting = value;

                    // Pushes the flag to the first origin symbol, the coordinate system icon and
                    // the first grid only; further symbols or grids added to the collections keep
                    // their own Lighting.
                    OriginSymbol0.Lighting = value;
                    CoordinateSystemIcon.Lighting = value;
                    Grids[0].Lighting = value;

                    // Lighting inputs are shown only while lighting is on.
                    if (value)
                        LightingVisibility = Visibility.Visible;
                    else
                        LightingVisibility = Visibility.Collapsed;

                    RaisePropertyChanged("Lighting");
                }
            }
        }

        #endregion

        #region Background panel

        public BackgroundSettings BackgroundSettings
        {
            get
            {
                return _BackgroundSettings;
            }
            // Has no notification: after a replacement, BackgroundStyle, the colour properties,
            // IntermediateColorPosition and ColorThemeType read the new object on their next get,
            // but bindings are not told to re-read them.
            set
            {
                _BackgroundSettings = value;
            }
        }

        public backgroundStyleType BackgroundStyle
        {
            get
            {
                return _BackgroundSettings.StyleMode;
            }
            set
            {
                // No equality check, so assigning the current style still runs the switch and
                // notifies; the constructor depends on this.
                _BackgroundSettings.StyleMode = value;

                RaisePropertyChanged("BackgroundStyle");

                // The mapping is: Solid and Bitmap hide all three pickers, LinearGradient shows
                // only the top one, BiLinearGradient shows top and bottom, and TriLinearGradient
                // shows all three. Any other style leaves the visibilities as they were.
                switch (value)
                {
                    case backgroundStyleType.Solid:
                    case backgroundStyleType.Bitmap:
                        TopColorVisibility = Visibility.Collapsed;
                        BottomColorVisibility = Visibility.Collapsed;
                        IntermediateColorVisibility = Visibility.Collapsed;
                        break;
                    case backgroundStyleType.LinearGradient:
                        TopColorVisibility = Visibility.Visible;
                        BottomColorVisibility = Visibility.Collapsed;
                        IntermediateColorVisibility = Visibility.Collapsed;
                        break;
                    case backgroundStyleType.BiLinearGradient:
                        TopColorVisibility = Visibility.Visible;
                        BottomColorVisibility = Visibility.Visible;
                        IntermediateColorVisibility = Visibility.Collapsed;
                        break;
                    case backgroundStyleType.TriLinearGradient:
                        TopColorVisibility = Visibility.Visible;
                        BottomColorVisibility = Visibility.Visible;
                        IntermediateColorVisibility = Visibility.Visible;
                        break;
                }
            }
        }

        public System.Windows.Media.Color TopColor
        {
            get
            {
                // Converted on every get; the setter stores the converted value and always
                // notifies, even when the colour has not changed.
                return ColourConverter.ConvertColor(_BackgroundSettings.TopColor);
            }
            set
            {
                _BackgroundSettings.TopColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("TopColor");
            }
        }

        public Visibility TopColorVisibility
        {
            get
            {
                return _topColorVisibility;
            }
            set
            {
                // No equality check; every assignment raises a notification.
                _topColorVisibility = value;

                RaisePropertyChanged("TopColorVisibility");
            }
        }

        public System.Windows.Media.Color BottomColor
        {
            get
            {
                // Converted between colour types on each access, like TopColor.
                return ColourConverter.ConvertColor(_BackgroundSettings.BottomColor);
            }
            set
            {
                _BackgroundSettings.BottomColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("BottomColor");
            }
        }

        public Visibility BottomColorVisibility
        {
            get
            {
                return _bottomColorVisibility;
            }
            set
            {
                // Set from BackgroundStyle's switch; also unguarded.
                _bottomColorVisibility = value;

                RaisePropertyChanged("BottomColorVisibility");
            }
        }

        public System.Windows.Media.Color IntermediateColor
        {
            get
            {
                // Same conversion round-trip as the other background colours.
                return ColourConverter.ConvertColor(_BackgroundSettings.IntermediateColor);
            }
            set
            {
                _BackgroundSettings.IntermediateColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("IntermediateColor");
            }
        }

        public Visibility IntermediateColorVisibility
        {
            get
            {
                return _intermediateColorVisibility;
            }
            set
            {
                // Visible only for TriLinearGradient, through the BackgroundStyle switch.
                _intermediateColorVisibility = value;

                RaisePropertyChanged("IntermediateColorVisibility");
            }
        }

        public double IntermediateColorPosition
        {
            get
            {
                // Exposed as a percentage: a stored 0.75 reads as 75.0, and writing 50 stores 0.5.
                // No clamping is applied in either direction.
                return _BackgroundSettings.IntermediateColorPosition * 100.0;
            }
            set
            {
                _BackgroundSettings.IntermediateColorPosition = value / 100.0;
                RaisePropertyChanged("IntermediateColorPosition");
            }
        }

        #endregion

        #region Toolbar panel

        public ObservableCollection<ToolBar> ToolBars
        {
            get
            {
                return _ToolBars;
            }
            set
            {
                // Replacing the collection changes what ToolBar returns, but _ToolBarButtonCount
                // is not recomputed for the new first toolbar.
                _ToolBars = value;

                RaisePropertyChanged("ToolBars");
            }
        }

        /// <summary>
        /// Reads the first toolbar on each access and throws ArgumentOutOfRangeException if
        /// ToolBars is empty.
        /// </summary>
        private ToolBar ToolBar => ToolBars[0];

        public ToolBar.positionType ToolBarPositionType
        {
            get
            {
                // Delegates to the toolbar's own Position, which the constructor sets to
                // TopCenter.
                return ToolBar.Position;
            }
            set
            {
                ToolBar.Position = value;

                RaisePropertyChanged("ToolBarPositionType");
            }
        }

        public bool IsToolBarEnabled
        {
            // Read-only, and no notification is raised for it in this class.
            get
            {
                return ToolBar.IsEnabled;
            }
        }

        public bool ToolBarVisible
        {
            get
            {
                return ToolBar.Visible;
            }
            set
            {
                // Unguarded, so it notifies on every assignment.
                ToolBar.Visible = value;

                RaisePropertyChanged("ToolBarVisible");
            }
        }

        public bool HomeButtonVisible
        {
            get
            {
                // The fixed indices 0 to 6 below assume the default toolbar's button order: home
                // 0, magnifying glass 1, zoom window 2, zoom 3, pan 4, rotate 5, zoom fit 6.
                return ToolBar.Buttons[0].Visible;
            }
            set
            {
                ToolBar.Buttons[0].Visible = value;

                RaisePropertyChanged("HomeButtonVisible");
            }
        }

        public bool MagnifyingGlassButtonVisible
        {
            get
            {
                return ToolBar.Buttons[1].Visible;
            }
            set
            {
                ToolBar.Buttons[1].Visible = value;

                RaisePropertyChanged("MagnifyingGlassButtonVisible");
            }
        }

        public bool ZoomWindowButtonVisible
        {
            get
            {
                return ToolBar.Buttons[2].Visible;
            }
            set
            {
                // Unguarded, like the other plain button setters.
                ToolBar.Buttons[2].Visible = value;

                RaisePropertyChanged("ZoomWindowButtonVisible");
            }
        }

        public bool ZoomButtonVisible
        {
            get
            {
                return ToolBar.Buttons[3].Visible;
            }
            set
            {
                ToolBar.Buttons[3].Visible = value;

                RaisePropertyChanged("ZoomButtonVisible");
            }
        }

        public bool PanButtonVisible
        {
            get
            {
                return ToolBar.Buttons[4].Visible;
            }
            set
            {
                // Guarded on the button's current state. On a real change it also turns the
                // control's pan action on or off, so hiding the button disables panning; this
                // needs Initialize first.
                if (ToolBar.Buttons[4].Visible != value)
                {
                    ToolBar.Buttons[4].Visible = value;
                    _CADMV.Pan.Enabled = value;

                    RaisePropertyChanged("PanButtonVisible");
                }
            }
        }

        public bool RotateButtonVisible
        {
            get
            {
                return ToolBar.Buttons[5].Visible;
            }
            set
            {
                // Same as PanButtonVisible for rotation: it enables or disables the rotate action
                // on the control and needs Initialize to have run.
                if (ToolBar.Buttons[5].Visible != value)
                {
                    _CADMV.Rotate.Enabled = value;
                    ToolBar.Buttons[5].Visible = value;

                    RaisePropertyChanged("RotateButtonVisible");
                }
            }
        }

        public bool ZoomFitButtonVisible
        {
            get
            {
                return ToolBar.Buttons[6].Visible;
            }
            set
            {
                // Changes only the button; the zoom-fit action itself is left alone.
                ToolBar.Buttons[6].Visible = value;

                RaisePropertyChanged("ZoomFitButtonVisible");
            }
        }

        public bool CustomButtonVisible
        {
            get
            {
                // A count equal to the baseline means no custom button exists, and in that case
                // the getter reports true.
                if (ToolBar.Buttons.Count == _ToolBarButtonCount)
                    return true;

                // Index 7 is the first slot after the default buttons only when the baseline count
                // is 7, matching the seven fixed indices used above; the add and remove code uses
                // _ToolBarButtonCount instead.
                return ToolBar.Buttons[7].Visible;
            }
            set
            {
                // With no custom button present, the setter writes nothing and only raises the
                // notification.
                if (ToolBar.Buttons.Count > _ToolBarButtonCount)
                    ToolBar.Buttons[7].Visible = value;

                RaisePropertyChanged("CustomButtonVisible");
            }
        }

        /// <summary>
        /// Starts Collapsed and is switched by the add and remove handlers to show or hide the
        /// custom-button options.
        /// </summary>
        private Visibility _customButtonVisibility = Visibility.Collapsed;
        public Visibility CustomButtonVisibility
        {
            get
            {
                return _customButtonVisibility;
            }
            set
            {
                _customButtonVisibility = value;

                RaisePropertyChanged("CustomButtonVisibility");
            }
        }

        public RelayCommand AddToolbarButtonCommand
        {
            get
            {
                // Built once on first access; later reads return the same command object.
                if (_AddToolbarButtonCmd == null)
                {
                    _AddToolbarButtonCmd = new RelayCommand(
                        (parameter) =>
                        {
                            OnAddToolbarButton(parameter);
                        },
                        (parameter) =>
                        {
                            return CanAddToolbarButton(parameter);
                        }
                        );
                }

                return _AddToolbarButtonCmd;
            }
        }

        private bool CanAddToolbarButton(object parameter)
        {
            // True only while the toolbar holds exactly the default buttons, so the command path
            // allows at most one custom button.
            return ToolBar.Buttons.Count == _ToolBarButtonCount;
        }

        /// <summary>
        /// Public, and it does not check CanAddToolbarButton itself, so calling it directly adds a
        /// button whatever the current count.
        /// </summary>
        public void OnAddToolbarButton(object parameter)
        {
            // The image comes from a resource named gears.png, resolved to a URI through
            // AuxVisualElements.
            BitmapImage img = new BitmapImage(AuxVisualElements.GetUriFromResource("gears.png"));

            // Appended after the default buttons, so it lands at index _ToolBarButtonCount.
            ToolBar.Buttons.Add(new ToolBarButton(img, "CustomButton", "Custom button", ToolBarButton.styleType.ToggleButton, true));

            CustomButtonVisibility = Visibility.Visible;
        }

        public RelayCommand RemoveToolbarButtonCommand
        {
            get
            {
                // Lazily built and cached, the same way as the add command.
                if (_RemoveToolbarButtonCmd == null)
                {
                    _RemoveToolbarButtonCmd = new RelayCommand(
                        (parameter) =>
                        {
                            OnRemoveToolbarButton(parameter);
                        },
                        (parameter) =>
                        {
                            return CanRemoveToolbarButton(parameter);
                        }
                        );
                }

                return _RemoveToolbarButtonCmd;
            }
        }

        private bool CanRemoveToolbarButton(object parameter)
        {
            // True only when a button beyond the default set exists.
            return ToolBar.Buttons.Count > _ToolBarButtonCount;
        }

        /// <summary>
        /// Precondition: the toolbar must hold more than _ToolBarButtonCount buttons, otherwise
        /// RemoveAt throws ArgumentOutOfRangeException; the command's CanExecute enforces this, but
        /// a direct call does not.
        /// </summary>
        public void OnRemoveToolbarButton(object parameter)
        {
            // Removes the slot right after the default buttons; if extra buttons were added by
            // direct calls, only the first of them goes.
            ToolBar.Buttons.RemoveAt(_ToolBarButtonCount);

            CustomButtonVisibility = Visibility.Collapsed;
            // Traced: after the removal the count equals the baseline, so the setter writes
            // nothing and only notifies, and the getter then returns true.
            CustomButtonVisible = true;
        }

        #endregion

        #region Grid panel

        /// <summary>
        /// Gets or sets the grids.
        /// </summary>
        public ObservableCollection<Grid> Grids
        {
            get
            {
                return _Grids;
            }
            set
            {
                // Replacing the collection makes every grid property switch to the new first grid;
                // an empty collection makes them throw.
                _Grids = value;

                RaisePropertyChanged("Grids");
            }
        }

        public bool GridAlwaysBehind
        {
            get
            {
                return Grids[0].AlwaysBehind;
            }
            set
            {
                // Unguarded; it notifies on every assignment.
                Grids[0].AlwaysBehind = value;

                RaisePropertyChanged("GridAlwaysBehind");
            }
        }

        /// <summary>
        /// Gets or sets the grid step.
        /// </summary>
        public double GridStep
        {
            get
            {
                return Grids[0].Step;
            }
            set
            {
                // Not validated, so zero or negative steps pass straight to the grid.
                Grids[0].Step = value;

                RaisePropertyChanged("GridStep");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether grid auto size.
        /// </summary>
        public bool GridAutoSize
        {
            get
            {
                return Grids[0].AutoSize;
            }
            set
            {
                // Passes straight through to the first grid.
                Grids[0].AutoSize = value;

                RaisePropertyChanged("GridAutoSize");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether grid auto step.
        /// </summary>
        public bool GridAutoStep
        {
            get
            {
                return Grids[0].AutoStep;
            }
            set
            {
                // Written to the grid before the visibility changes; auto step shows the minimum
                // and maximum line count inputs, and turning it off hides them.
                Grids[0].AutoStep = value;

                RaisePropertyChanged("GridAutoStep");

                if (value)
                    GridNumberOfLinesVisibility = Visibility.Visible;
                else
                    GridNumberOfLinesVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Starts Collapsed regardless of the first grid's actual AutoStep, and changes only when
        /// GridAutoStep is assigned.
        /// </summary>
        private Visibility _gridNumberOfLinesVisibility = Visibility.Collapsed;
        public Visibility GridNumberOfLinesVisibility
        {
            get
            {
                return _gridNumberOfLinesVisibility;
            }
            set
            {
                _gridNumberOfLinesVisibility = value;

                RaisePropertyChanged("GridNumberOfLinesVisibility");
            }
        }

        public int GridMinNumberOfLines
        {
            get
            {
                return Grids[0].MinNumberOfLines;
            }
            set
            {
                // Minimum and maximum are not checked against each other, so a minimum above the
                // maximum is stored as given.
                Grids[0].MinNumberOfLines = value;

                RaisePropertyChanged("GridMinNumberOfLines");
            }
        }

        public int GridMaxNumberOfLines
        {
            get
            {
                return Grids[0].MaxNumberOfLines;
            }
            set
            {
                // Same pass-through as the minimum, with no ordering check.
                Grids[0].MaxNumberOfLines = value;

                RaisePropertyChanged("GridMaxNumberOfLines");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether grid visible.
        /// </summary>
        public bool GridVisible
        {
            get
            {
                return Grids[0].Visible;
            }
            set
            {
                // Unguarded pass-through to the first grid.
                Grids[0].Visible = value;

                RaisePropertyChanged("GridVisible");
            }
        }

        /// <summary>
        /// Gets or sets the grid line color.
        /// </summary>
        public System.Windows.Media.Color GridLineColor
        {
            get
            {
                // Each grid colour converts between WPF and library colour types on every get and
                // set.
                return ColourConverter.ConvertColor(Grids[0].LineColor);
            }
            set
            {
                Grids[0].LineColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("GridLineColor");
            }
        }

        /// <summary>
        /// Gets or sets the grid Color Axis X.
        /// </summary>
        public System.Windows.Media.Color GridColorAxisX
        {
            get
            {
                return ColourConverter.ConvertColor(Grids[0].ColorAxisX);
            }
            set
            {
                // Same conversion pattern as GridLineColor.
                Grids[0].ColorAxisX = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("GridColorAxisX");
            }
        }

        /// <summary>
        /// Gets or sets the grid Color Axis Y.
        /// </summary>
        public System.Windows.Media.Color GridColorAxisY
        {
            get
            {
                return ColourConverter.ConvertColor(Grids[0].ColorAxisY);
            }
            set
            {
                // Same conversion pattern, applied to the Y axis colour.
                Grids[0].ColorAxisY = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("GridColorAxisY");
            }
        }

        /// <summary>
        /// Gets or sets the Fill Color.
        /// </summary>
        public System.Windows.Media.Color GridFillColor
        {
            get
            {
                return ColourConverter.ConvertColor(Grids[0].FillColor);
            }
            set
            {
                // Converted on each access, like the other grid colours.
                Grids[0].FillColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("GridFillColor");
            }
        }

        /// <summary>
        /// Gets or sets the major lines every.
        /// </summary>
        public int GridMajorLinesEvery
        {
            get
            {
                return Grids[0].MajorLinesEvery;
            }
            set
            {
                // Starts at 4 from the constructor; together with GridStep it sets the spacing of
                // major lines, for example 4 × 10 = 40.
                Grids[0].MajorLinesEvery = value;

                RaisePropertyChanged("GridMajorLinesEvery");
            }
        }

        /// <summary>
        /// Gets or sets the grid major line color.
        /// </summary>
        public System.Windows.Media.Color GridMajorLineColor
        {
            get
            {
                return ColourConverter.ConvertColor(Grids[0].MajorLineColor);
            }
            set
            {
                // Same conversion pattern as GridLineColor.
                Grids[0].MajorLineColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("GridMajorLineColor");
            }
        }

        #endregion

        #region Coordinate system icon panel
        public CoordinateSystemIcon CoordinateSystemIcon
        {
            get
            {
                return _CoordinateSystemIcon;
            }
            set
            {
                // Replacing the icon notifies only this name; the dependent icon properties are
                // not notified, and the current Lighting value is not copied onto the new icon.
                _CoordinateSystemIcon = value;

                RaisePropertyChanged("CoordinateSystemIcon");
            }
        }

        public bool CoordinateSystemIconVisible
        {
            get
            {
                return CoordinateSystemIcon.Visible;
            }
            set
            {
                // Unguarded pass-through to the icon.
                CoordinateSystemIcon.Visible = value;

                RaisePropertyChanged("CoordinateSystemIconVisible");
            }
        }

        public coordinateSystemPositionType CoordinateSystemIconPositionType
        {
            get
            {
                return CoordinateSystemIcon.Position;
            }
            set
            {
                // Passes the position enum straight to the icon.
                CoordinateSystemIcon.Position = value;

                RaisePropertyChanged("CoordinateSystemIconPositionType");
            }
        }

        public System.Windows.Media.Color CoordinateSystemIconLabelColor
        {
            get
            {
                return ColourConverter.ConvertColor(CoordinateSystemIcon.LabelColor);
            }
            set
            {
                // Converted from the WPF colour before it is stored on the icon.
                CoordinateSystemIcon.LabelColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("CoordinateSystemIconLabelColor");
            }
        }

        public Visibility CoordinateSystemIconArrowVisibility
        {
            get
            {
                return _CoordinateSystemIconArrowVisibility;
            }
            set
            {
                // A UI-only flag; the icon itself is not changed by it.
                _CoordinateSystemIconArrowVisibility = value;

                RaisePropertyChanged("CoordinateSystemIconArrowVisibility");
            }
        }

        public System.Windows.Media.Color CoordinateSystemIconArrowColorX
        {
            get
            {
                return ColourConverter.ConvertColor(CoordinateSystemIcon.ArrowColorX);
            }
            set
            {
                // The three arrow colours follow the same conversion and notification pattern.
                CoordinateSystemIcon.ArrowColorX = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("CoordinateSystemIconArrowColorX");
            }
        }

        public System.Windows.Media.Color CoordinateSystemIconArrowColorY
        {
            get
            {
                return ColourConverter.ConvertColor(CoordinateSystemIcon.ArrowColorY);
            }
            set
            {
                CoordinateSystemIcon.ArrowColorY = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("CoordinateSystemIconArrowColorY");
            }
        }

        public System.Windows.Media.Color CoordinateSystemIconArrowColorZ
        {
            get
            {
                return ColourConverter.ConvertColor(CoordinateSystemIcon.ArrowColorZ);
            }
            set
            {
                CoordinateSystemIcon.ArrowColorZ = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("CoordinateSystemIconArrowColorZ");
            }
        }

        public string CoordinateSystemIconLabelX
        {
            get
            {
                return CoordinateSystemIcon.LabelAxisX;
            }
            set
            {
                // Labels pass straight through, so null or empty strings are stored as given.
                CoordinateSystemIcon.LabelAxisX = value;

                RaisePropertyChanged("CoordinateSystemIconLabelX");
            }
        }

        public string CoordinateSystemIconLabelY
        {
            get
            {
                return CoordinateSystemIcon.LabelAxisY;
            }
            set
            {
                // Same pass-through for the Y axis label.
                CoordinateSystemIcon.LabelAxisY = value;

                RaisePropertyChanged("CoordinateSystemIconLabelY");
            }
        }

        public string CoordinateSystemIconLabelZ
        {
            get
            {
                return CoordinateSystemIcon.LabelAxisZ;
            }
            set
            {
                // Same pass-through for the Z axis label.
                CoordinateSystemIcon.LabelAxisZ = value;

                RaisePropertyChanged("CoordinateSystemIconLabelZ");
            }
        }

        #endregion Coordinate system icon panel

        #region Origin Symbol panel

        public ObservableCollection<OriginSymbol> OriginSymbols
        {
            get
            {
                return _OriginSymbols;
            }
            set
            {
                // Replacing the collection changes what OriginSymbol0 returns without notifying
                // the dependent properties.
                _OriginSymbols = value;

                RaisePropertyChanged("OriginSymbols");
            }
        }

        /// <summary>
        /// Reads the first element on every access and throws ArgumentOutOfRangeException on an
        /// empty collection.
        /// </summary>
        private OriginSymbol OriginSymbol0 => OriginSymbols[0];

        public bool OriginSymbolVisible
        {
            get
            {
                return OriginSymbol0.Visible;
            }
            set
            {
                // Unguarded pass-through to the first symbol.
                OriginSymbol0.Visible = value;

                RaisePropertyChanged("OriginSymbolVisible");
            }
        }

        public originSymbolStyleType OriginSymbolStyleType
        {
            get
            {
                return OriginSymbol0.StyleMode;
            }
            set
            {
                // The style is stored first, then the arrow visibility is derived, then the
                // notification is raised; there is no equality guard.
                OriginSymbol0.StyleMode = value;
                // Only the Arrow style shows the arrow colour inputs; every other style collapses
                // them.
                if (value == originSymbolStyleType.Arrow)
                    OriginSymbolArrowVisibility = Visibility.Visible;
                else
                    OriginSymbolArrowVisibility = Visibility.Collapsed;

                RaisePropertyChanged("OriginSymbolStyleType");
            }
        }

        public System.Windows.Media.Color OriginSymbolLabelColor
        {
            get
            {
                return ColourConverter.ConvertColor(OriginSymbol0.LabelColor);
            }
            set
            {
                // Converted between colour types, as with the other symbol colours.
                OriginSymbol0.LabelColor = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("OriginSymbolLabelColor");
            }
        }

        public Visibility OriginSymbolArrowVisibility
        {
            get
            {
                return _OriginSymbolArrowVisibility;
            }
            set
            {
                // A UI-only flag, driven from OriginSymbolStyleType.
                _OriginSymbolArrowVisibility = value;

                RaisePropertyChanged("OriginSymbolArrowVisibility");
            }
        }

        public System.Windows.Media.Color OriginSymbolArrowColorX
        {
            get
            {
                return ColourConverter.ConvertColor(OriginSymbol0.ArrowColorX);
            }
            set
            {
                // The three arrow colours use the same conversion and notification pattern.
                OriginSymbol0.ArrowColorX = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("OriginSymbolArrowColorX");
            }
        }

        public System.Windows.Media.Color OriginSymbolArrowColorY
        {
            get
            {
                return ColourConverter.ConvertColor(OriginSymbol0.ArrowColorY);
            }
            set
            {
                OriginSymbol0.ArrowColorY = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("OriginSymbolArrowColorY");
            }
        }

        public System.Windows.Media.Color OriginSymbolArrowColorZ
        {
            get
            {
                return ColourConverter.ConvertColor(OriginSymbol0.ArrowColorZ);
            }
            set
            {
                OriginSymbol0.ArrowColorZ = ColourConverter.ConvertColor(value);
                RaisePropertyChanged("OriginSymbolArrowColorZ");
            }
        }

        public string OriginSymbolLabelX
        {
            get
            {
                return OriginSymbol0.LabelAxisX;
            }
            set
            {
                // Labels are passed through as given, with no null check.
                OriginSymbol0.LabelAxisX = value;

                RaisePropertyChanged("OriginSymbolLabelX");
            }
        }

        public string OriginSymbolLabelY
        {
            get
            {
                return OriginSymbol0.LabelAxisY;
            }
            set
            {
                OriginSymbol0.LabelAxisY = value;

                RaisePropertyChanged("OriginSymbolLabelY");
            }
        }

        public string OriginSymbolLabelZ
        {
            get
            {
                return OriginSymbol0.LabelAxisZ;
            }
            set
            {
                OriginSymbol0.LabelAxisZ = value;

                RaisePropertyChanged("OriginSymbolLabelZ");
            }
        }

        #endregion Origin Symbol panel



        #region ViewCube panel

        public bool ViewCubeVisible
        {
            get
            {
                return _ViewCubeVisible;
            }
            set
            {
                // View cube values are held only in fields here; this class does not apply them to
                // the control.
                _ViewCubeVisible = value;

                RaisePropertyChanged("ViewCubeVisible");
            }
        }

        public bool ViewCubeShowRing
        {
            get
            {
                return _viewCubeShowRing;
            }
            set
            {
                // Starts true and is stored as given.
                _viewCubeShowRing = value;

                RaisePropertyChanged("ViewCubeShowRing");
            }
        }

        public Color ViewCubeColor
        {
            get
            {
                return _ViewCubeColor;
            }
            set
            {
                // Held directly as a WPF Color with no ColourConverter round-trip, unlike the
                // colours that delegate to library objects.
                _ViewCubeColor = value;

                RaisePropertyChanged("ViewCubeColor");
            }
        }

        public string ViewCubeFrontLabel
        {
            get
            {
                return _ViewCubeFrontLabel;
            }
            set
            {
                // Every face label is stored and notified unguarded; null or empty values are
                // accepted.
                _ViewCubeFrontLabel = value;

                RaisePropertyChanged("ViewCubeFrontLabel");
            }
        }

        public string ViewCubeBackLabel
        {
            get
            {
                return _ViewCubeBackLabel;
            }
            set
            {
                _ViewCubeBackLabel = value;

                RaisePropertyChanged("ViewCubeBackLabel");
            }
        }

        public string ViewCubeRightLabel
        {
            get
            {
                return _ViewCubeRightLabel;
            }
            set
            {
                _ViewCubeRightLabel = value;

                RaisePropertyChanged("ViewCubeRightLabel");
            }
        }

        public string ViewCubeLeftLabel
        {
            get
            {
                return _ViewCubeLeftLabel;
            }
            set
            {
                _ViewCubeLeftLabel = value;

                RaisePropertyChanged("ViewCubeLeftLabel");
            }
        }

        public string ViewCubeTopLabel
        {
            get
            {
                return _ViewCubeTopLabel;
            }
            set
            {
                _ViewCubeTopLabel = value;

                RaisePropertyChanged("ViewCubeTopLabel");
            }
        }

        public string ViewCubeBottomLabel
        {
            get
            {
                return _ViewCubeBottomLabel;
            }
            set
            {
                _ViewCubeBottomLabel = value;

                RaisePropertyChanged("ViewCubeBottomLabel");
            }
        }

        public Visibility ViewCubeLabelVisibility
        {
            get
            {
                return _ViewCubeLabelVisibility;
            }
            set
            {
                // A UI-only flag that starts at Visible.
                _ViewCubeLabelVisibility = value;

                RaisePropertyChanged("ViewCubeLabelVisibility");
            }
        }

        #endregion ViewCube panel

        #region Legend panel

        /// <summary>
        /// Gets or sets a value indicating whether the legend is visible.
        /// </summary>
        public bool LegendVisible
        {
            get
            {
                return _legendVisible;
            }
            set
            {
                // Unguarded; it notifies on every assignment.
                _legendVisible = value;

                RaisePropertyChanged("LegendVisible");
            }
        }

        /// <summary>
        /// Gets or sets the legend title.
        /// </summary>
        public string LegendTitle
        {
            get
            {
                return _legendTitle;
            }
            set
            {
                // Stored as given, starting from the "Legend Title" default.
                _legendTitle = value;

                RaisePropertyChanged("LegendTitle");
            }
        }

        /// <summary>
        /// Gets or sets the legend subtitle.
        /// </summary>
        public string LegendSubtitle
        {
            get
            {
                return _legendSubtitle;
            }
            set
            {
                // Replaces the angle-bracketed placeholder once set.
                _legendSubtitle = value;

                RaisePropertyChanged("LegendSubtitle");
            }
        }

        /// <summary>
        /// Gets or sets the legend item size.
        /// </summary>
        public string LegendItemSize
        {
            get
            {
                return _legendItemSize;
            }
            set
            {
                // Kept as a string, so no numeric parsing or range check happens here.
                _legendItemSize = value;

                RaisePropertyChanged("LegendItemSize");
            }
        }

        /// <summary>
        /// Gets or sets the legend color index.
        /// </summary>
        public int SelectedLegendColorIndex
        {
            get
            {
                return _selectedLegendColorIndex;
            }
            set
            {
                // The only legend property with an equality guard, so re-selecting the same index
                // raises no notification.
                if (_selectedLegendColorIndex != value)
                {
                    _selectedLegendColorIndex = value;

                    RaisePropertyChanged("SelectedLegendColorIndex");
                }
            }
        }

        #endregion

        /// <summary>
        /// The system caption font is read once, when the view model is created, so later system
        /// font changes are not picked up.
        /// </summary>
        private FontFamily _FontFamily = SystemFonts.CaptionFontFamily;
        public FontFamily FontFamily
        {
            get => _FontFamily;
            set
            {
                // Skips the notification when the assigned value compares equal to the stored one.
                if (_FontFamily != value)
                {
                    _FontFamily = value;

                    RaisePropertyChanged("FontFamily");
                }
            }
        }
    }
}
