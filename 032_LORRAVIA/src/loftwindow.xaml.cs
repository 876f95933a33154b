/*
 * Edits the curves, degree and end-cap flags for a loft and reports edits through DataChanged so
 * the owner can rebuild its preview. Each table row wraps one project curve. Adding a row picks
 * the first project curve not yet in the table, and deleting refuses to leave fewer than two
 * curves. Most edits enable the preview button; pressing it raises DataChanged and disables it
 * again, so the button shows whether a preview is pending. The window also builds theme-coloured
 * leader labels and can remove a stored set of labels from every viewport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;
using Eyeshot3DView;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot;
using System.Collections.Specialized;

namespace LORRAVIA
{

    public partial class LoftWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Registered without metadata, so replacing the project curve list raises no callback.
        /// addCurveHandler reads it as the pool of candidate curves.
        /// </summary>
        public static DependencyProperty AllCurvesListProperty =           
            DependencyProperty.Register("AllCurvesList", typeof(ObservableCollection<GeometryNode>), typeof(LoftWindow));

        private bool _closeTopValue;
        private bool _closeBottomValue;
        private List<LeaderAndText> _labels = new List<LeaderAndText>();
        /// <summary>
        /// Font and text colour are static, so every loft window shares them. The colour is read
        /// from the theme once, when the type is initialised, while ConstructLabel reads the theme
        /// again for each label.
        /// </summary>
        private static System.Drawing.Font _font = new System.Drawing.Font("Arial", 8.0f);
        private static System.Drawing.Color _text_color = ThemeControl.GetViewportColor("NodeTextColor");
        /// <summary>
        /// Raised for editor changes, end-cap toggles, curve list changes and preview presses, with
        /// this window as sender.
        /// </summary>
        public EventHandler DataChanged;
        public LoftWindow(Window parent, devDept.Geometry.Vector3D offset)
            : base(parent, offset)
        {
            
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Setting either cap flag only marks a preview as pending. The DataChanged notification
        /// for a toggle comes from on_close_end_cap.
        /// </summary>
        public bool CloseTopValue
        {
            get
            {
                return _closeTopValue;
            }
            set
            {
                _closeTopValue = value;
                previewButton.IsEnabled = true;
            }
        }
        public bool CloseBottomValue
        {
            get
            {
                return _closeBottomValue;
            }
            set
            {
                _closeBottomValue = value;
                previewButton.IsEnabled = true;
            }
        }

        private void on_close_end_cap(object sender, RoutedEventArgs e)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }

        /// <summary>
        /// Returns 1 if reading or casting the editor value throws, so callers always get a number.
        /// The int cast drops any fractional part.
        /// </summary>
        public int Degree
        {
            get
            {
                int degree = 1;
                try
                {
                    degree = (int)(this.degree.Value);
                }
                catch (Exception)
                {
                    degree = 1;
                }
                return degree;
            }
            set
            {
                this.degree.Value = value;
            }
        }

        public ObservableCollection<GeometryNode> AllCurvesList
        {
            get
            {
                return (ObservableCollection<GeometryNode>)GetValue(AllCurvesListProperty);
            }
            set
            {
                SetValue(AllCurvesListProperty, value);
            }
        }
        /// <summary>
        /// The row-change handler is detached before the source is replaced and attached again
        /// afterwards, so it is registered at most once. Assigning null leaves it detached, and
        /// assigning the same collection again does nothing.
        /// </summary>
        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> CurveList
        {
            get
            {
                return curveTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
            set
            {
                if (curveTable.ItemsSource != value)
                {
                    if (curveTable.ItemsSource != null)
                    {
                        curveTable.ItemContainerGenerator.ItemsChanged -= OnRowChanged;
                    }
                    curveTable.ItemsSource = value;
                    if (curveTable.ItemsSource != null)
                    {
                        curveTable.ItemContainerGenerator.ItemsChanged += OnRowChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers row headers from 0 in item order. For example, after row 1 of three is
        /// deleted, the remaining rows read 0 and 1. Rows with no generated container give null and
        /// keep their old header.
        /// </summary>
        private void OnRowChanged(object sender, EventArgs e)
        {
            if (curveTable != null)
            {
                for (int i = 0; i < curveTable.Items.Count; ++i)
                {
                    DataGridRow row = (DataGridRow)curveTable.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                    {
                        row.Header = i.ToString();
                    }
                }
            }
        }

        public void OnDataChanged(object sender, EditValueChangedEventArgs args)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
            previewButton.IsEnabled = true;
        }

        public void OnCurveListChanged(object sender ,NotifyCollectionChangedEventArgs args)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }

        /// <summary>
        /// Passes the routed event args on instead of a new EventArgs, then disables the button
        /// until another edit enables it again.
        /// </summary>
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            if(DataChanged != null)
                DataChanged(this,args);
            this.previewButton.IsEnabled = false;
        }
        /// <summary>
        /// Scans the project curves in order and adds a row for the first one that no row
        /// references, compared with ==. With curves A, B and C and rows for A and C, B is added.
        /// If every curve is already used, a message is shown instead.
        /// </summary>
        public void addCurveHandler(Object sender, RoutedEventArgs args)
        {
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> list = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)curveTable.ItemsSource;
            GeometryNode nextGeometry = null; 
            // search for curve not in table.
            foreach (GeometryNode node in AllCurvesList)
            {
                bool exists = false;
                foreach (ObservableIndexedGeometryNode table_node in list)
                {
                    if (node == table_node.Node)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    nextGeometry = node;
                    break;
                }
            }

            if (nextGeometry == null)
            {
                MessageBox.Show(this, "There are no more curves in the project.");
            }
            else
            {
                ObservableIndexedGeometryNode newRow = new ObservableIndexedGeometryNode();
                newRow.Node = nextGeometry;
                list.Add(newRow);
            }

            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Deletes the selected rows only if at least two remain. With three rows, deleting one
        /// passes (2 &lt;= 1 is false) but deleting two is refused (2 &lt;= 2). With two rows,
        /// deleting even one is refused.
        /// </summary>
        public void deleteCurveHandler(Object sender, RoutedEventArgs args)
        {
            // The selection is copied to a list first, because removing rows from CurveList
            // changes the selection being enumerated.
            List<ObservableIndexedGeometryNode> currentRows = curveTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList<ObservableIndexedGeometryNode>();
            if (this.CurveList.Count - 1 <= currentRows.Count)
            {
                MessageBox.Show(this, "Lofting requires at least two curves.");
            }
            else
            {
                foreach (ObservableIndexedGeometryNode row in currentRows)
                {
                    this.CurveList.Remove(row);
                }
            }
            this.previewButton.IsEnabled = true;
        }

        /// <summary>
        /// Removes each stored label from every viewport of the layout that holds it, then
        /// regenerates that viewport's labels so the removal shows. Does nothing when the layout is
        /// null.
        /// </summary>
        public void RemoveLabels(Eyeshot3DView.LORRAVIAViewportLayout v)
        {
            if (_labels != null && v != null)
            {
                foreach (Viewport vp in v.Viewports)
                {
                    foreach (LeaderAndText l in _labels)
                    {
                        if (vp.Labels.Contains(l))
                        {
                            vp.Labels.Remove(l);
                        }
                    }
                    vp.Labels.Regen();
                }
            }
        }

        /// <summary>
        /// Builds a label at the origin with empty text and a 10, 10 leader offset. Text and fill
        /// colours are read from the current theme at call time.
        /// </summary>
        public LeaderAndText ConstructLabel()
        {
            return new LeaderAndText(devDept.Geometry.Point3D.Origin, "", _font, _text_color, new devDept.Geometry.Vector2D(10, 10))
            {
                Color = UserInterface.ThemeControl.GetViewportColor("NodeTextColor"),
                FillColor = UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor"),
            };
        }

        /// <summary>
        /// Changing which rows are selected also marks a preview as pending.
        /// </summary>
        private void curveTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.previewButton.IsEnabled = true;
        }
    }
}
