/*
 * Edits an overlay table's settings in a modeless window and writes each change straight into the
 * settings object the caller passed in, raising SettingsUpdatedEvent so listeners can redraw. The
 * constructor snapshots those settings into a second object, which Cancel copies back over the
 * live one to undo edits. OK and Cancel both call cleanup before closing so that no viewport mouse
 * handlers stay attached. The font, colour, floating and position properties are thin wrappers
 * over the live settings that also notify bindings. Setting addedSetPositionListeners to true
 * hooks mouse move and click on the active document's viewport layout, so the mouse repositions
 * the table as percentages of a viewport's size until a click fixes the position and unhooks both
 * handlers.
 */
using DevExpress.Xpf.Editors.Validation;
using Eyeshot3DView;
using Render;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for OverlayTableOptionsWindow.xaml
    /// </summary>
    public partial class OverlayTableOptionsWindow : ModelessWindow
    {
        #region fields
        /// <summary>
        /// Taken from the live settings' RowSettings in the constructor, so the grid edits the same
        /// collection object that the settings hold.
        /// </summary>
        private ObservableCollection<OverlayTableRowSettings> _rowSettings;
        private ObservableCollection<OverlayTableColSettings> _colSettings;
        /// <summary>
        /// Snapshot taken at construction; only cancelButtonHandler reads it, to restore
        /// _overlaySettings.
        /// </summary>
        private OverlayTableSettings _orig_OverlaySettings;
        /// <summary>
        /// The caller's own settings instance, not a copy: every setter mutates it directly, so
        /// changes are live before OK is pressed.
        /// </summary>
        private OverlayTableSettings _overlaySettings;
        private ObservableCollection<System.Drawing.ContentAlignment> _viewportAlignList;
        /// <summary>
        /// Choices for the viewport selector: indices 0 to 3, plus -1, which setPosition treats as
        /// no viewport.
        /// </summary>
        private ObservableCollection<int> _viewportList;
        /// <summary>
        /// Written only by the OverlayPositionPercentage setter; setPosition and the x/y properties
        /// write to the settings object instead.
        /// </summary>
        private System.Drawing.PointF overlayPositionPercentage;
        /// <summary>
        /// Whether the mouse handlers are attached; change it only through the
        /// addedSetPositionListeners property so that attaching and detaching stay paired.
        /// </summary>
        private bool _addedSetPositionListeners;
        #endregion
        #region public constructors
        /// <summary>
        /// Order matters: the snapshot is filled before anything can edit the settings, and the
        /// lists and row/column collections exist before InitializeComponent, so the XAML bindings
        /// find them on their first read.
        /// </summary>
        public OverlayTableOptionsWindow(Window parent, OverlayTableSettings overlay_settings) : base(parent, true)
        {
            DataContext = this;
            _orig_OverlaySettings = new OverlayTableSettings();
            _orig_OverlaySettings.CopyFrom(overlay_settings);
            _overlaySettings = overlay_settings;
            _viewportList = new ObservableCollection<int>();
            _viewportList.Add(0);
            _viewportList.Add(1);
            _viewportList.Add(2);
            _viewportList.Add(3);
            _viewportList.Add(-1);

            // Eight of the nine ContentAlignment values are offered; MiddleCenter is not.
            _viewportAlignList = new ObservableCollection<System.Drawing.ContentAlignment>();
            _viewportAlignList.Add(ContentAlignment.BottomCenter);
            _viewportAlignList.Add(ContentAlignment.BottomLeft);
            _viewportAlignList.Add(ContentAlignment.BottomRight);
            _viewportAlignList.Add(ContentAlignment.MiddleLeft);
            _viewportAlignList.Add(ContentAlignment.MiddleRight);
            _viewportAlignList.Add(ContentAlignment.TopCenter);
            _viewportAlignList.Add(ContentAlignment.TopLeft);
            _viewportAlignList.Add(ContentAlignment.TopRight);

            // Re-assigns each value through its property setter, which writes it back to the same
            // settings object and raises a change notification for each property.
            SettingsToDialog();
            _rowSettings = _overlaySettings.RowSettings;
            _colSettings = _overlaySettings.ColSettings;

            
            InitializeComponent();
        }

        /// <summary>
        /// change in values in property controls
        /// </summary>
        public event PropertyChangedEventHandler SettingsUpdatedEvent;

        /// <summary>
        /// apply these changes to all open plot windows
        /// </summary>
        public event PropertyChangedEventHandler ApplyToAllEvent;

        #endregion

        #region private methods
        // ==========================
        /// <summary>
        /// get setting values from current plot properties object and 
        /// use them to initialise dialog controls
        /// </summary>
        private void SettingsToDialog()
        {
            font_name = _overlaySettings.FontName;
            // The cast truncates, so a stored size of 10.5 is written back as 10.
            font_size = (int)_overlaySettings.FontSize;
            font_style = _overlaySettings.FontStyle;
            font_color = _overlaySettings.FontColor;
            table_color = _overlaySettings.TableColor;
            body_color = _overlaySettings.BodyColor;
            header_color = _overlaySettings.HeaderColor;
            type_face = _overlaySettings.Typeface;

            // Unlike the font and colour setters, this setter also raises SettingsUpdatedEvent, so
            // a reload from defaultsButtonHandler notifies listeners.
            floating_enabled = OverlaySettings.IsFloatingEnabled;
        }
        /// <summary>
        /// Selection handler: copies ViewportAlignment into TableAlignment first, then forwards the
        /// original sender and args to UpdateTableEvent before the general update notification.
        /// </summary>
        public virtual void UpdateTable(object sender, SelectionChangedEventArgs args)
        {
            OverlaySettings.TableAlignment = OverlaySettings.ViewportAlignment;
            UpdateTableEvent?.Invoke(sender, args);
            SettingsUpdatedEvent?.Invoke(this, null);
        }

        public event SelectionChangedEventHandler UpdateTableEvent;

        #endregion
        /// <summary>
        /// Raises only the general update; it does not read the edited value itself.
        /// </summary>
        public void PopupColorEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            SettingsUpdatedEvent?.Invoke(this, null);
        }
        #region public properties
        public event RoutedEventHandler RowColBoxPropertyChecked;
        /// <summary>
        /// Forwards the original sender and args to RowColBoxPropertyChecked before the general
        /// settings notification.
        /// </summary>
        public void ColumnBoxChecked(object sender, RoutedEventArgs args)
        {
            RowColBoxPropertyChecked?.Invoke(sender, args);
            SettingsUpdatedEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Replacing this collection here does not change OverlaySettings.RowSettings, because the
        /// setter only assigns the field.
        /// </summary>
        public ObservableCollection<OverlayTableRowSettings> RowSettings
        {
            get
            {
                return _rowSettings;
            }
            set
            {
                _rowSettings = value;
            }
        }

        public ObservableCollection<OverlayTableColSettings> ColSettings
        {
            get
            {
                return _colSettings;
            }
            set
            {
                _colSettings = value;
            }
        }
        /// <summary>
        /// Replacing this changes which object all wrapper properties and Cancel write to; the
        /// snapshot from the constructor stays as it was.
        /// </summary>
        public OverlayTableSettings OverlaySettings
        {
            get
            {
                return _overlaySettings;
            }
            set
            {
                _overlaySettings = value;
            }
        }
        /// <summary>
        /// list of viewport alignment.
        /// Read by XAML
        /// </summary>
        public ObservableCollection<ContentAlignment> ViewportAlignList
        {
            get
            {
                return _viewportAlignList;
            }
            set
            {
                _viewportAlignList = value;
            }
        }
        /// <summary>
        /// list of viewport indices
        /// Read by XAML
        /// </summary>
        public ObservableCollection<int> ViewportList
        {
            get
            {
                return _viewportList;
            }
            set
            {
                _viewportList = value;
            }
        }
        /// <summary>
        /// There is no equality check, so every assignment notifies and raises
        /// SettingsUpdatedEvent.
        /// </summary>
        public bool floating_enabled
        {
            get { return OverlaySettings.IsFloatingEnabled; }
            set
            {
                OverlaySettings.IsFloatingEnabled = value;
                NotifyPropertyChanged("floating_enabled");
                SettingsUpdatedEvent?.Invoke(this, null);
            }
        }
        public float position_percentage_x
        {
            get { return OverlaySettings.OverlayPositionPercentage.X; }
            set
            {
                // PointF is a struct, so a new point is built that keeps the other axis: setting
                // 25 while the stored point is (10, 40) stores (25, 40).
                OverlaySettings.OverlayPositionPercentage = new System.Drawing.PointF(value, OverlaySettings.OverlayPositionPercentage.Y);
                NotifyPropertyChanged("position_percentage_x");
                SettingsUpdatedEvent?.Invoke(this, null);
            }
        }
        public float position_percentage_y
        {
            get { return OverlaySettings.OverlayPositionPercentage.Y; }
            set
            {
                OverlaySettings.OverlayPositionPercentage = new System.Drawing.PointF(OverlaySettings.OverlayPositionPercentage.X, value);
                NotifyPropertyChanged("position_percentage_y");
                SettingsUpdatedEvent?.Invoke(this, null);
            }
        }
        public System.Drawing.PointF OverlayPositionPercentage
        {
            get
            {
                return overlayPositionPercentage;
            }
            set
            {
                overlayPositionPercentage = value;
                OverlaySettings.OverlayPositionPercentage = value;
            }
        }
        // --------------------------
        /// <summary>
        /// event handler for font choice button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void FontClick(object sender, RoutedEventArgs args)
        {
            // Seeds a WinForms FontDialog with the current name, size and style; on any result
            // other than Cancel it writes them back and rebuilds the WPF typeface.
            System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog();
            dialog.ShowColor = true;
            dialog.ShowEffects = false;

            // font_style holds an enum name such as "Bold, Italic"; Enum.Parse ignores case and
            // accepts the comma-joined flags that ToString produces below, and it throws on an
            // unknown name.
            System.Drawing.FontStyle font_style_old =
                (System.Drawing.FontStyle)System.Enum.Parse(typeof(System.Drawing.FontStyle), font_style, true);

            Font old_dialog_font = new System.Drawing.Font(font_name, font_size, font_style_old);
            dialog.Font = old_dialog_font;

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                Font dialog_font = dialog.Font;

                font_name = dialog_font.Name;
                // Truncated as in SettingsToDialog, so a size of 10.5 points becomes 10.
                font_size = (int)dialog_font.Size;
                font_style = dialog_font.Style.ToString();

              
                Font final_font = new System.Drawing.Font(font_name, font_size, dialog_font.Style);

                // Only the name and style of final_font reach the typeface; a WPF Typeface carries
                // no size.
                type_face = NewTypeFaceFromFont(final_font);
               
                SettingsUpdatedEvent?.Invoke(this, null);
            }
        }

        public string font_name
        {
            get { return OverlaySettings.FontName; }
            set { OverlaySettings.FontName = value; NotifyPropertyChanged("font_name");}
        }

        public int font_size
        {
            get { return (int)OverlaySettings.FontSize; }
            set { OverlaySettings.FontSize = value; NotifyPropertyChanged("font_size");}
        }

        public string font_style
        {
            get { return OverlaySettings.FontStyle; }
            set { OverlaySettings.FontStyle = value; NotifyPropertyChanged("font_style");}
        }

        public System.Windows.Media.Color font_color
        {
            get { return OverlaySettings.FontColor; }
            set { OverlaySettings.FontColor = value; NotifyPropertyChanged("font_color");}
        }

        public System.Windows.Media.Color table_color
        {
            get { return OverlaySettings.TableColor; }
            set { OverlaySettings.TableColor = value; NotifyPropertyChanged("table_color");}
        }

        public System.Windows.Media.Color body_color
        {
            get { return OverlaySettings.BodyColor; }
            set { OverlaySettings.BodyColor = value; NotifyPropertyChanged("body_color");}
        }

        public System.Windows.Media.Color header_color
        {
            get { return OverlaySettings.HeaderColor; }
            set { OverlaySettings.HeaderColor = value; NotifyPropertyChanged("header_color");}
        }

        public System.Windows.Media.Typeface type_face
        {
            get { return OverlaySettings.Typeface; }
            set { OverlaySettings.Typeface = value; NotifyPropertyChanged("type_face");}
        }

        /// <summary>
        /// Maps a GDI+ font to a WPF Typeface by family name; Italic and Bold are tested as
        /// separate flags, so Bold|Italic gives an italic style with bold weight. Underline and
        /// Strikeout are dropped, and the stretch is always Normal.
        /// </summary>
        private static Typeface NewTypeFaceFromFont(Font f)
        {
            Typeface tf = null;
           
             System.Windows.Media.FontFamily fontFamily1 = new System.Windows.Media.FontFamily(f.Name);

                if (tf == null)
                {
                    tf = new Typeface(fontFamily1
                        , (f.Style & System.Drawing.FontStyle.Italic) == System.Drawing.FontStyle.Italic ? FontStyles.Italic : FontStyles.Normal
                        , (f.Style & System.Drawing.FontStyle.Bold) == System.Drawing.FontStyle.Bold ? FontWeights.Bold : FontWeights.Normal
                        , FontStretches.Normal
                        );
                }

                if (tf == null)
                {
                     System.Windows.Media.FontFamily fontFamily2 = new System.Windows.Media.FontFamily("Arial");

                    tf = new Typeface(fontFamily2, FontStyles.Italic, FontWeights.Normal, FontStretches.Normal );
                }
               
          
            return tf;
        }
        #endregion


        // -------------------------
        /// <summary>
        /// event handler for commit changes button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            // Detaches the mouse handlers before base closes the window; the settings are already
            // live, so OK only notifies afterwards.
            cleanup();
            base.okayButtonHandler(sender, e);
            SettingsUpdatedEvent?.Invoke(this, null);
        }

        // -------------------------
        /// <summary>
        /// event handler for cancel changes button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void cancelButtonHandler(object sender, RoutedEventArgs args)
        {
            // reset & discard
            _overlaySettings.CopyFrom(_orig_OverlaySettings, me_allsettings: true);
          

            // By this point the old values are back in the same object the listeners hold; the
            // notification that follows redraws them before the window closes.
            cleanup();

            SettingsUpdatedEvent?.Invoke(this, null);

            base.cancelButtonHandler(sender, args);
        }
        /// <summary>
        /// clean up machinery - always call this in any exit function!
        /// </summary>
        private void cleanup()
        {
            // Goes through the property, so the handlers are unhooked and the project is set back
            // to Idle only if they were attached.
            addedSetPositionListeners = false;
        }

        // -------------------------
        /// <summary>
        /// event handler for committing changes as defaults
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void defaultsButtonHandler(object sender, RoutedEventArgs e)
        {
            // make_current_settings_default false resets to program defaults and reloads the
            // controls, which notifies through floating_enabled. True stores the current settings
            // as user defaults and raises no update.
            DefaultsWindow dlg = new DefaultsWindow(this);
            if (dlg.ShowDialog() == true)
            {
                if (dlg.DialogResult == true)
                {
                    if (!dlg.make_current_settings_default)
                    {
                        // user confirms, go ahead and reset defaults
                        _overlaySettings.set_program_defaults();

                        // now reload into dialog
                        SettingsToDialog();
                    }
                    else
                    {
                        _overlaySettings.set_user_defaults();
                    }
                }
            }
        }
        public void applyToAllButtonHandler(object sender, RoutedEventArgs e)
        {
            // Updates this window's own listeners first, then raises ApplyToAllEvent for the other
            // windows.
            SettingsUpdatedEvent?.Invoke(this, null);
            ApplyToAllEvent?.Invoke(this, null);
        }
        /// <summary>
        /// Used in the window to show the user that the user is 
        /// capable of setting the position of the overlay.
        /// Uses the mouse click event to set the position of the overlay.
        /// </summary>
        public bool addedSetPositionListeners
        {
            get
            {
                return _addedSetPositionListeners;
            }
            set
            {

                // The equality guard stops the handlers from being added twice or removed when
                // absent, which keeps += and -= balanced.
                if (value != _addedSetPositionListeners)
                {
                    _addedSetPositionListeners = value;
                    NotifyPropertyChanged("addedSetPositionListeners");
                    CADDocumentViewModel documentViewModel;
                    UICommandParameter commandParameter = new UICommandParameter();
                    // The layout is looked up from the active document view at the moment of each
                    // change, not stored.
                    commandParameter.ActiveObject = Workspace.This.ActiveDocumentView;
                    CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(true, commandParameter, out documentViewModel);
                    Project proj = documentViewModel.Proj;

                    LORRAVIAViewportLayout viewportLayout = documentViewModel.CADProjectViewContext.ViewportLayout;
                    if (value)
                    {
                        // Shown as the project's current operation while position picking is
                        // active.
                        proj.ActiveOperation = "Set overlay table position by clicking on the view";
                        viewportLayout.MouseClick += OnSetPositionClick;
                        viewportLayout.MouseMove += OnSetPositionMouseMove;
                    }
                    else
                    {
                        proj.ActiveOperation = "Idle";
                        viewportLayout.MouseClick -= OnSetPositionClick;
                        viewportLayout.MouseMove -= OnSetPositionMouseMove;
                    }
                }
            }
        }
        /// <summary>
        /// Each mouse move recomputes the position and notifies, so the table follows the cursor.
        /// </summary>
        private void OnSetPositionMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            CADDocumentViewModel documentViewModel;
            UICommandParameter commandParameter = new UICommandParameter();
            commandParameter.ActiveObject = Workspace.This.ActiveDocumentView;
            CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(true, commandParameter, out documentViewModel);

            LORRAVIAViewportLayout viewportLayout = documentViewModel.CADProjectViewContext.ViewportLayout;
            setPosition(e.Location, viewportLayout);
            SettingsUpdatedEvent?.Invoke(this, null);
        }
        private void OnSetPositionClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            CADDocumentViewModel documentViewModel;
            UICommandParameter commandParameter = new UICommandParameter();
            commandParameter.ActiveObject = Workspace.This.ActiveDocumentView;
            CommandList.GetCommandParameterActiveObject<CADDocumentViewModel>(true, commandParameter, out documentViewModel);
            Project proj = documentViewModel.Proj;

            LORRAVIAViewportLayout viewportLayout = documentViewModel.CADProjectViewContext.ViewportLayout;
            setPosition(e.Location, viewportLayout);

            // Ends picking after a single click: both handlers are detached and the operation
            // returns to Idle.
            addedSetPositionListeners = false;

            SettingsUpdatedEvent?.Invoke(this, null);
        }
        /// <summary>
        /// Converts a layout pixel point into percentages of a viewport's size. If no viewport is
        /// maximized, the clicked viewport becomes the target and the point is shifted by its
        /// origin: a click at (500, 300) in a 400x200 viewport located at (400, 200) gives (100,
        /// 100), which becomes (25%, 50%). If a viewport is maximized, the raw point is divided by
        /// the previously chosen viewport's size.
        /// </summary>
        private void setPosition(System.Drawing.Point point, LORRAVIAViewportLayout vl)
        {
            int X = point.X;
            int Y = point.Y;
            // Sizes come from the chosen viewport; with no viewport (-1) they are
            // 0 and the percentage falls back to 0.
            float heightViewport = _overlaySettings.ViewportIndex < 0 ? 0 : vl.Viewports[_overlaySettings.ViewportIndex].Size.Height;
            float widthViewport = _overlaySettings.ViewportIndex < 0 ? 0 : vl.Viewports[_overlaySettings.ViewportIndex].Size.Width;
            // Calculate position relative to viewport if we're not maximized
            if (!(vl.ActionList.get<MaximizeViewport>()?.viewport_is_currently_maximized ?? false))
            {
                // The viewport index moves to the clicked viewport, and the sizes are taken
                // from it.
                _overlaySettings.ViewportIndex = vl.LastClickedViewport;
                // Sizes are read again because the index may have changed; a LastClickedViewport
                // of -1 gives zero sizes and an origin of (0, 0).
                heightViewport = _overlaySettings.ViewportIndex < 0 ? 0 : vl.Viewports[_overlaySettings.ViewportIndex].Size.Height;
                widthViewport = _overlaySettings.ViewportIndex < 0 ? 0 : vl.Viewports[_overlaySettings.ViewportIndex].Size.Width;
                System.Drawing.Point origin = _overlaySettings.ViewportIndex < 0 ? new System.Drawing.Point(0, 0) : vl.Viewports[_overlaySettings.ViewportIndex].Location;
                X -= origin.X;
                Y -= origin.Y;
            }

            PointF percentages = new System.Drawing.PointF();
            // A zero width gives 0% instead of dividing by zero; values are not clamped, so points
            // outside the viewport give results below 0 or above 100.
            if (widthViewport == 0)
            {
                percentages.X = 0;
            }
            else
            {
                percentages.X = ((float)X / widthViewport) * 100;
            }
            if (heightViewport == 0)
            {
                percentages.Y = 0;
            }
            else
            {
                percentages.Y = ((float)Y / heightViewport) * 100;
            }
            // Going through the x and y properties raises a change notification and
            // SettingsUpdatedEvent for each axis.
            position_percentage_x = percentages.X;
            position_percentage_y = percentages.Y;
            _overlaySettings.OverlayPositionPercentage = percentages;
        }
        public event PropertyChangedEventHandler ExportDataEvent;

        /// <summary>
        /// Raises ExportDataEvent with this window as sender and null args; the subscribers do the
        /// export.
        /// </summary>
        private void ExportAllColumns(object sender, EventArgs args)
        {
            ExportDataEvent?.Invoke(this, null);
        }
    }
}
