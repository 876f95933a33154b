/*
 * Builds staged excavation pieces for a volume. A start cross-section comes from the volume's
 * parent extrusion or sweep, from a planar profile placed at the rail start, or from a plane cut
 * through the volume's mesh. DivideRegions turns a profile and dividing lines into region entries.
 * For each region with steps, perform sweeps the region's face along the rail, cuts the sweep into
 * section meshes, and builds a PropertySequence from the steps. It then pairs each mesh with one
 * release list from that sequence and adds a derived excavation child for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using PropertyCollection = EntityOperators.Map.KeyedHashset<int, LORRAVIA.PropertyData>;
using devDept.Geometry;
using devDept.Serialization;
using EntityOperators;

namespace LORRAVIA
{
    public class SequenceNode: OperationNode
    {
        /// <summary>
        /// Returns true if this volume can be sequenced
        /// </summary>
        public static bool CanSequenceNode(GeometryNode node)
        {
            // Three shapes qualify: a closed planar curve, a planar open surface, or a closed
            // surface; anything else returns false.
            if (Geometer.IsContour(node.CleanEntity)
                    && ((node.CleanEntity as ICurve).IsClosedICurve()) && Geometer.IsCurvePlanar(node.CleanEntity))
                return true;
            if (node.IsOpenSurfacePlanar)
                return true;
            if (Geometer.IsClosedSurface(node.CleanEntity))
                return true;
            return false;
        }        
        /// <summary>
        /// Tries the parent operation's own profile first, then a profile placed at the rail start,
        /// then a plane cut through the volume's mesh; each out value stays null when no step
        /// succeeds.
        /// </summary>
        public static bool TryExtractStartRegion(GeometryNode tunnelNode, ICurve rail,out Region startRegion, out Plane startPlane)
        {
            bool retVal = false;
            startRegion = null;
            startPlane = null;
            // Extrude-and-cut parents skip this branch and are handled by the final else, like
            // volumes with no extrusion or sweep parent.
            if (tunnelNode.ParentOperation is ExtrusionNode && !(tunnelNode.ParentOperation is ExtrudeAndCutNode))
            {
                ExtrusionNode node = (ExtrusionNode)tunnelNode.ParentOperation;
                // The parent's profile is reused only when no rail is given or the rail starts
                // where the parent's rail starts; otherwise control falls through to the mesh cut
                // below.
                if (rail is null || node.RailEntity.StartPoint.Equals(rail.StartPoint))
                {
                    startRegion = Geometer.ConvertToRegion( node.Profile.Entity);
                    // The plane is centred on the profile and keeps the converted region's normal.
                    startPlane = new Plane(node.Profile.Center, startRegion.Plane.AxisZ);
                    retVal = startRegion.Vertices != null;
                    return retVal;
                }
            }
            else if (tunnelNode.ParentOperation is SweepNode)
            {
                SweepNode node = (SweepNode)tunnelNode.ParentOperation;
                ICurve nodeRail = node.RailEntity;
                if (rail is null || nodeRail.StartPoint.Equals(rail.StartPoint))
                {
                    startPlane = node.ProfilePlane;
                    startRegion = Geometer.ConvertToRegion(node.OrientedProfile);
                    retVal = startRegion != null;
                    return retVal;
                }
            }
            else
            {
                // Without a rail there is no start point or tangent to place the profile, so
                // extraction fails here.
                if(rail is null)
                {
                    retVal = false;
                    return retVal;
                }
                if (Geometer.IsContour(tunnelNode.CleanEntity) && ( (tunnelNode.CleanEntity as ICurve).IsClosedICurve())
                    && Geometer.IsCurvePlanar(tunnelNode.CleanEntity))
                {
                    // Places the planar curve at the rail start, facing along the start tangent,
                    // with no offset and zero rotation.
                    Entity pos = SweepNode.GetPositionedOrientedProfile(tunnelNode.CleanEntity, Point2D.Origin, rail.StartTangent, 0d, rail.StartPoint);
                    startRegion = Geometer.ConvertToRegion(pos);
                    if (startRegion != null)
                    {
                        startPlane = startRegion.Plane;
                        retVal = true;
                    }
                    return retVal;
                }
                else if (tunnelNode.IsOpenSurfacePlanar)
                {
                    Entity pos = SweepNode.GetPositionedOrientedProfile(tunnelNode.CleanEntity, Point2D.Origin, rail.StartTangent, 0d, rail.StartPoint);
                    startRegion = Geometer.ConvertToRegion(pos);
                    if (startRegion != null)
                    {
                        startPlane = startRegion.Plane;
                        retVal = startRegion != null;
                    }
                    return retVal;
                }
            }
            // The rail is non-null here, because every null-rail case has already returned above.
            Mesh curMesh = Geometer.ConvertToMesh(tunnelNode.CleanEntity);
            if (curMesh == null)
            {
                retVal = false;
                return retVal;
            }
            Point3D pt = rail.StartPoint;
            Vector3D tangent = rail.StartTangent;
            // The cutting plane passes through the rail start, with the rail's start tangent as
            // its normal.
            startPlane = new Plane(pt, tangent);
            ICurve[] curArray = curMesh.Section(startPlane.Equation);
            if (curArray == null || curArray.Length == 0)
            {
                retVal = false;
                return retVal;
            }
            // Of the section curves, keeps the one SegmentNode.getLargestEnclosingContour picks
            // for the rail start point; if it picks none, extraction fails.
            LinearPath chosenPath = SegmentNode.getLargestEnclosingContour(curArray, pt);
            if (chosenPath == null)
            {
                retVal = false;
                return retVal;
            }
            startRegion = new Region(chosenPath);
            retVal = startRegion != null;
            return retVal;
        }
        /// <summary>
        /// Splits the profile with every dividing line's path and makes one region entry per
        /// resulting piece.
        /// </summary>
        public static List<SeqDesignRegionEntry> DivideRegions(Region inputProfile, ICurve path, List<SeqDesignLineEntry> dividingLines)
        {
            List<LinearPath> lines = new List<LinearPath>();
            foreach (SeqDesignLineEntry line in dividingLines)
            {
                lines.Add(line.Path);
            }
            double totalLength = path.Length();
            var subregions = inputProfile.PlanarRegions(lines);
            List<SeqDesignRegionEntry> regions = new List<SeqDesignRegionEntry>();
            int regionIndex = 1;
            foreach (Region primitive in subregions)
            {
                // Names are 1-based in the order PlanarRegions returns the pieces, e.g. three
                // pieces give "Region 1" to "Region 3".
                SeqDesignRegionEntry entry = new SeqDesignRegionEntry("Region "+ regionIndex.ToString());
                // Each entry gets its own copy of the piece's geometry.
                entry.FrontFace = primitive.Clone() as Region;
                // A new entry starts as one section whose path length and excavation length both
                // equal the whole rail length.
                entry.SequenceParameters.SectionCount = 1;
                entry.SequenceParameters.TotalPathLength = totalLength;
                entry.SequenceParameters.ExcavationLength = totalLength;
                regions.Add(entry);
                regionIndex++;
            }
            return regions;
        }

        public static List<Mesh> RegionToSegmentedMeshes(Tuple<Region, List<double>> data, ICurve rail)
        {
            Region profileRegion = null;
            List<double> sectionLengths = null;
            if (data != null)
            {
                profileRegion = data.Item1;
                sectionLengths = data.Item2;
            }
            List<Mesh> response = null;            
            // Returns null when the tuple, the region, the lengths or the rail is missing, when
            // the list of lengths is empty, or when the sweep fails.
            if (profileRegion != null && sectionLengths != null && sectionLengths.Count>0 && rail!=null)
            {
                // Sweeps the region, converted to a solid, along the rail; Segmented then cuts the
                // sweep into one mesh per section length.
                Entity sweep = SweepNode.getSweep(profileRegion.ConvertToSolid(), rail);
                if (sweep == null)
                {
                  return response;
                }
                string log = null;
                // The segmentation log is dropped; only the list of meshes is returned.
                SegmentNode.Segmented(sweep, rail, sectionLengths, out response, out log);
            }
            return response;
        }
        public static PropertySequence GetPropertySequence(SequenceParameters data)
        {
            // The sorted set removes duplicate depths, so the steps' start and end depths mark the
            // boundaries of the sub-intervals.
            SortedSet<double> endDepths = new SortedSet<double>();
            foreach (var item in data.Steps)
            {
                endDepths.Add(item.StartDepth); endDepths.Add(item.EndDepth);
            }
            List<PropertySequence> dict = new List<PropertySequence>();
            foreach (var item in endDepths)
            {
                // The deepest boundary only closes the last interval, so it opens no entry of its
                // own.
                if (item == endDepths.Last())
                {
                    break;
                }
                SortedDictionary<int, PropertyData> sequenceAssignments = new SortedDictionary<int, PropertyData>(); 
                // A step covers an interval when StartDepth <= depth < EndDepth. A later step with
                // the same StageOffset overwrites an earlier one.
                foreach (var step in data.Steps)
                    if (step.StartDepth <= item && item < step.EndDepth)
                    {
                        sequenceAssignments[step.StageOffset] = step.Assignment;
                    }
                // Example: steps A at depths 0-2 with offset 0 and B at 1-3 with offset 1 give
                // depths {0,1,2,3}. The entries are then {0:A}, {0:A,1:B} and {1:B}.
                dict.Add(new PropertySequence(sequenceAssignments));
            }
            // With the example above, the section length is 3-0=3. An ExcavationLength of 10 gives
            // ceil(10/3)=4 loop stages. With InstallStage 5 and DeltaStage 2, those stages are 5,
            // 7, 9 and 11.
            double sectionLength = endDepths.Last() - endDepths.First();
            int numToSegment = (int)Math.Ceiling(data.ExcavationLength / sectionLength);
            List<int> loopStages = new List<int>();
            for (int i = 0; i < numToSegment; i++)
            {
                loopStages.Add(data.InstallStage + (data.DeltaStage * i));
            }
            return new PropertySequence(dict, loopStages);
        }
        #region Accessors
        /// <summary>
        /// The first parent, set by the constructor; null if that parent is not a GeometryNode.
        /// </summary>
        public GeometryNode ParentVolume { get { return (Parents[0] as GeometryNode); } }
        public Entity TunnelProfileContour { get; private set; }
        public Entity TunnelProfile { get; private set; }
        public GeometryNode PathNode { get; private set; }
        public SegmentPath Path { get; private set; }
        /// <summary>
        /// Reads through Path, so it needs Path to be set; perform checks Path before using it.
        /// </summary>
        public ICurve Rail { get { return Path.Curve; } }
        public IList<SeqDesignLineEntry> Lines { get; private set; }
        public IList<SeqDesignRegionEntry> Regions { get; private set; }
        public string Log { get; set; }
        #endregion

        #region Constructors
        public SequenceNode(string uid, string name, GeometryNode profile, GeometryNode path, CAD3DGraph graph) :
            base(uid, name, graph)
        {
            
        }
        public SequenceNode(string uid, string name, GeometryNode volume, SegmentPath path,
            IList<SeqDesignLineEntry> lines, IList<SeqDesignRegionEntry> regions, CAD3DGraph graph) :
            base(uid, name, graph)
        {
            // Registering the volume as parent is what makes ParentVolume resolve to it.
            NodeType += @"Sequence";
            FileLabel = "SequenceNode";
            addParent(volume);
            Path = path;
            Lines = lines;
            Regions = regions;
        }
        #endregion

        #region Managability
        #region Child managment
        public override bool perform()
        {
            bool success = false;
            Log = null;
            // Existing children are cleared first, so each run rebuilds the excavation pieces from
            // scratch.
            clearChildren();
            if (ParentVolume != null && Path!=null && Regions!=null && Regions.Count>0)
            {
                List<UndoableAction> actions = new List<UndoableAction>();
                foreach (var region in Regions)
                {
                    SequenceParameters parameters = region.SequenceParameters;
                    // Steps are checked for content first because GetPropertySequence reads the
                    // first and last depth.
                    if (parameters != null && parameters.Steps.Any())
                    {
                        PropertySequence dict = GetPropertySequence(parameters);

                        List<Mesh> areas = region.GetVolumes(this.Rail);
                        if (areas != null)
                        {
                            string nameBase = ParentVolume.Name + "_" + region.Name;
                            int i = 0;
                            // The i-th release list from the sequence is paired with the i-th
                            // section mesh.
                            foreach (IList<PropertyAssignment> releaseList in dict.Traverse(0))
                            {
                                var curArea = areas[i];
                                // A null mesh gets no child, and its release list is passed over
                                // with it.
                                if (curArea != null)
                                {
                                    string newName = nameBase + "_" + i.ToString();
                                    GeometryNode child = new DerivedGeometryNode(Guid.NewGuid().ToString(), newName,null, curArea, this, GeomGraph);
                                    child.Role = CAD3DGraph.EXCAVATION_ROLE;
                                    // The child first gets the parent volume's staged values in
                                    // stage order; the release list is applied on top of them
                                    // afterwards.
                                    child.ApplyProperties(ParentVolume.AppliedProperties.OrderedStageValues());
                                    PropertySequence.ApplySequence(this.GeomGraph.StagedProject, child, releaseList );
                                    addChild(child);
                                }
                                i++;
                                // Stops once the meshes run out, so extra release lists are
                                // ignored. Meshes beyond the last release list also get no child.
                                if (i >= areas.Count)
                                    break;
                            }
                        }
                    }
                }
                // Success only means the inputs were present; regions without steps or without
                // meshes add no children.
                success = true;
            }
            return success;
        }
        #endregion
        #endregion

        /// <summary>
        /// Trims the path to the parameter span covered by the mesh vertices that project onto it.
        /// Returns null unless at least two distinct parameters are found.
        /// </summary>
        public static ICurve SubPath(Mesh mesh, ICurve path)
        {
            ICurve result = null;
            if (mesh is object && path is object)
            {
                HashSet<double> projectedParams = new HashSet<double>();
                foreach (Point3D point in mesh.Vertices)
                {
                    if (path.Project(point, out double tVal))
                    {
                        projectedParams.Add(tVal);
                    }
                }
                List<double> sortedParams = projectedParams.OrderBy(new Func<double, double>(t => { return t; })).ToList<double>();
          
                // The parameters of the path's own end points bound the valid range, whichever way
                // the curve is parameterised.
                path.ClosestPointTo(path.StartPoint, out double start);
                path.ClosestPointTo(path.EndPoint, out double end);
                double minParam = start < end ? start : end;
                double maxParam = start < end ? end : start;
                if (sortedParams is object && sortedParams.Count > 1)
                {
                    // The smallest and largest projected parameters are clamped into that range
                    // before the sub-curve is taken.
                    double startSlice = sortedParams[0] > minParam ? sortedParams[0] : minParam;
                    double endSlice = sortedParams[sortedParams.Count - 1] < maxParam ? sortedParams[sortedParams.Count - 1] : maxParam;
                    path.SubCurve(startSlice, endSlice, out result);
                }
            }
            return result;
        }
        public static bool DoesVolumeContainPath(SubEntityList sub, ICurve path, out List<Point3D> pts, out ICurve updated_path)
        {
            bool retVal = false;
            pts = null;
            updated_path = null;
            
            // The control mesh is used only when both the path and the sub-entity list are
            // present.
            ControlMesh mesh = path == null ? null : sub?.Mesh;
            if(mesh?.Ts != null)
            {
                if(mesh?.Vs != null)

                {
                    Mesh curMesh = new Mesh(mesh.Vs, mesh.Ts);
                    // Refreshes the bounding box of the mesh built from the control mesh before it
                    // is queried.
                    Geometer.UpdateBoundingBox(curMesh, null);

                    HashSet<double> projectedParams = new HashSet<double>();
                    foreach (var point in curMesh.Vertices)
                    {
                        if (path.Project(point, out double tVal))
                        {
                            projectedParams.Add(tVal);
                        }
                    }
                    // Duplicate parameters were already dropped by the hash set; sorting orders
                    // them along the path.
                    List<double> sortedParams = projectedParams.OrderBy(t => t).ToList();
                    pts = new List<Point3D>();
                    // The forward scan adds the first path point, at a projected parameter, that
                    // lies inside the mesh.
                    for (int i = 0; i < sortedParams.Count; i++)
                    {
                        double tval = sortedParams[i];
                        Point3D pt = path.PointAt(tval);
                        if (curMesh.IsPointInside(pt))
                        {
                            pts.Add(pt);
                            break;
                        }
                    }
                    // The backward scan adds the last such point. pts therefore ends with up to
                    // two points, or the same point twice when only one parameter lies inside.
                    for (int i = sortedParams.Count - 1; i >= 0; i--)
                    {
                        double tval = sortedParams[i];
                        Point3D pt = path.PointAt(tval);
                        if (curMesh.IsPointInside(pt))
                        {
                            pts.Add(pt);
                            break;
                        }
                    }
                    
                }
            }
            return retVal;
        }
    }
    public class SeqDesignRegionEntry
    {
        public string Name { get; set; }
        public SequenceParameters SequenceParameters { get; set; }
        public Region FrontFace;

        public SeqDesignRegionEntry(string name = "")
        {
            this.Name = name;
            FrontFace = new Region();
            this.SequenceParameters = new SequenceParameters();
        }

        /// <summary>
        /// Returns null when FrontFace is null or when the section length or section count is not
        /// positive. Otherwise it sweeps FrontFace along the path and cuts it at the parameters'
        /// section lengths.
        /// </summary>
        public List<Mesh> GetVolumes(ICurve path)
        {
            SequenceParameters parameters = null;
            if (FrontFace != null)
            {
                parameters = this.SequenceParameters;
            }
            List<Mesh> areas = null;
            if (parameters != null)
            {
                if (parameters.SectionLength > 0 && parameters.SectionCount > 0)
                {
                    List<double> lengths = parameters.getSectionLengths();
                    areas = SequenceNode.RegionToSegmentedMeshes(new Tuple<Region, List<double>>(this.FrontFace, lengths), path);
                }
            }
            return areas;
        }
    }
    public class SequenceStep
    {
        /// <summary>
        /// The key in a depth interval's stage-to-assignment map in GetPropertySequence.
        /// </summary>
        public int StageOffset { get; set; }
        public PropertyData Assignment { get; set; }
        /// <summary>
        /// Read as the half-open interval [StartDepth, EndDepth) when depths are matched to steps.
        /// </summary>
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }

        public SequenceStep() { }
    }
    public class BackfillStep
    {
        public int StageOffset { get; set; }
        public PropertyData Assignment { get; set; }
        public BackfillStep() { }
    }
    public class PropertyAssignment
    {
        public int Stage;
        public PropertyData Property;
        public PropertyAssignment() { }
    }
}
