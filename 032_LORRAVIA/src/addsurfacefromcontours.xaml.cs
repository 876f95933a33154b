/*
 * Holds the dialog settings for building a surface from contours, plus the argument and result
 * carriers that go with them. Each setting change clears IsSurfaceUpToDate. The preview button
 * packs the settings into SurfaceFromContoursArguments and calls the PreviewUpdate delegate, whose
 * boolean return becomes the new up-to-date state.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UnitParsingConverter;
using DevExpress.Xpf.Grid;
using LORRAVIA.UserInterface;
using Geometry = devDept.Geometry;

namespace LORRAVIA {
    public class TriangulateResult {
        /// <summary>
        /// Starts as a new, empty mesh instance for each result object.
        /// </summary>
        public devDept.Eyeshot.Entities.Mesh mesh = new devDept.Eyeshot.Entities.Mesh();
    }
    public class SurfaceFromContoursArguments {
        public bool addBrim;
        public double maxFilterDist;
        public double minFilterDist;
    }

    /// <summary>
    /// Interaction logic for addsurfacefromcontours.xaml
    /// </summary>
    public partial class AddSurfaceFromContoursWindow : ModelessWindow {

        
        /// <summary>
        /// Caller-supplied delegate that builds the preview; its return value says whether a
        /// surface was made.
        /// </summary>
        public SurfaceFromContoursEventHandler PreviewUpdate;
        bool _isSurfaceUpToDate;
        public bool IsSurfaceUpToDate {
            get { return _isSurfaceUpToDate; }
            set {
                if (value != _isSurfaceUpToDate) {
                    _isSurfaceUpToDate = value;
                    NotifyPropertyChanged("IsSurfaceUpToDate");
                    // Both names are raised so bindings to the negated property refresh as well.
                    NotifyPropertyChanged("NotIsSurfaceUpToDate");
                }
            }
        }
        public bool NotIsSurfaceUpToDate { get { return !IsSurfaceUpToDate; } }

        bool _addEdge;        
        public bool AddEdge {
            get { return _addEdge; }
            set {
                if (value != _addEdge) {
                    IsSurfaceUpToDate = false;
                    _addEdge = value;
                    NotifyPropertyChanged("AddEdge");
                }
            }
        }

        double _meshingDensity = 50;
        public double MeshingDensity {
            get { return _meshingDensity; } 
            set {
                if (value != _meshingDensity) {
                    IsSurfaceUpToDate = false;
                    _meshingDensity = value;
                    NotifyPropertyChanged("MeshingDensity");
                }
            }
        }

        double _minFilterDistance = 5;
        public double MinFilterDistance {
            get { return _minFilterDistance; }
            set {
                if (value != _minFilterDistance) {
                    IsSurfaceUpToDate = false;
                    _minFilterDistance = value;
                    NotifyPropertyChanged("MinFilterDistance");
                }
            }
        }

        public Units units { get; protected set; }

        public AddSurfaceFromContoursWindow(Window parent, Units units, double length) : base(parent, true) {
            // Defaults are written to the backing fields before DataContext and bindings exist, so
            // no change notifications fire for them.
            CalculateDefaults(length);
            this.units = units;
            DataContext = this;
            InitializeComponent();
        }

        void CalculateDefaults(double length) {
            // Defaults scale with the given length: 25000 gives a minimum filter distance of 25
            // and a meshing density of 250. Small lengths round down, so 400 gives 0 and 4, and
            // the checks below raise any zero or negative result to 1.
            _minFilterDistance = Math.Round(length / 1000);
            _meshingDensity = Math.Round(length / 100);

            if (_minFilterDistance <= 0) {
                _minFilterDistance = 1;
            }
            if (_meshingDensity <= 0) {
                _meshingDensity = 1;
            }
        }

        private void UpdatePreview_Click(object sender, RoutedEventArgs e) {
            SurfaceFromContoursArguments args = new SurfaceFromContoursArguments();
            args.addBrim = AddEdge;            
            // The meshing density is what travels as maxFilterDist.
            args.maxFilterDist = _meshingDensity;
            args.minFilterDist = _minFilterDistance;

            bool result = false;
            try {
                result = PreviewUpdate(this, args);
            } catch (Exception) {
                result = false;
            }

            // A failed build leaves the surface marked out of date, and the user is told with a
            // message.
            IsSurfaceUpToDate = result;

            if (!result) {
                MessageBox.Show("Failed to construct a surface.");
            }
        }
    }
}
