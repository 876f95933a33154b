/*
 * Describes one support sequence and turns its application data into support locations. Consume or
 * a clone supplies the SupportApplicationData. The preview methods use that data's entity as a
 * translation line and its BC model's region reference to pick a mesh from the tunnel profile.
 * get_locations samples a grid inside that mesh's boundary, GetPreview wraps the points in a point
 * cloud, and GetPreview3D moves the cloud into a frame set by a centre and a direction.
 */
using LORRAVIA;
using Eyeshot = devDept.Eyeshot;
using eG = devDept.Geometry;
using eM = devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using AuxilaryAlgorithms;
using System.Windows.Media;

namespace TunnelDesigner
{
    public class SupportSequenceModel : SequenceModel
    {
        /// <summary>
        /// Reads through application_data, so it throws a NullReferenceException while
        /// application_data is null.
        /// </summary>
        public IBCModel _bc_model { get { return application_data._bc_model; } }
        public BoundaryApplicationDuration duration;
        public PropertyData property;

        public SupportApplicationData application_data
        {
            get; private set;
        }

        public void Consume(SupportApplicationData app_data)
        {
            application_data = app_data;
        }

        public SupportSequenceModel(SupportCollectionModel c) : base(c.GetDefaultName(), SequenceType.SUPPORTS, c)
        {
            // The default application line has both points at the origin, so the translation
            // get_locations builds from it is zero and the grid stays centred on the profile
            // origin.
            application_data = new SupportApplicationData(TunnelBCApplication.Front,
                                                          new eM.LinearPath(new List<eG.Point3D>() { new eG.Point3D(), new eG.Point3D() }),
                                                          0, double.MinValue, double.MaxValue);
            // By default the sequence spans the whole project, from the first stage until after
            // the last. First throws if the project has no stages, and likewise on the next line
            // if there are no bolt properties.
            duration = new BoundaryApplicationDuration(CADStagedProject.Stages.First(), Stage.AFTER_LAST);
            property = Aux.GetBoltProperties(CADStagedProject).First();
        }

        public SupportSequenceModel(SupportCollectionModel c, string name, string defaultSupportID, IList<Eyeshot.Entities.Entity> planarSection = null, IList<Eyeshot.Entities.Entity> geometry = null)
            : base(name, SequenceType.SUPPORTS, c)
        {
            // This constructor leaves application_data unset, so Consume has to run before
            // _bc_model, region_reference or any preview method is used.
            FileLabel = "SupportSequenceModel";
            Planar3D = planarSection;
            Geometry3D = geometry;
        }

        public SupportSequenceModel(SupportSequenceModel m, TunnelDesignModel t) : base(m, t)
        {
            copyProperties(m);
        }

        public override void copyProperties(PropertyData other)
        {
            if (!(other is SupportSequenceModel))
                return;
            base.copyProperties(other);
            var m = other as SupportSequenceModel;
            // Copies duration and property so the two sequences never share them; unset ones on
            // the source are skipped.
            if (m.duration != null)
                duration = new BoundaryApplicationDuration(m.duration);
            if (m.property != null)
                property = m.property.Clone() as PropertyData;
            // The application data is cloned as well, matching how duration and property are
            // handled above.
            if (m.application_data != null)
                application_data = m.application_data.Clone() as SupportApplicationData;
        }

        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is SupportCollectionModel))
                return null;
            // Starts from the default constructor. copyProperties then overwrites that
            // constructor's fresh application data, duration and bolt property wherever the source
            // has them set.
            var m = new SupportSequenceModel(parentModel as SupportCollectionModel);
            m.copyProperties(this);
            return m;
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }

        private List<Tuple<eG.Point3D, eG.Point3D>> Parametrization(Eyeshot.Entities.Mesh surface, Eyeshot.Entities.ICurve path, IBCModel bc_model)
        {
            return new List<Tuple<eG.Point3D, eG.Point3D>>();
        }

        public List<Tuple<eG.Point3D, eG.Point3D>> GetLocationsParametrized()
        {
            IBCModel model = application_data._bc_model;
            return new List<Tuple<eG.Point3D, eG.Point3D>>();
        }

        private int region_reference { get { return application_data._bc_model.region_ref;  } }

        public List<eG.Point3D> locations { get; private set; }

        /// <summary>
        /// Samples a unit-step grid around the translated origin, keeps the points inside the first
        /// boundary curve set of ent2d, and stores the result in locations. Example: with BoxMax at
        /// (2, 1.5) the limit is 8, so i and j each run from 0 to 8. The four sign quadrants then
        /// give 1 + 16 + 16 + 256 = 289 distinct candidates, covering -8 to 8 on each axis.
        /// </summary>
        private List<eG.Point3D> get_locations(eM.Entity ent2d, eM.Entity tranlation_line)
        {
            // Only a two-vertex LinearPath gives a translation. For anything else an empty list is
            // returned and locations keeps its previous value.
            if (tranlation_line is null || !(tranlation_line is eM.LinearPath) || (tranlation_line as eM.LinearPath).Vertices.Length != 2)
                return new List<eG.Point3D>();

            eM.LinearPath path = tranlation_line as eM.LinearPath;

            eG.Transformation tr = new eG.Translation(new eG.Vector3D(path.Vertices[0], path.Vertices[1]));

            double pass_x = 1, pass_y = 1;
            // Regenerates only when no bounding box exists yet, since BoxMax is read just below.
            if (ent2d.BoxMax is null)
                ent2d.Regen(0.01);
            var boxm = ent2d.BoxMin;
            var boxM = ent2d.BoxMax as eG.Point3D;

            locations = new List<eG.Point3D>(1000);

            // The grid reaches four times the larger of BoxMax.X and BoxMax.Y. If both are
            // negative, the loops never run and no points are found.
            double max_dim2d = Math.Max(boxM.X, boxM.Y);

            var curves_sets = Geometer.getBoundingCurvesManifold(ent2d as eM.Mesh); //use whatever curves bound the tunnel and define the location boundary
            // With no boundary curves there is no region to test against. locations has already
            // been reset to an empty list at this point.
            if (!curves_sets.Any())
                return new List<eG.Point3D>();

            var region2d = new eM.Region(curves_sets.First());

            // Sign pairs that mirror each (i, j) into all four quadrants.
            eG.Point2D[] quadss = new eG.Point2D[]{new eG.Point2D(1,  1),
                                                    new eG.Point2D(-1,  -1),
                                                    new eG.Point2D(1, -1),
                                                    new eG.Point2D(-1,  1)};

            for (double i = 0; i <= 4 * max_dim2d; i += pass_x)
            {
                for (double j = 0; j <= 4 * max_dim2d; j += pass_y)
                {
                    for (int k = 0; k < quadss.Length; ++k)
                    {
                        // Skips mirror images that coincide. The origin is kept once (k = 0), and
                        // a point on an axis is kept twice (k = 0 and 1, its positive and negative
                        // side), because k = 2 and 3 would repeat them.
                        if (i == 0 && j == 0 && k > 0) continue;
                        else if (i == 0 && j != 0 && k > 1) continue;
                        else if (i != 0 && j == 0 && k > 1) continue;

                        eG.Point3D pt = null;

                        pt = new eG.Point3D(i*quadss[k].X, j * quadss[k].Y, 0);

                        // The grid point is shifted by the application line before the containment
                        // test, so the translated grid is tested against the untranslated region.
                        pt.TransformBy(tr);

                        //test for containment in profile boundary
                        if (region2d.IsPointInside(pt))
                            locations.Add(pt);
                    }
                }
            }

            return locations;

        }

        public eM.ICurve GetApplicationCurve()
        {
            return application_data.entity as eM.ICurve;
        }

        public eM.ICurve GetProfileContour()
        {
            return _Tunnel.Profile.OuterCurve2D;
        }

        public eM.Entity GetPreview()
        {
            // region_reference indexes the profile's polygonal regions, so it must lie within that
            // collection's range.
            var tp = _Tunnel.Profile.PolygonalRegions2D[region_reference];
            return new eM.PointCloud(get_locations((eM.Entity) tp.Msh, application_data.entity));
        }

        public List<eG.Point3D> GetLocations() //uses mapping, returns 3d points
        {
            // Rebuilds the preview, and so reruns the whole grid sampling, on every call.
            return GetPreview().Vertices.ToList();
        }

        /// <summary>
        /// Places the preview point cloud in a frame at center, offset by the profile's custom
        /// origin, with one axis horizontal and the other pointing up. The orientation needs a
        /// horizontal component. If it is vertical, zeroing Z leaves a zero vector, and the cross
        /// product that sets the frame's first axis is zero too.
        /// </summary>
        public eM.Entity GetPreview3D(eG.Point3D center, eG.Vector3D orientation)
        {
            var ent = GetPreview();

            var path = _Tunnel.Path.Path.StartPoint;
            var profile = _Tunnel.Profile;

            var prof_ori = profile._profiler.CustomOrientation.Item2;
            var dir = profile._profiler.CustomOrientation.Item3;
            eG.Point3D p = new eG.Point3D(prof_ori.X, prof_ori.Y, prof_ori.Z);
            eG.Point3D c = new eG.Point3D(center.X + prof_ori.X, center.Y + prof_ori.Y, center.Z + prof_ori.Z);

            ent.Regen(0);

            // Change Basis -------------------------------------
            eG.Transformation trans = new eG.Identity();
            eG.Plane p1 = new eG.Plane(p, new eG.Vector3D(1, 0, 0), new eG.Vector3D(0, 1, 0));
            orientation.Z = 0; //flatten vector
            eG.Vector3D correct_up = new eG.Vector3D(0, 0, 1);
            eG.Vector3D orthogononalish_gravity = new eG.Vector3D(0, 0, 1);
            // p2's X axis is orientation × up, which is horizontal and perpendicular to the
            // flattened direction, and its Y axis is world up, so p2 spans a vertical plane
            // through c.
            eG.Plane p2 = new eG.Plane(c, eG.Vector3D.Cross(orientation, orthogononalish_gravity), correct_up);
            // p1 has world X and Y axes at the profile's custom origin, so the change of basis
            // relates the horizontal profile plane to p2's vertical plane.
            trans.ChangeBasis(p2, p1);

            eG.Transformation m = trans; 

            ent.TransformBy(m);

            ent.Regen(0);

            return ent;
        }

        public List<eG.Point3D> Get3DPoints(eG.Point3D center, eG.Vector3D orientation)
        {
            return GetPreview3D(center, orientation).Vertices.ToList();
        }

    }
}
