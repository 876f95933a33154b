/*
 * Mirrors a geodesic polyline being drawn interactively into an editable table of vertex
 * coordinates. SetupPolyline turns off planar drawing and the guide, then subscribes to the
 * polyline's property notifications and the window's key events. Each drawing notification resyncs
 * VertexList with the polyline's vertices, shifted by GlobalOffset, and enables OK once there are
 * at least two vertices. Key commands are forwarded to the polyline. On close, the window
 * unsubscribes, clears its open flag and exits drawing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using System.Linq;

using devDept.Geometry;

namespace LORRAVIA
{
    public partial class GeodesicPolylineWindow : ModelessGeometryCreationWindow
    {
        private GeodesicPolyline _polyline;

        private bool window_opened = true; // check if the window is being opened or not, else the drawing function gets registered multiple times even if widow is closed. 

        public GeodesicPolylineWindow(Window parent, Vector3D offset) :
            base(parent, offset, false)
        {
            InitializeComponent();

            VertexList = new ObservableIndexedItemCollection<ObservableVertex3D>();

            Closed += UnregisterHandlersOnPolyWinClosed;
            // OK stays disabled until a sync finds at least two vertices.
            okayButton.IsEnabled = false;
        }

        /// <summary>
        /// A null polyline is ignored, which leaves the window with no table syncing and no key
        /// handling.
        /// </summary>
        public void SetupPolyline(GeodesicPolyline polyline)
        {
            if (polyline != null)
            {
                _polyline = polyline;

                _polyline.PlanarPolyline = false;

                if (_polyline.PolylineGuide != null)
                {
                    _polyline.PolylineGuide.GuideEnabled = false;
                }

                _polyline.PropertyChanged += OnCreationPolygonPropertyChanged;
                KeyEvents += OnKeyEvents;
            }
        }

        private void OnKeyEvents(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "KeyPressed")
            {
                string keyPressed = args.NewValue as string;
                switch (keyPressed)
                {
                    case "Create Geometry":
                            if (this._polyline != null)
                            {
                                this._polyline.ResetVertices(double.MaxValue, true);
                            }
                        break;

                    case "Exit Drawing":
                        if (this._polyline != null)
                        {
                            this._polyline.ExitDrawing();
                        }
                        break;

                    case "Close Polygon":
                        if (this._polyline != null)
                        {
                            // Records the starting point again as a new vertex, bringing the shape
                            // back to where it began.
                            this._polyline.RecordVertex(this._polyline.InitialPoint);
                        }
                        break;

                    case "Toggle Coordinates":
                        this.CoordinateExpander.IsExpanded = !this.CoordinateExpander.IsExpanded;
                        break;
                }
            }
        }

        /// <summary>
        /// Table data for control points.
        /// </summary>
        public ObservableIndexedItemCollection<ObservableVertex3D> VertexList
        {
            set
            {
                vertexTable.ItemsSource = value;
            }
            get
            {
                return vertexTable.ItemsSource as ObservableIndexedItemCollection<ObservableVertex3D>;
            }
        }

        private void OnCreationPolygonPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The pattern match also binds drawnPolyline for the sync below. Notifications from
            // non-PolylineBase senders, or arriving before the table exists, are dropped.
            if (!(sender is PolylineBase drawnPolyline) || this.VertexList == null)
            {
                return;
            }

            if (args.PropertyName == "New Point" ||
                args.PropertyName == "Undo Redo Drawn Polygon" ||
                args.PropertyName == "Delete Point" ||
                args.PropertyName == "Update Entry")
            {
                // IsProtected acts as a guard, so a notification that arrives while a sync is
                // under way does not start a second one.
                if (!VertexList.IsProtected)
                {
                    VertexList.IsProtected = true;

                    int drawnPolygonVertCount = drawnPolyline.Vertices.Count;
                    // Appends rows for vertices beyond the table's length. For example, with 5
                    // vertices and 3 rows, indices 3 and 4 are added.
                    for (int i = VertexList.Count; i < drawnPolygonVertCount; i++)
                    {
                        // The table shows coordinates with GlobalOffset added; the polyline's own
                        // vertices do not include it.
                        var vertex = drawnPolyline.Vertices[i] + this.GlobalOffset;
                        VertexList.Add(new ObservableVertex3D(vertex.X, vertex.Y, vertex.Z));
                    }

                    drawnPolygonVertCount = VertexList.Count;
                    // Trims surplus rows, always removing at index Vertices.Count. For example,
                    // with 3 vertices and 5 rows, RemoveAt(3) runs twice.
                    for (int i = drawnPolyline.Vertices.Count; i < drawnPolygonVertCount; i++)
                    {
                        VertexList.RemoveAt(drawnPolyline.Vertices.Count);
                    }


                    drawnPolygonVertCount = VertexList.Count;
                    // After the two loops the counts match, so every row is overwritten and moved
                    // or edited vertices show their current position.
                    for (int index = 0; index < drawnPolygonVertCount; ++index)
                    {
                        var vertex = drawnPolyline.Vertices[index] + this.GlobalOffset;
                        if (index < VertexList.Count)
                        {
                            VertexList[index].X = vertex.X;
                            VertexList[index].Y = vertex.Y;
                            VertexList[index].Z = vertex.Z;
                        }
                    }
                }
                // Runs whether or not the sync ran, so a notification arriving during a sync also
                // clears the guard.
                VertexList.IsProtected = false;

                okayButton.IsEnabled = drawnPolyline.Vertices != null && drawnPolyline.Vertices.Count() > 1;
            }
            else if (args.PropertyName == "Reset Drawing")
            {
                if (!VertexList.IsProtected)
                {
                    VertexList.Clear();
                }

                okayButton.IsEnabled = false;
            }
            else if(args.PropertyName == "Done")
            {
                okayButton.IsEnabled = false;

                // WindowOpen is false after the Closed handler or UpdateStateToClosed has run, so
                // a Done arriving after closing does not call Close again.
                if (WindowOpen)
                {
                    this.Close();
                }
            }
        }

        public bool WindowOpen
        {
            get
            {
                return window_opened;
            }
        }

        /// <summary>
        /// Lets outside callers mark the window closed before it actually closes, so a later Done
        /// notification leaves it open.
        /// </summary>
        public void UpdateStateToClosed()
        {
            window_opened = false;
        }

        private void UnregisterHandlersOnPolyWinClosed(object sender, EventArgs e)
        {
            if (_polyline != null)
            {
                // The handler is removed before ExitDrawing, so notifications raised by exiting no
                // longer reach this window's table.
                _polyline.PropertyChanged -= OnCreationPolygonPropertyChanged;
                this.window_opened = false;
                _polyline.ExitDrawing();
            }
        }
    }
}
