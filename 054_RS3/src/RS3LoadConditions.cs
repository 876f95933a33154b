/*
 * Extends the base load condition with a ponded water sub-load and a spring sub-load. Magnitude,
 * icon, active Load, greatest magnitude, defaults, unit conversion and XML persistence go to the
 * sub-load that matches LoadTypeIndex, and other types fall back to the base class. Ponded water
 * magnitude is pore fluid weight times the head above a point. That head comes from the fixed
 * TotalHead, from per-stage factors once the first factored stage is reached, or, for derived
 * loads, from a ray cast against gravity through an attached water surface mesh.
 * getChangeInStagedPondedWater reports the head change a stage adds or removes relative to the
 * previous stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using devDept.Geometry;
using devDept.Graphics;
using System.Windows;
using System.Windows.Media;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Load condition for staged 3D models that adds ponded water and spring loads to the base load
    /// types. The ponded water and spring sub-loads are always non-null after construction.
    /// </summary>
    public class RS3LoadConditions : LoadConditions, IStageFactorContainer<LoadStageFactors>, IRFCProperty
    {
        /// <summary>
        /// Dispatches on LoadTypeIndex. Ponded water uses only the point's Z as elevation unless
        /// the load is derived from a water surface, in which case the full location is ray-cast.
        /// Uniform applies stage factors. Spring ignores both stage and location. Any other type
        /// returns UniformLoad.Magnitude without stage factors.
        /// </summary>
        public override double Magnitude(Stage s, devDept.Geometry.Point3D location, devDept.Geometry.Point3D ref_location)
        {
            if (LoadTypeIndex == LoadType.PONDED_WATER)
            {
                if (!PondedWaterLoad.isDerived())
                    return getPondedWaterMagnitude(s, location.Z);
                else
                    return GetPondedWaterMagnitudeFromWaterSurface(s, location);
            }
            else if (LoadTypeIndex == LoadType.UNIFORM)
            {
                return getConstantMagnitude(s);
            }
            else if (LoadTypeIndex == LoadType.SPRING)
            {
                return SpringMagnitude();
            }
            else
                return UniformLoad.Magnitude;
        }
        /// <summary>
        /// Length of the spring force vector; for example, the default forces 10, 10, 10 give
        /// sqrt(300) ≈ 17.32. Returns 0 for non-spring types, so greatestMagnitude can call it
        /// without checking the type first.
        /// </summary>
        public virtual double SpringMagnitude()
        {
            if (LoadTypeIndex == LoadType.SPRING)
            {
                double x = SpringLoad.Forcex * SpringLoad.Forcex;
                double y = SpringLoad.Forcey * SpringLoad.Forcey;
                double z = SpringLoad.Forcez * SpringLoad.Forcez;
                return System.Math.Sqrt(x + y + z);
            }
            else
            {
                return 0.0;
            }
        }


        #region constructors
        public RS3LoadConditions(IStagedProject project, string name, LoadConditions.LoadAttachmentType attachment)
            : base(project, name, attachment)
        {
            PondedWaterLoad = new PondedWaterLoad();
            SpringLoad = new SpringLoad();
        }

        public RS3LoadConditions(IStagedProject project)
            : base(project)
        {
            PondedWaterLoad = new PondedWaterLoad();
            SpringLoad = new SpringLoad();
        }

        /// <summary>
        /// When other is not an RS3LoadConditions, PondedWaterLoad and SpringLoad start as new
        /// default sub-loads.
        /// </summary>
        public RS3LoadConditions(LoadConditions other, IStagedProject project)
            : base(other, project)
        {
            // Copies each sub-load through its copy constructor, so the new condition and the
            // source never share a PondedWaterLoad or SpringLoad instance.
            if (other != null && other is RS3LoadConditions)
            {
                RS3LoadConditions RS3LC = other as RS3LoadConditions;
                this.PondedWaterLoad = new PondedWaterLoad(RS3LC.PondedWaterLoad);
                this.SpringLoad = new SpringLoad(RS3LC.SpringLoad);
            }
            else
            {
                PondedWaterLoad = new PondedWaterLoad();
                SpringLoad = new SpringLoad();
            }
        }
        #endregion

        #region PropertyData
        /// <summary>
        /// Unlike the copy constructor, the existing sub-loads are kept when other is not an
        /// RS3LoadConditions. On a match the instances are replaced rather than filled in, so code
        /// still holding the old sub-load references keeps seeing the old values.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);

            if (other != null && other is RS3LoadConditions)
            {
                RS3LoadConditions RS3LC = other as RS3LoadConditions;
                this.PondedWaterLoad = new PondedWaterLoad(RS3LC.PondedWaterLoad);
                this.SpringLoad = new SpringLoad(RS3LC.SpringLoad);
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone gets its own sub-loads but refers to the
        /// same StagedProject.
        /// </summary>
        public override object Clone()
        {
            return new RS3LoadConditions(this, StagedProject);
        }
        #endregion
        /// <summary>
        /// Read-only view of the default ponded water colours; the list holds one opaque colour
        /// with blue 200 and red and green 0.
        /// </summary>
        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_PONDED_WATER_COLOURS => _DEFAULT_PONDED_WATER_COLOURS;

        private static Color[] _DEFAULT_PONDED_WATER_COLOURS = new Color[]
        {
            Color.FromArgb(255, 0, 0, 200),
        };

        /// <summary>
        /// Ponded water and spring use their own icons; every other load type uses the base icon.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            if (LoadTypeIndex == LoadType.PONDED_WATER)
            {
                return "/ScientificComputing;component/Icons/entities/ponded_water_load.ico";
            }
            else if (LoadTypeIndex == LoadConditions.LoadType.SPRING)
            {
                return "/RS3/Icons/loads/spring.ico";
            }
            else
                return base.GetContextIndependentIconPath();
        }

        /// <summary>
        /// Resets the base data first, then each sub-load in place; the sub-load instances
        /// themselves are not replaced.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            PondedWaterLoad.restoreDefaults(units);
            SpringLoad.restoreDefaults(units);
        }

        /// <summary>
        /// Returns the sub-load for the current type, so edits made through Load on a ponded water
        /// or spring condition change the same objects that toXML writes.
        /// </summary>
        public override Load Load
        {
            get
            {
                if (LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
                    return PondedWaterLoad;
                else if (LoadTypeIndex == LoadConditions.LoadType.SPRING)
                    return SpringLoad;
                else
                    return base.Load;
            }
        }

        /// <summary>
        /// Only the constructors and copyProperties assign these, always to a new copy.
        /// </summary>
        public PondedWaterLoad PondedWaterLoad { get; private set; }
        public SpringLoad SpringLoad { get; private set; }

        /// <summary>
        /// Reads the _flipOrientation field directly, while writes go to the base property setter.
        /// </summary>
        public override bool FlipOrientation
        {
            get { return _flipOrientation; }
            set { base.FlipOrientation = value; }
        }

        /// <summary>
        /// Head of water above the given elevation. With checkTol, any difference not greater than
        /// tol is clamped to 0, including points above the water: head 5 at elevation 2 gives 3,
        /// while head 2 at elevation 5 gives 0. With checkTol false, the signed difference is
        /// returned.
        /// </summary>
        private double getDeltaTotalHead(double totalHead, double elevation, bool checkTol = true, double tol = 1.490116119385e-08)
        {
            if (!checkTol)
                return totalHead - elevation;

            double h_delta = 0;
            if (totalHead - elevation > tol)
                h_delta = totalHead - elevation;

            return h_delta;
        }


        /// <summary>
        /// When stage factors apply and s is at or after the first factored stage, the stage's
        /// MagnitudeFactor is used as the total head itself, not as a multiplier of TotalHead. With
        /// no stage factors, firstStage is set to AFTER_LAST as the comparison bound. Example:
        /// TotalHead 10, elevation 4 and pore fluid weight 9.81 give 6 × 9.81 = 58.86.
        /// </summary>
        public double getPondedWaterMagnitude(LORRAVIA.Stage s, double elevation = 0)
        {
            double pfw = (StagedProject as RS3Project).GWSetting.PoreFluidWeight;
            double totalHead;
            var firstStage = StageFactors.StageValues.Any() ? StageFactors.FirstStage : RS3Stage.AFTER_LAST;
            /// If ApplyStageFactors is false or s is behind the first stage factor defined - use Ponded Water Total Head.
            if (StagedProject.lessThanOrEqual(firstStage, s) && ApplyStageFactors)
                totalHead = getDeltaTotalHead(StageFactors[s].MagnitudeFactor, elevation);
            else
                totalHead = getDeltaTotalHead(PondedWaterLoad.TotalHead, elevation);

            // Second clamp on the head; values under the same tolerance become exactly 0 before
            // multiplying.
            if (totalHead < 1.490116119385e-08) totalHead = 0;
            return (totalHead) * pfw;
        }

        /// <summary>
        /// Returns 0 when the project is not an RS3Project, when no node has the attached id, or
        /// when the node is not one of the two water surface node types.
        /// </summary>
        private double GetPondedWaterMagnitudeFromWaterSurface(LORRAVIA.Stage stage, Point3D location)
        {
            RS3Project RS3proj = StagedProject as RS3Project;

            GeometryNode attachedNode = RS3proj?.RS3ModelGraph.getNodeFromID(PondedWaterLoad.attached_to_water_node_id) as GeometryNode;

            if (attachedNode is WaterSurfaceGeometryNode || attachedNode is WaterSurfaceByLocationNode)
                return GetPorePressureFromWaterSurface((RS3Project)StagedProject, location, attachedNode);

            return 0.0;
        }

        /// <summary>
        /// Casts a ray from location against gravity and treats the distance to the water mesh as
        /// depth below water. Pressure is pore fluid weight times that depth, optionally reduced or
        /// replaced by hydraulic data. Callers may pass a prebuilt mesh to skip converting
        /// node.CleanEntity on each call. A failed conversion or a failed ray test yields 0.
        /// </summary>
        public static double GetPorePressureFromWaterSurface(RS3Project proj, Point3D location, GeometryNode node, devDept.Eyeshot.Entities.Mesh waterGeometry = null, IEnumerable<HydraulicData> hydraulicDataList = null)
        {
            if (waterGeometry == null)
            {
                try
                {
                    waterGeometry = node.CleanEntity.ConvertToMesh(null, false, true);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            // Converts the normal's plunge to degrees, adds 90, takes the absolute value and
            // converts back to radians. The result is the angle used in the cos² factor below; for
            // example, a plunge of -90 degrees gives angle 0 and cos² 1.
            double AngleBetween(devDept.Geometry.Vector3D normal)
            {
                return System.Math.Abs(LinearDirection.toTrendPlunge(normal.X, normal.Y, normal.Z).Y * 180.0 / System.Math.PI + 90.0).ToRadians();
            }




            // Find Intersection with water surface.
            Vector3D intNorm;
            // Reversed gravity, so the ray runs from the location toward the water surface above
            // it.
            var gravityDirection = (-1.0 * (proj.AnalysisSetting.GravityDirection.Clone() as Vector3D));
            double intDist;
            Point3D intPnt;
            int intIndx;

            bool intersects;
            try
            {
                intersects = waterGeometry.DoesRayFromPointIntersectMesh(location, gravityDirection, out intDist
                                           , out intPnt, out intIndx, out intNorm, true);
            }
            catch (Exception)
            {
                return 0;
            }


            // A hit at negative distance lies behind the start point, so the surface is not above
            // the location and there is no pressure.
            if (intersects && intDist < 0)
                return 0.0;
            double wp = 0;

            double poreFluidWeight = proj.GWSetting.PoreFluidWeight;
            if (intersects)
            {


                // With hydraulic data, the result is the largest candidate pressure, not a sum.
                // Custom entries scale the depth pressure by HuValue. If no entry is Auto,
                // only those Custom values count, so the result is 0 when there are none.
                if (hydraulicDataList != null && hydraulicDataList.Any())
                {


                    // Set when any entry is Auto; entries that are neither Custom nor Auto are
                    // ignored.
                    bool calculateHu_auto = false;
                    // give first priority to Custom
                    foreach (HydraulicData hu in hydraulicDataList)
                    {

                        if (hu.HuFactorType == HydraulicData.HuType.Custom)
                            wp = System.Math.Max(wp, poreFluidWeight * intDist * hu.HuValue);
                        else
                        {
                            if (hu.HuFactorType == HydraulicData.HuType.Auto)
                                calculateHu_auto = true;

                        }

                    }

                    if (!calculateHu_auto)
                        return wp;





                    // Walk along x-y axis to find if water point is part of an edge
                    bool PointIsOnWaterEdge = false;
                    // Vertex indices of the first mesh edge whose plan projection contains the
                    // location; both stay -1 until one is found.
                    List<int> VertexIndexesOnWaterEdge = new List<int> { -1, -1 };
                    foreach (var e in waterGeometry.Edges)
                    {
                        var edge = e;
                        var v1 = edge.V1;
                        var v2 = edge.V2;

                        var pnt1 = waterGeometry.Vertices[v1];
                        var pnt2 = waterGeometry.Vertices[v2];
                        // Tested in plan only and with zero tolerance, so the location counts as
                        // on an edge only if it lies exactly on the projected segment.
                        PointIsOnWaterEdge = Utility.IsPointOnSegment(new Point2D(location.X, location.Y),
                                                new Point2D(pnt1.X, pnt1.Y), new Point2D(pnt2.X, pnt2.Y), 0.0);
                        if (PointIsOnWaterEdge)
                        {
                            VertexIndexesOnWaterEdge[0] = v1;
                            VertexIndexesOnWaterEdge[1] = v2;
                            break;
                        }
                    }

                    // Starts at MaxValue so the Min below keeps the smallest angle among the
                    // triangles sharing the edge.
                    double wn = Double.MaxValue;
                    if (PointIsOnWaterEdge)
                    {
                        Vector3D normal = null;
                        foreach (var t in waterGeometry.Triangles)
                        {
                            var indxs = new HashSet<int>() { t.V1, t.V2, t.V3 };
                            if (indxs.Contains(VertexIndexesOnWaterEdge[0]) && indxs.Contains(VertexIndexesOnWaterEdge[1]))
                            {
                                LORRAVIA.Geometer.GetNormal(t, waterGeometry.Vertices, out normal, true);


                                double wn_ = AngleBetween(normal);
                                // AngleBetween returns an absolute value, so 0 cannot be beaten
                                // and the search stops.
                                if (wn_ == 0.0) { wn = 0.0; break; }
                                wn = System.Math.Min(wn, wn_);
                            }
                        }
                    }
                    else
                    {
                        // Away from edges, the normal of the triangle hit by the ray decides the
                        // angle.
                        wn = AngleBetween(intNorm);
                    }

                    // Auto pressure is depth pressure times cos² of the angle. For example, weight
                    // 9.81, depth 2 and angle 0 give 19.62, while angle π/3 gives a quarter of
                    // that. The larger of this and any Custom value is returned.
                    wp = System.Math.Max(wp, (poreFluidWeight * intDist * System.Math.Pow(System.Math.Cos(wn), 2)));

                    return wp;
                }
                // Without hydraulic data the pressure is plain hydrostatic; for example, 9.81 ×
                // depth 3 = 29.43.
                wp = poreFluidWeight * intDist;
            }

            return wp;

        }

        /// <summary>
        /// Unlike ponded water, the stage factor here multiplies the magnitude; for example,
        /// magnitude 5 with factor 0.5 gives 2.5.
        /// </summary>
        public double getConstantMagnitude(Stage s)
        {
            if (!ApplyStageFactors)
                return UniformLoad.Magnitude;

            return UniformLoad.Magnitude * StageFactors[s].MagnitudeFactor;
        }

        /// <summary>
        /// Returns (true, head change) when stage s changes the ponded water head above elevation,
        /// otherwise (false, 0). Nothing is reported without valid material, for the BEFORE_FIRST
        /// and AFTER_LAST markers, or for non-ponded loads. The value is a head, not a pressure:
        /// pore fluid weight is not applied.
        /// </summary>
        public Tuple<bool, double> getChangeInStagedPondedWater(Stage s, Stage s_install, Stage s_remove, bool hasValidMaterialInCurrentStage, double elevation = 0)
        {
            bool hasChange = false;
            double getChange = 0.0;
            if(!hasValidMaterialInCurrentStage)
                return new Tuple<bool, double>(hasChange, getChange);

            var s_prev = StagedProject.previous(s);
            if (s == RS3Stage.AFTER_LAST || s == RS3Stage.BEFORE_FIRST)
            {
                /// Do not allow this when s is AFTER_LAST or BEFORE_FIRST.
                return new Tuple<bool, double>(hasChange, getChange);
            }

            if (LoadTypeIndex != LoadType.PONDED_WATER)
                return new Tuple<bool, double>(hasChange, getChange);

            
            var s_change = 0.0;
            var firstStage = StageFactors.StageValues.Any() ? StageFactors.FirstStage : RS3Stage.AFTER_LAST;
            // In factored stages, removal subtracts the previous stage's head and installation
            // adds the current head. Any other stage reports the difference from the previous
            // stage; for example, a previous head of 3 and a current head of 5 above the elevation
            // give +2.
            if(StagedProject.lessThanOrEqual(firstStage, s) && ApplyStageFactors)
            {
                if (s == s_remove)
                    s_change = - getDeltaTotalHead(StageFactors[s_prev].MagnitudeFactor, elevation);
                else if (s == s_install)
                    s_change = getDeltaTotalHead(StageFactors[s].MagnitudeFactor, elevation);
                else
                {
                    var s_current = getDeltaTotalHead(StageFactors[s].MagnitudeFactor, elevation);
                    
                    // If the previous stage comes before the first factored stage, its head is the
                    // fixed TotalHead.
                    var s_prev_val = StagedProject.lessThan(s_prev, firstStage) ? PondedWaterLoad.TotalHead : StageFactors[s_prev].MagnitudeFactor;
                    var s_prev_max = getDeltaTotalHead(s_prev_val, elevation);
                    if (s_current == s_prev_max)
                        return new Tuple<bool, double>(hasChange, getChange);

                    s_change = s_current - s_prev_max;
                }
            }
            else
            {
                // Without factors the head is constant, so only the install and remove stages
                // change it.
                if (s == s_remove)
                    s_change = - getDeltaTotalHead(PondedWaterLoad.TotalHead, elevation);
                else if (s == s_install)
                    s_change = getDeltaTotalHead(PondedWaterLoad.TotalHead, elevation);
                else
                    return new Tuple<bool, double>(hasChange, getChange);
            }

            // A change within the tolerance counts as no change.
            if (System.Math.Abs(s_change) < 1.490116119385e-08)
                return new Tuple<bool, double>(hasChange, getChange);

            hasChange = true;
            return new Tuple<bool, double> (hasChange, s_change);

        }

        /// <summary>
        /// For ponded water the bound is |TotalHead| times the largest absolute stage factor, where
        /// the factor is never taken below 1. For example, TotalHead 4 with factors 0.5 and 3 gives
        /// 12. Spring uses the force vector length, and other types defer to the base class.
        /// </summary>
        public override double greatestMagnitude(bool stagefactors = true)
        {
            double magnitude = 0;
            if (LoadTypeIndex == LoadType.PONDED_WATER)
            {
                magnitude = System.Math.Abs(PondedWaterLoad.TotalHead);
                if (StageFactors.Count > 0 && stagefactors && ApplyStageFactors)
                {
                    double maxFactor = 1.0;
                    foreach (var factor in StageFactors.OrderedValues())
                    {
                        if (System.Math.Abs(factor.MagnitudeFactor) > maxFactor)
                            maxFactor = System.Math.Abs(factor.MagnitudeFactor);
                    }
                    magnitude *= maxFactor;
                }
            }
            else if (LoadTypeIndex == LoadType.SPRING)
            {
                magnitude = System.Math.Abs(SpringMagnitude());
            }
            else
                magnitude = base.greatestMagnitude(stagefactors);

            return magnitude;
        }


        /// <summary>
        /// Overridden with an empty body, so changes to the stage collection trigger nothing here.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        #region FileIO



        /// <summary>
        /// Writes after the base data: the type, the attachment, each sub-load as its own child
        /// element, orientation, and stage factors in stage order. Element names must match those
        /// fromXML reads.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xLoadData, xDoc);
            xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);
            xLoadData.Add(UniformLoad.toXML(new XObjectElement("UniformLoad", UniformLoad.GetType()), xDoc));
            xLoadData.Add(NonUniformLoad.toXML(new XObjectElement("NonUniformLoad", NonUniformLoad.GetType()), xDoc));
            xLoadData.Add(SpringLoad.toXML(new XObjectElement("SpringLoad", SpringLoad.GetType()), xDoc));
            xLoadData.Add(ElevationLoad.toXML(new XObjectElement("ElevationLoad", ElevationLoad.GetType()), xDoc));
            xLoadData.Add(PondedWaterLoad.toXML(new XObjectElement("PondedWaterLoad", PondedWaterLoad.GetType()), xDoc));
            xLoadData.Item("OrientationType", (int)_orientationType);
            xLoadData.Item("FlipOrientation", _flipOrientation);
            xLoadData.Item("VectorX", VectorX);
            xLoadData.Item("VectorY", VectorY);
            xLoadData.Item("VectorZ", VectorZ);
            xLoadData.Item("Trend", Trend);
            xLoadData.Item("Plunge", Plunge);
            xLoadData.Item("ApplyStageFactors", ApplyStageFactors);
            xLoadData.Item("LoadStageFactorsCount", StageFactors.Count);

            XObjectElement xFactors = new XObjectElement("LoadStageFactors", typeof(Dictionary<Stage, LoadStageFactors>));
            foreach (var f in StageFactors.OrderedValues())
            {
                xFactors.Add(f.toXML(new XObjectElement("LoadStageFactor", f.GetType()), xDoc));
            }
            xLoadData.Add(xFactors);
            return xLoadData;
        }

        /// <summary>
        /// Each Item call passes the current value as its default, so a missing entry leaves that
        /// field unchanged. Stage factors are cleared and rebuilt from the LoadStageFactors
        /// children, keyed by each factor's own Stage.
        /// </summary>
        public override void fromXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);
            _loadTypeIndex = (LoadType)xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            _loadAttachment = (LoadAttachmentType)xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);
            UniformLoad.fromXML(xLoadData.ObjectElement("UniformLoad"), xDoc);
            NonUniformLoad.fromXML(xLoadData.ObjectElement("NonUniformLoad"), xDoc);
            ElevationLoad.fromXML(xLoadData.ObjectElement("ElevationLoad"), xDoc);
            PondedWaterLoad.fromXML(xLoadData.ObjectElement("PondedWaterLoad"), xDoc);
            SpringLoad.fromXML(xLoadData.ObjectElement("SpringLoad"), xDoc);
            _orientationType = (LoadOrientationType)xLoadData.Item("OrientationType", (int)_orientationType);
            _flipOrientation = xLoadData.Item("FlipOrientation", _flipOrientation);
            _vectorX = xLoadData.Item("VectorX", _vectorX);
            _vectorY = xLoadData.Item("VectorY", _vectorY);
            _vectorZ = xLoadData.Item("VectorZ", _vectorZ);
            _trend = xLoadData.Item("Trend", _trend);
            _plunge = xLoadData.Item("Plunge", _plunge);
            _applyStageFactors = xLoadData.Item("ApplyStageFactors", _applyStageFactors);
            StageFactors.Clear();
            xLoadData.Item("LoadStageFactorsCount", 0);
            XObjectElement xLoadStageFactors = xLoadData.ObjectElement("LoadStageFactors");
            if (xLoadStageFactors != null)
            {
                foreach (var xFactor in xLoadStageFactors.ObjectElements())
                {
                    LoadStageFactors val = new LoadStageFactors();
                    val.fromXML(xFactor, xDoc);
                    StageFactors.Add(val.Stage, val);
                }
            }
        }

        /// <summary>
        /// The base data is converted first, then each sub-load.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            PondedWaterLoad.ConvertToUnit(oldUnit, newUnit);
            SpringLoad.ConvertToUnit(oldUnit, newUnit);
        }



        #endregion

        /// <summary>
        /// The property tree exposes only name, colour, load type and attachment, all at the root
        /// with no filter.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("Colour", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("LoadTypeIndex", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("LoadAttachment", eRFCPropertyTreeFilters.NONE);
            return tree;
        }
        /// <summary>
        /// Explicit interface member that hands IStageFactorContainer the base StageFactors
        /// dictionary.
        /// </summary>
        LORRAVIA.StageFactors.StageDictionary<LORRAVIA.LoadStageFactors> LORRAVIA.IStageFactorContainer<LORRAVIA.LoadStageFactors>.StageFactors => base.StageFactors;
    }
}
