/*
 * Geometry node for a water surface defined by location points. UpdateIfExtendOn rebuilds the
 * surface from the first stage's property only when extrapolation is on. It interpolates the
 * points over the given extents and replaces the clean entity, then the original entity.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class WaterSurfaceByLocationNode : GeometryNode
    {
        public const string NodeFileLabel = "WaterSurfaceByLocationNode";

        public WaterSurfaceByLocationNode(string uid, string name, Entity cleanSurface,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, null, cleanSurface, graph, false, true)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.WATERSURFACE_ROLE;
        }

        public WaterSurfaceByLocationNode(string uid, string name, Entity origEnt, Entity cleanEnt,
            LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.WATERSURFACE_ROLE;
        }

        /// <summary>
        /// Reads the property applied at the first stage. The cast gives null when that property is
        /// of another type.
        /// </summary>
        public WaterSurfaceByLocationData current_property =>
            AppliedProperties[GeomGraph.StagedProject.Stages[0]] as WaterSurfaceByLocationData;

        /// <summary>
        /// Leaves the node unchanged when the property is missing or extrapolation is off.
        /// </summary>
        public void UpdateIfExtendOn(Point3D min_point, Point3D max_point)
        {
            WaterSurfaceByLocationData prop = AppliedProperties[GeomGraph.StagedProject.Stages[0]] as WaterSurfaceByLocationData;
            
            if (prop == null)
                return;
            
            if (!prop.is_extrapolate_on)
                return;
            
            BoreholeContainer bh_cont = new BoreholeContainer();
            
            // Copy location
            List<Point3D> bhl_location = prop.points.Select(p => p - GeomGraph.GlobalOffset).ToList();

            // Copy interpolation method from options
            bh_cont.BoreholeSettings.InterpolationMode = prop.interpolation_method;

            bh_cont.BoreholeSettings.SurfaceResolution = prop.resolution_method;      
            
            // With snapAtDrillHoles true, SurfaceInterpolation is built with its hole-snapping
            // option on.
            bool snapAtDrillHoles = true;
            SurfaceInterpolation I = new SurfaceInterpolation(bh_cont, snapAtDrillHoles);
            
            Entity new_surf = I.MainInterpolation_(
                bhl_location,
                prop.is_extrapolate_on,
                min_point,
                max_point);

            Role = CAD3DGraph.WATERSURFACE_ROLE;
            // The clean entity is set first, because the original entity is then derived from it.
            setCleanEntity(new_surf, true, true);
            updateOriginalEntityFromClean(false);
        }
        
        /// <summary>
        /// `new` hides the base GroupRole for this type only. GetGroupRole is the override that
        /// returns the water group name through any base reference.
        /// </summary>
        new public string GroupRole => CAD3DGraph.WATER_GROUP_NAME;
        public override string GetGroupRole()
        {
            return GroupRole;
        }
    }
}
