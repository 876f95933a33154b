/*
 * Holds geometry import settings as properties that raise change notifications: 3D and 4D point
 * lists, surface reconstruction and interpolation modes, resolution and simplification options.
 * MeshWithUserDefinedEdges holds triangles, vertices and optional edges, and can only be built
 * through a factory that rejects empty input. Setting custom_simplification_var also switches
 * simplification_resolution to Custom, so the constructor's order of assignments decides the
 * starting resolution. Edits inside the initial point collection are raised as a change of
 * "points".
 */
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point2 = System.Windows.Point;
using System.Linq;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class MeshWithUserDefinedEdges{
        public IList<IndexTriangle> Triangles;
        public IList<Point3D> Vertices;
        public IList<(int, int)> Edges;
        /// <summary>
        /// Protected, so instances come only from Create. ToArray copies each list into a new
        /// array, so later changes to the caller's lists do not show here.
        /// </summary>
        protected MeshWithUserDefinedEdges(IList<IndexTriangle>mts, IList<Point3D>pts, IList<(int,int)>edges){
            Triangles = mts?.ToArray();
            Vertices  = pts?.ToArray();
            Edges     = edges?.ToArray();
        }
        /// <summary>
        /// Returns null when the triangles or points are null or empty. Edges may be omitted and
        /// then stay null.
        /// </summary>
        public static MeshWithUserDefinedEdges Create(IList<IndexTriangle>mts, IList<Point3D>pts, IList<(int,int)>edges = null)
        {
            if (null == mts || mts.Count == 0 || null == pts || pts.Count == 0)
                return null;
            return new MeshWithUserDefinedEdges(mts, pts, edges);
        }
    }
    public class GeometryImportData:PropertyChangedRaiser{

        private SuppressablePreviewableObservableCollection<Point3D> points_;
        private SuppressablePreviewableObservableCollection<Point4D> points4d_;
        private SurfaceReconstructionnMode surface_reconstruction_mode_;
        private SurfaceInterpolationMethod InterpolationMode_;
        private SurfaceResolutionType SurfaceResolution_;
        private SurfaceResolutionType simplification_resolution_;
        /// <summary>
        /// A public field: writing it directly skips both the switch to Custom and the
        /// notification.
        /// </summary>
        public int custom_simplification_var_;

        public bool is_extrapolate_on { get; set; }
        public SuppressablePreviewableObservableCollection<Point3D> points {
            get { return points_; }
            set{
                points_ = value;
                RaisePropertyChanged("points");
            }
        }
        public SuppressablePreviewableObservableCollection<Point4D> points4d{
            get { return points4d_; }
            set{
                points4d_ = value;
                RaisePropertyChanged("points4d");
            }
        }
        public SurfaceReconstructionnMode surface_reconstruction_mode{
            get { return surface_reconstruction_mode_; }
            set{
                surface_reconstruction_mode_ = value;
                RaisePropertyChanged("surface_reconstruction_mode");
            }
        }
        public SurfaceInterpolationMethod InterpolationMode{
            get { return InterpolationMode_; }
            set{
                InterpolationMode_ = value;
                RaisePropertyChanged("InterpolationMode");

            }
        }
        public SurfaceResolutionType SurfaceResolution{
            get { return SurfaceResolution_; }
            set{
                SurfaceResolution_ = value;
                RaisePropertyChanged("SurfaceResolution");
            }
        }
        public SurfaceResolutionType simplification_resolution{
            get { return simplification_resolution_; }
            set{
                // Unlike the other setters, this one raises nothing when the value is unchanged.
                if (simplification_resolution_ == value)
                    return;
                simplification_resolution_ = value;
                RaisePropertyChanged("simplification_resolution");
            }
        }
        public int custom_simplification_var{
            get { return custom_simplification_var_; }
            set{
                // A custom count implies Custom resolution. For example, assigning 5000 while the
                // resolution is Standard sets Custom, stores 5000 and raises two notifications.
                simplification_resolution = SurfaceResolutionType.Custom;
                custom_simplification_var_ = value;
                RaisePropertyChanged("custom_simplification_var");
            }
        }
        public GeometryImportData(){
            points_ = new SuppressablePreviewableObservableCollection<Point3D>();
            points_.Add(new Point3D(100,   0,0));
            points_.Add(new Point3D(100,10,0));
            points_.Add(new Point3D(110, 0, 0));
            
            points4d_ = new SuppressablePreviewableObservableCollection<Point4D>();
            // The fourth component of each starting point is left as NaN.
            points4d_.Add(new Point4D(100, 0, 0,double.NaN));
            points4d_.Add(new Point4D(100, 10, 0, double.NaN));
            points4d_.Add(new Point4D(110, 0, 0, double.NaN));

            this.InterpolationMode     = SurfaceInterpolationMethod.TINTriangulation;
            this.SurfaceResolution     = SurfaceResolutionType.Coarse;
            this.is_extrapolate_on     = true;
            // This must come before the Standard assignment below. In the reverse order, this
            // setter would leave the resolution at Custom.
            this.custom_simplification_var = 10000;
            this.simplification_resolution = SurfaceResolutionType.Standard;
            this.surface_reconstruction_mode = SurfaceReconstructionnMode.Approximation;

            // Subscribed after the defaults are added, so they raise no events. Only this
            // collection is hooked; one assigned later through the points setter is not.
            points_.CollectionChanged += Points__CollectionChanged;
        }

        private void Points__CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reports any add, remove or reset inside the collection as a change of the whole
            // points property.
            RaisePropertyChanged("points");
        }
    }


}
