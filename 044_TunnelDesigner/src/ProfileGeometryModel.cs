/*
 * Keeps the geometry of one tunnel profile: an outer 2D curve, an optional top heading curve and
 * any inner curves, each paired with a 3D copy made by applying the profile transformation. The 3D
 * copies come from the initial rotation combined with the custom orientation. The update methods
 * store new 2D curves, give them entity IDs, rebuild the 3D copies and the Up vector and reference
 * point, and discard the derived regions and bounding box. CreateMaterialRegions then triangulates
 * the 2D curves into 2D sections, transforms them into 3D sections and accumulates the 3D bounding
 * box. Orientation must be set before curves are stored, because every 3D copy is made at that
 * moment. toXML and fromXML persist curve entities in the document's ArbitraryData under keys
 * built from ID, and write scalar values into the element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using LORRAVIA;
using Aux = TunnelDesigner.Aux;
using Geometer = TunnelDesigner.Geometer;

namespace TunnelDesigner
{
    public class ProfileGeometryModel : SequenceModel
    {
        /// <summary>
        /// Initialize resets every curve, list, orientation and default before the file label is
        /// set, so a new model starts with no curves and an OuterType of NONE.
        /// </summary>
        public ProfileGeometryModel(string name, TunnelGeometryModel g) : base(name, SequenceType.GEOMETRY, g)
        {
            Initialize();
            FileLabel = "TunnelProfileData";
        }

        /// <summary>
        /// Initialize runs first so that copyProperties starts from empty lists and default
        /// orientations, then rebuilds the geometry from p.
        /// </summary>
        public ProfileGeometryModel(ProfileGeometryModel p, TunnelGeometryModel g) : base(p, g)
        {
            FileLabel = "TunnelProfileData";
            Initialize();
            copyProperties(p);
        }

        /// <summary>
        /// Curve entities are not written into the element; a clone of each is put into
        /// xDoc.ArbitraryData under "&lt;!Tunnel&gt;" + ID + a suffix, and fromXML looks them up
        /// with the same keys. Scalars, sections and entity IDs go into xData, and base data is
        /// written first.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            SerialHierarchicalDocumentWithMetadata xDocSerial = new SerialHierarchicalDocumentWithMetadata();

            if (_outerCurve2D != null)
            {
                // Storing a clone keeps the stored entity apart from the live one that later edits
                // to this model may change.
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_outerCurve2D"] = (_outerCurve2D as devDept.Eyeshot.Entities.Entity).Clone();
            }
            if (_outerCurve != null)
            {
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_outerCurve"] = (_outerCurve as devDept.Eyeshot.Entities.Entity).Clone();
            }

            if (_topHeading2D != null)
            {
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_topHeading2D"] = (_topHeading2D as devDept.Eyeshot.Entities.Entity).Clone();
            }
            if (_topHeading != null)
            {
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_topHeading"] = (_topHeading as devDept.Eyeshot.Entities.Entity).Clone();
            }

            if (_innerCurves2D != null)
            {
                // The same "_innerCurves.Count" item is written here and again for the 3D list
                // below, and fromXML uses this single count to restore both lists.
                xData.Item("_innerCurves.Count", _innerCurves2D.Count);
                for (int i = 0; i < _innerCurves2D.Count; i++)
                {
                    xDoc.ArbitraryData["<!Tunnel>" + ID + "_innerCurves2D" + i] = (_innerCurves2D[i] as devDept.Eyeshot.Entities.Entity).Clone();
                }
            }
            if (_innerCurves != null)
            {
                xData.Item("_innerCurves.Count", _innerCurves.Count);
                for (int i = 0; i < _innerCurves.Count; i++)
                {
                    xDoc.ArbitraryData["<!Tunnel>" + ID + "_innerCurves" + i] = (_innerCurves[i] as devDept.Eyeshot.Entities.Entity).Clone();
                }
            }

            // Each section is written as a child "one_polygonal" element tagged with the section's
            // runtime type, inside a container for the 2D list and another for the 3D list.
            xData.Item("polygonalRegions2DCount", _polygonalRegions2D.Count);
            XObjectElement xName2D = new XObjectElement("polygonalRegions2D", typeof(ProfileSection));
            foreach (ProfileSection newSection in _polygonalRegions2D)
            {
                Type newT = newSection.GetType();
                XObjectElement xSectionType = new XObjectElement("one_polygonal", newT);
                xName2D.Add(newSection.toXML(xSectionType, xDoc));
            }
            xData.Add(xName2D);

            xData.Item("polygonalRegions3DCount", _polygonalRegions.Count);
            XObjectElement xName = new XObjectElement("polygonalRegions3D", typeof(ProfileSection));
            foreach (var newSection in _polygonalRegions)
            {
                Type newT = newSection.GetType();
                XObjectElement xSectionType = new XObjectElement("one_polygonal", newT);
                xName.Add(newSection.toXML(xSectionType, xDoc));
            }
            xData.Add(xName);

            // Missing points and vectors are filled in with zero values before writing, and this
            // also replaces the model's own null members, except the box, which stays null.
            if (_refPt2D == null)
            {
                _refPt2D = new devDept.Geometry.Point3D();
            }
            if (_refPt == null)
            {
                _refPt = new devDept.Geometry.Point3D();
            }
            // Because a null box is written as zeros, fromXML reads it back as a non-null box at
            // the origin and not as null.
            var boxMin = _boxMin;
            if (boxMin == null)
            {
                boxMin = new devDept.Geometry.Point3D();
            }
            var boxMax = _boxMax;
            if (boxMax == null)
            {
                boxMax = new devDept.Geometry.Point3D();
            }
            if (Up2D == null)
            {
                Up2D = new devDept.Geometry.Vector3D();
            }
            if (Up == null)
            {
                Up = new devDept.Geometry.Vector3D();
            }

            xData.Item("OuterType", OuterType.GetEnumFileLabel());
            xData.Item("_refPt2D.X", _refPt2D.X);
            xData.Item("_refPt2D.Y", _refPt2D.Y);
            xData.Item("_refPt2D.Z", _refPt2D.Z);
            xData.Item("_refPt.X", _refPt.X);
            xData.Item("_refPt.Y", _refPt.Y);
            xData.Item("_refPt.Z", _refPt.Z);
            xData.Item("_boxMin.X", boxMin.X);
            xData.Item("_boxMin.Y", boxMin.Y);
            xData.Item("_boxMin.Z", boxMin.Z);
            xData.Item("_boxMax.X", boxMax.X);
            xData.Item("_boxMax.Y", boxMax.Y);
            xData.Item("_boxMax.Z", boxMax.Z);
            xData.Item("Up2D.X", Up2D.X);
            xData.Item("Up2D.Y", Up2D.Y);
            xData.Item("Up2D.Z", Up2D.Z);
            xData.Item("Up.X", Up.X);
            xData.Item("Up.Y", Up.Y);
            xData.Item("Up.Z", Up.Z);

            // The initial orientation is written as its angle, its axis vector and its centre
            // point, the three values GetProfileTransformation passes to the rotation.
            xData.Item("InitialOrientation.Item1", InitialOrientation.Item1);
            xData.Item("InitialOrientation.Item2.X", InitialOrientation.Item2.X);
            xData.Item("InitialOrientation.Item2.Y", InitialOrientation.Item2.Y);
            xData.Item("InitialOrientation.Item2.Z", InitialOrientation.Item2.Z);
            xData.Item("InitialOrientation.Item3.X", InitialOrientation.Item3.X);
            xData.Item("InitialOrientation.Item3.Y", InitialOrientation.Item3.Y);
            xData.Item("InitialOrientation.Item3.Z", InitialOrientation.Item3.Z);

            // Only the trend and plunge of the custom direction are written, together with its two
            // points.
            xData.Item("CustomOrientation.Item1.DegTrend", CustomOrientation.Item1.DegTrend);
            xData.Item("CustomOrientation.Item1.DegPlunge", CustomOrientation.Item1.DegPlunge);
            xData.Item("CustomOrientation.Item2.X", CustomOrientation.Item2.X);
            xData.Item("CustomOrientation.Item2.Y", CustomOrientation.Item2.Y);
            xData.Item("CustomOrientation.Item2.Z", CustomOrientation.Item2.Z);
            xData.Item("CustomOrientation.Item3.X", CustomOrientation.Item3.X);
            xData.Item("CustomOrientation.Item3.Y", CustomOrientation.Item3.Y);
            xData.Item("CustomOrientation.Item3.Z", CustomOrientation.Item3.Z);

            xData.Item("_DefaultMaterialID", _DefaultMaterialID);

            // Entity IDs of the outer 2D curve, the top heading 2D curve and the inner 2D curves
            // are written under the tags "outer2d", "tophead2d" and "inner" + index, and fromXML
            // reattaches them with the same tags.
            XObjectElement xEntityDataIDs = new XObjectElement("EntityDataIDs", typeof(EntityID));
            EntityID xOuter2DID = (_outerCurve2D as devDept.Eyeshot.Entities.Entity)?.EntityData as EntityID;
            if (xOuter2DID != null)
            {
                XObjectElement xNextLevel = new XObjectElement("OuterCurve2DEntityID", typeof(EntityID));
                xEntityDataIDs.Add(xOuter2DID.toXML_(xNextLevel, xDoc, "outer2d"));
            }

            EntityID xTop2DID = (_topHeading2D as devDept.Eyeshot.Entities.Entity)?.EntityData as EntityID;
            if (xTop2DID != null)
            {
                XObjectElement xNextLevel = new XObjectElement("TopHeading2DEntityID", typeof(EntityID));
                xEntityDataIDs.Add(xTop2DID.toXML_(xNextLevel, xDoc, "tophead2d"));
            }

            // Inner IDs are written only if every inner 2D curve carries an EntityID. An empty
            // list passes this test and writes a count of zero.
            if (_innerCurves2D.All(c => c is devDept.Eyeshot.Entities.Entity && (c as devDept.Eyeshot.Entities.Entity).EntityData is EntityID))
            {
                List<EntityID> xInner2DIDs = _innerCurves2D.Select(c => ((c as devDept.Eyeshot.Entities.Entity).EntityData as EntityID)).ToList();
                XObjectElement xNextLevel = new XObjectElement("InnerCurves2DEntityID", typeof(EntityID));
                xNextLevel.Item("InnerCurves2DEntityIDCount", xInner2DIDs.Count);
                int count = 0;
                foreach (var id in xInner2DIDs)
                {
                    id.toXML_(xNextLevel, xDoc, "inner" + count);
                    count++;
                }
                xEntityDataIDs.Add(xNextLevel);
            }

            xData.Add(xEntityDataIDs);

            xData.Item("ProfileOrientationType", ProfileOrientation.GetEnumFileLabel());

            return xData;
        }

        /// <summary>
        /// The base data is read first because ID, which builds every ArbitraryData key, comes from
        /// it. A curve whose key is missing keeps its current value and is not set to null.
        /// </summary>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_outerCurve2D"))
            {
                _outerCurve2D = xDoc.ArbitraryData["<!Tunnel>" + ID + "_outerCurve2D"] as devDept.Eyeshot.Entities.ICurve;
            }
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_outerCurve"))
            {
                _outerCurve = xDoc.ArbitraryData["<!Tunnel>" + ID + "_outerCurve"] as devDept.Eyeshot.Entities.ICurve;
            }

            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_topHeading2D"))
            {
                _topHeading2D = xDoc.ArbitraryData["<!Tunnel>" + ID + "_topHeading2D"] as devDept.Eyeshot.Entities.ICurve;
            }
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_topHeading"))
            {
                _topHeading = xDoc.ArbitraryData["<!Tunnel>" + ID + "_topHeading"] as devDept.Eyeshot.Entities.ICurve;
            }

            // Both inner lists are restored from the same count. A missing key is skipped, so a
            // list can come out shorter than the count, and a count of zero leaves both current
            // lists in place.
            int num_internal_inner = xData.Item("_innerCurves.Count", 0);
            if (num_internal_inner > 0)
            {
                _innerCurves = new List<devDept.Eyeshot.Entities.ICurve>(num_internal_inner);
                for (int i = 0; i < num_internal_inner; i++)
                {
                    if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_innerCurves" + i))
                    {
                        var ce = xDoc.ArbitraryData["<!Tunnel>" + ID + "_innerCurves" + i] as devDept.Eyeshot.Entities.Entity;
                        _innerCurves.Add(ce as devDept.Eyeshot.Entities.ICurve);
                    }
                }
            }
            int num_inner = xData.Item("_innerCurves.Count", 0);
            if (num_inner > 0)
            {
                _innerCurves2D = new List<devDept.Eyeshot.Entities.ICurve>(num_inner);
                for (int i = 0; i < num_inner; i++)
                {
                    if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_innerCurves2D" + i))
                    {
                        var ce = xDoc.ArbitraryData["<!Tunnel>" + ID + "_innerCurves2D" + i] as devDept.Eyeshot.Entities.Entity;
                        _innerCurves2D.Add(ce as devDept.Eyeshot.Entities.ICurve);
                    }
                }
            }

            xData.Item("polygonalRegions2DCount", 0);
            // Loaded sections are appended to the current 2D list, which is not cleared here. Each
            // 2D section has its material resolved from the project by its stored ID.
            XObjectElement xPolygonalRegions2D = xData.ObjectElement("polygonalRegions2D");
            if (xPolygonalRegions2D != null)
            {
                IEnumerable<XObjectElement> xItems = xPolygonalRegions2D.ObjectElements();
                foreach (var childElement in xItems)
                {
                    var newSection = new ProfileSection();
                    newSection.fromXML(childElement, xDoc);
                    Aux.GetMaterialFromID(CADStagedProject, newSection.DefaultMaterialID, out MaterialProperty retFromID);
                    newSection.DefaultMaterial = retFromID;
                    _polygonalRegions2D.Add(newSection);
                }
            }

            xData.Item("polygonalRegions3DCount", 0);
            XObjectElement xPolygonalRegions3D = xData.ObjectElement("polygonalRegions3D");
            if (xPolygonalRegions3D != null)
            {
                IEnumerable<XObjectElement> xItems = xPolygonalRegions3D.ObjectElements();
                // The 3D sections are appended without a material lookup; their material is set
                // later by UpdateDefaultMaterialForRegion.
                foreach (var childElement in xItems)
                {
                    var newSection = new ProfileSection();
                    newSection.fromXML(childElement, xDoc);
                    _polygonalRegions.Add(newSection);
                }
            }

            // Every point and vector is replaced with a zero one before it is read, so any missing
            // coordinate key reads as zero and not as the previous value.
            _refPt2D = new devDept.Geometry.Point3D();
            _refPt = new devDept.Geometry.Point3D();
            _boxMin = new devDept.Geometry.Point3D();
            _boxMax = new devDept.Geometry.Point3D();
            Up2D = new devDept.Geometry.Vector3D();
            Up = new devDept.Geometry.Vector3D();

            // The current OuterType serves as the default label, so a file without this item keeps
            // the present type.
            string enumLabelOuter = xData.Item("OuterType", OuterType.GetEnumFileLabel());
            OuterType = (OuterCurveType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(OuterCurveType), enumLabelOuter);
            if (_refPt2D != null)
            {
                _refPt2D.X = xData.Item("_refPt2D.X", _refPt2D.X);
                _refPt2D.Y = xData.Item("_refPt2D.Y", _refPt2D.Y);
                _refPt2D.Z = xData.Item("_refPt2D.Z", _refPt2D.Z);
            }
            if (_refPt != null)
            {
                _refPt.X = xData.Item("_refPt.X", _refPt.X);
                _refPt.Y = xData.Item("_refPt.Y", _refPt.Y);
                _refPt.Z = xData.Item("_refPt.Z", _refPt.Z);
            }
            if (_boxMin != null)
            {
                _boxMin.X = xData.Item("_boxMin.X", _boxMin.X);
                _boxMin.Y = xData.Item("_boxMin.Y", _boxMin.Y);
                _boxMin.Z = xData.Item("_boxMin.Z", _boxMin.Z);
            }
            if (_boxMax != null)
            {
                _boxMax.X = xData.Item("_boxMax.X", _boxMax.X);
                _boxMax.Y = xData.Item("_boxMax.Y", _boxMax.Y);
                _boxMax.Z = xData.Item("_boxMax.Z", _boxMax.Z);
            }
            if (Up2D != null)
            {
                Up2D.X = xData.Item("Up2D.X", Up2D.X);
                Up2D.Y = xData.Item("Up2D.Y", Up2D.Y);
                Up2D.Z = xData.Item("Up2D.Z", Up2D.Z);
            }
            if (Up != null)
            {
                Up.X = xData.Item("Up.X", Up.X);
                Up.Y = xData.Item("Up.Y", Up.Y);
                Up.Z = xData.Item("Up.Z", Up.Z);
            }

            // A Tuple's items cannot be reassigned, so the axis and centre objects are updated in
            // place and a new tuple is built only to carry the read angle.
            double dTrend = xData.Item("InitialOrientation.Item1", InitialOrientation.Item1);
            InitialOrientation.Item2.X = xData.Item("InitialOrientation.Item2.X", InitialOrientation.Item2.X);
            InitialOrientation.Item2.Y = xData.Item("InitialOrientation.Item2.Y", InitialOrientation.Item2.Y);
            InitialOrientation.Item2.Z = xData.Item("InitialOrientation.Item2.Z", InitialOrientation.Item2.Z);
            InitialOrientation.Item3.X = xData.Item("InitialOrientation.Item3.X", InitialOrientation.Item3.X);
            InitialOrientation.Item3.Y = xData.Item("InitialOrientation.Item3.Y", InitialOrientation.Item3.Y);
            InitialOrientation.Item3.Z = xData.Item("InitialOrientation.Item3.Z", InitialOrientation.Item3.Z);
            InitialOrientation = new Tuple<double, devDept.Geometry.Vector3D, devDept.Geometry.Point3D>(dTrend, InitialOrientation.Item2, InitialOrientation.Item3);

            // The custom orientation's direction and points are changed in place on the existing
            // objects; the tuple itself is not replaced. Any other model sharing these objects
            // sees the change as well.
            CustomOrientation.Item1.DegTrend = xData.Item("CustomOrientation.Item1.DegTrend", CustomOrientation.Item1.DegTrend);
            CustomOrientation.Item1.DegPlunge = xData.Item("CustomOrientation.Item1.DegPlunge", CustomOrientation.Item1.DegPlunge);
            CustomOrientation.Item2.X = xData.Item("CustomOrientation.Item2.X", CustomOrientation.Item2.X);
            CustomOrientation.Item2.Y = xData.Item("CustomOrientation.Item2.Y", CustomOrientation.Item2.Y);
            CustomOrientation.Item2.Z = xData.Item("CustomOrientation.Item2.Z", CustomOrientation.Item2.Z);
            CustomOrientation.Item3.X = xData.Item("CustomOrientation.Item3.X", CustomOrientation.Item3.X);
            CustomOrientation.Item3.Y = xData.Item("CustomOrientation.Item3.Y", CustomOrientation.Item3.Y);
            CustomOrientation.Item3.Z = xData.Item("CustomOrientation.Item3.Z", CustomOrientation.Item3.Z);

            _DefaultMaterialID = xData.Item("_DefaultMaterialID", _DefaultMaterialID);

            // The material is resolved only after both section lists are loaded, because
            // UpdateDefaultMaterialForRegion pushes it into every section already in those lists.
            Aux.GetMaterialFromID(CADStagedProject, _DefaultMaterialID, out MaterialProperty ret);
            DefaultMaterial = ret;
            UpdateDefaultMaterialForRegion(DefaultMaterial);

            // IDs are reattached after the curves are restored because they are set on the
            // EntityData of the loaded entities, replacing whatever data the stored clones
            // carried.
            XObjectElement xEntityDataIDs = xData.ObjectElement("EntityDataIDs");
            if (xEntityDataIDs != null)
            {
                XObjectElement xOuter2DID = xEntityDataIDs.ObjectElement("OuterCurve2DEntityID");
                if (xOuter2DID != null)
                {
                    EntityID nextLevel = new EntityID();
                    nextLevel.fromXML_(xOuter2DID, xDoc, "outer2d");
                    if (_outerCurve2D is devDept.Eyeshot.Entities.Entity)
                    {
                        (_outerCurve2D as devDept.Eyeshot.Entities.Entity).EntityData = nextLevel;
                    }
                }

                XObjectElement xTop2DID = xEntityDataIDs.ObjectElement("TopHeading2DEntityID");
                if (xTop2DID != null)
                {
                    EntityID nextLevel = new EntityID();
                    nextLevel.fromXML_(xTop2DID, xDoc, "tophead2d");
                    if (_topHeading2D is devDept.Eyeshot.Entities.Entity)
                    {
                        (_topHeading2D as devDept.Eyeshot.Entities.Entity).EntityData = nextLevel;
                    }
                }

                XObjectElement xInner2DIDs = xEntityDataIDs.ObjectElement("InnerCurves2DEntityID");
                if (xInner2DIDs != null)
                {
                    int _inner2DCountInt = xInner2DIDs.Item("InnerCurves2DEntityIDCount", 0);
                    // IDs are attached by index only when the loaded list is at least as long as
                    // the stored ID count. The indexer below relies on every index up to that count
                    // being present in _innerCurves2D.
                    if (_innerCurves2D != null && _innerCurves2D.Count() >= _inner2DCountInt)
                    {
                        for (int i = 0; i < _inner2DCountInt; i++)
                        {
                            EntityID nextLevel = new EntityID();
                            nextLevel.fromXML_(xInner2DIDs, xDoc, "inner" + i);
                            (_innerCurves2D[i] as devDept.Eyeshot.Entities.Entity).EntityData = nextLevel;
                        }
                    }
                }
            }

            string enumLabel = xData.Item("ProfileOrientationType", ProfileOrientation.GetEnumFileLabel());
            ProfileOrientation = (ProfileOrientationType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(ProfileOrientationType), enumLabel);
        }

        /// <summary>
        /// Set by InitializeWithProfileDefinition, UpdateProfileDefinition and copyProperties, and
        /// cleared by Initialize. It is null for curve-defined profiles, where ProfileName then
        /// returns an empty string.
        /// </summary>
        public TunnelProfileDefinition _profiler { get; private set; }
        public OuterCurveType OuterType { get; private set; }

        public HintModel ErrorHints { get; set; } = new HintModel();

        /// <summary>
        /// Any change through this setter rebuilds the 3D copy and moves the 2D reference point to
        /// a centroid inside the curve. It also clears both section lists and the box. It sets no
        /// entity ID and does not reverse the curve as UpdateProfileCurves does.
        /// </summary>
        public devDept.Eyeshot.Entities.ICurve OuterCurve2D
        {
            get
            {
                return _outerCurve2D;
            }
            private set
            {
                if (_outerCurve2D != value)
                {
                    _outerCurve2D = value;
                    _outerCurve = ApplyProfileTransformation((_outerCurve2D as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity) as devDept.Eyeshot.Entities.ICurve;
                    var c2d = Aux.TryGetCentroidInside(_outerCurve2D);
                    UpdateCentre2D(c2d.X, c2d.Y);
                    _polygonalRegions2D.Clear();
                    _polygonalRegions.Clear();
                    _boxMin = null;
                    _boxMax = null;
                }
            }
        }

        /// <summary>
        /// Setting a new top heading rebuilds its 3D copy and discards the sections and box; the
        /// reference point is left alone.
        /// </summary>
        public devDept.Eyeshot.Entities.ICurve TopHeading2D
        {
            get
            {
                return _topHeading2D;
            }
            private set
            {
                if (_topHeading2D != value)
                {
                    _topHeading2D = value;
                    _topHeading = ApplyProfileTransformation((_topHeading2D as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity) as devDept.Eyeshot.Entities.ICurve;
                    _polygonalRegions2D.Clear();
                    _polygonalRegions.Clear();
                    _boxMin = null;
                    _boxMax = null;
                }
            }
        }

        public IReadOnlyList<devDept.Eyeshot.Entities.ICurve> InnerCurves2D
        {
            get
            {
                return _innerCurves2D.AsReadOnly();
            }
        }

        /// <summary>
        /// This setter assigns the 3D curve alone and does not touch the 2D curve or any derived
        /// data.
        /// </summary>
        public devDept.Eyeshot.Entities.ICurve OuterCurve
        {
            get
            {
                return _outerCurve;
            }
            private set
            {
                if (_outerCurve != value)
                {
                    _outerCurve = value;
                }
            }
        }

        public devDept.Eyeshot.Entities.ICurve TopHeading
        {
            get
            {
                return _topHeading;
            }
            private set
            {
                if (_topHeading != value)
                {
                    _topHeading = value;
                }
            }
        }

        public IReadOnlyList<devDept.Eyeshot.Entities.ICurve> InnerCurves
        {
            get
            {
                return _innerCurves.AsReadOnly();
            }
        }

        /// <summary>
        /// InitialOrientation holds an angle, an axis and a centre for a rotation.
        /// CustomOrientation holds a direction and two points passed to
        /// Geometer.GetEntityOrientation. Together they define the transformation from 2D to 3D.
        /// </summary>
        public Tuple<double, devDept.Geometry.Vector3D, devDept.Geometry.Point3D> InitialOrientation { get; private set; }
        public Tuple<LinearDirection, devDept.Geometry.Point3D, devDept.Geometry.Point3D> CustomOrientation { get; private set; }

        public IReadOnlyList<ProfileSection> PolygonalRegions2D
        {
            get
            {
                return _polygonalRegions2D.AsReadOnly();
            }
        }

        public IReadOnlyList<ProfileSection> PolygonalRegions
        {
            get
            {
                return _polygonalRegions.AsReadOnly();
            }
        }

        /// <summary>
        /// The list order is outer, top heading, then inner curves, and CreateMaterialRegions
        /// triangulates exactly this list.
        /// </summary>
        public IReadOnlyList<devDept.Eyeshot.Entities.ICurve> GetAllCurves2D()
        {
            List<devDept.Eyeshot.Entities.ICurve> retrList = new List<devDept.Eyeshot.Entities.ICurve>();
            if (OuterCurve2D != null)
            {
                retrList.Add(OuterCurve2D);
            }
            if (TopHeading2D != null)
            {
                retrList.Add(TopHeading2D);
            }
            retrList.AddRange(InnerCurves2D);
            return retrList;
        }

        /// <summary>
        /// Same order as GetAllCurves2D, built from the transformed 3D copies.
        /// </summary>
        public IReadOnlyList<devDept.Eyeshot.Entities.ICurve> GetAllCurves()
        {
            List<devDept.Eyeshot.Entities.ICurve> retrList = new List<devDept.Eyeshot.Entities.ICurve>();
            if (OuterCurve != null)
            {
                retrList.Add(OuterCurve);
            }
            if (TopHeading != null)
            {
                retrList.Add(TopHeading);
            }
            retrList.AddRange(InnerCurves);
            return retrList;
        }

        public devDept.Geometry.Point3D ReferencePt2D
        {
            get
            {
                return _refPt2D;
            }
            private set
            {
                if (_refPt2D != value)
                {
                    _refPt2D = value;
                }
            }
        }

        public devDept.Geometry.Point3D ReferencePt
        {
            get
            {
                return _refPt;
            }
        }

        public devDept.Geometry.Point3D BoxMin
        {
            get
            {
                return _boxMin;
            }
        }

        public devDept.Geometry.Point3D BoxMax
        {
            get
            {
                return _boxMax;
            }
        }

        public string ProfileName
        {
            get
            {
                string retrName = "";
                if (_profiler != null)
                {
                    retrName += _profiler.Profile.Parameters.Name;
                }
                return retrName;
            }
        }

        public devDept.Geometry.Vector3D Up2D { get; private set; }
        public devDept.Geometry.Vector3D Up { get; private set; }

        /// <summary>
        /// Returns the centre of the outer curve's bounding box, regenerating the entity first when
        /// its box has not been computed. For a box from (-5,0,0) to (5,8,0) this gives (0,4,0).
        /// </summary>
        public devDept.Geometry.Point3D Outer2DCenter
        {
            get
            {
                if (OuterCurve2D == null)
                {
                    return null;
                }
                var e = (OuterCurve2D as devDept.Eyeshot.Entities.Entity);
                if (e.BoxMax == null)
                {
                    e.Regen(0.0);
                }
                return (e.BoxMax + e.BoxMin) / 2.0;
            }
        }

        /// <summary>
        /// Same rule as Outer2DCenter, applied to the transformed 3D outer curve.
        /// </summary>
        public devDept.Geometry.Point3D OuterCenter
        {
            get
            {
                if (OuterCurve == null)
                {
                    return null;
                }
                var e = (OuterCurve as devDept.Eyeshot.Entities.Entity);
                if (e.BoxMax == null)
                {
                    e.Regen(0.0);
                }
                return (e.BoxMax + e.BoxMin) / 2.0;
            }
        }

        private MaterialProperty _DefaultMaterial;
        /// <summary>
        /// The setter keeps _DefaultMaterialID in step with the material, so assigning null also
        /// sets the ID to null.
        /// </summary>
        public MaterialProperty DefaultMaterial
        {
            get
            {
                return _DefaultMaterial;
            }
            set
            {
                _DefaultMaterial = value;
                _DefaultMaterialID = _DefaultMaterial?.ID;
            }
        }

        public string DefaultRegionName { get; set; }
        public ProfileOrientationType ProfileOrientation { get; set; }

        /// <summary>
        /// Builds a plane through ReferencePt with Up as its normal, using clones so the plane
        /// shares no objects with the model. ReferencePt must already be set, which
        /// UpdateProfileCurves and UpdateCentre2D do.
        /// </summary>
        public devDept.Geometry.Plane GetOrthogonalPlane()
        {
            devDept.Geometry.Vector3D up = Up.Clone() as devDept.Geometry.Vector3D;
            return new devDept.Geometry.Plane(ReferencePt.Clone() as devDept.Geometry.Point3D, up);
        }

        /// <summary>
        /// Returns null without a 3D outer entity or an Up vector. Otherwise m1 from the extrusion
        /// direction is the normal of a helper plane. The cross product of Up with that normal
        /// gives the right direction, which is normalized and chopped. The result is a plane
        /// through ReferencePt spanned by the right direction and Up.
        /// </summary>
        public devDept.Geometry.Plane GetProfilePlane()
        {
            if (OuterCurve is null || !(OuterCurve is devDept.Eyeshot.Entities.Entity) || (Up is null))
            {
                return null;
            }
            Aux.GetInitialExtrusionDirection(CustomOrientation, OuterCurve as devDept.Eyeshot.Entities.Entity, out devDept.Geometry.Vector3D m1, out devDept.Geometry.Vector3D m2);
            var center = ReferencePt.Clone() as devDept.Geometry.Point3D;
            var Z = Up.Clone() as devDept.Geometry.Vector3D;
            devDept.Geometry.Plane orthogonalPlane = new devDept.Geometry.Plane(center, m1);
            var rightDir = devDept.Geometry.Vector3D.Cross(Z, orthogonalPlane.AxisZ);
            rightDir.Normalize();
            rightDir = Aux.Chop(rightDir);
            return new devDept.Geometry.Plane(center, rightDir, Z);
        }

        /// <summary>
        /// Inner curves start as an empty list. OuterType is set to PROFILER only after the call,
        /// because InitializeWithProfileCurves sets it to CURVE.
        /// </summary>
        public bool InitializeWithProfileDefinition(TunnelProfileDefinition profile, devDept.Geometry.Point3D ctr)
        {
            bool retr = InitializeWithProfileCurves(
                         profile.OuterCurve2D,
                         profile.TopHeading2D,
                         new List<devDept.Eyeshot.Entities.ICurve>(),
                         ctr,
                         profile.InitialOrientation,
                         profile.CustomOrientation
                );
            OuterType = OuterCurveType.PROFILER;

            _profiler = profile;
            return retr;
        }

        /// <summary>
        /// Initialize wipes all earlier state, including resetting Up2D to the Y axis. The
        /// orientations are then assigned before UpdateProfileCurves, because every 3D copy is made
        /// from them at that call.
        /// </summary>
        public bool InitializeWithProfileCurves(
            devDept.Eyeshot.Entities.ICurve outer2D,
            devDept.Eyeshot.Entities.ICurve top2D,
            IList<devDept.Eyeshot.Entities.ICurve> curves2D,
            devDept.Geometry.Point3D centre2D,
            Tuple<double, devDept.Geometry.Vector3D, devDept.Geometry.Point3D> init_orientation,
            Tuple<LinearDirection, devDept.Geometry.Point3D, devDept.Geometry.Point3D> custom_orientation)
        {
            Initialize();

            InitialOrientation = init_orientation;
            CustomOrientation = custom_orientation;

            OuterType = OuterCurveType.CURVE;

            return UpdateProfileCurves(outer2D, centre2D, top2D, curves2D);
        }

        /// <summary>
        /// The current inner curves are passed as a new list. UpdateInnerCurves2D clears
        /// _innerCurves2D before adding the given curves, so passing the field itself would leave
        /// it empty.
        /// </summary>
        public bool UpdateProfileDefinition(TunnelProfileDefinition profile, devDept.Geometry.Point3D ctr)
        {
            InitialOrientation = profile.InitialOrientation;
            CustomOrientation = profile.CustomOrientation;
            bool retr = UpdateProfileCurves(
                         profile.OuterCurve2D,
                         ctr,
                         profile.TopHeading2D,
                         new List<devDept.Eyeshot.Entities.ICurve>(_innerCurves2D));
            OuterType = OuterCurveType.PROFILER;

            _profiler = profile;
            return retr;
        }

        public bool UpdateOuterProfile(
            devDept.Eyeshot.Entities.ICurve outer2D,
            devDept.Geometry.Point3D centre2D,
            Tuple<double, devDept.Geometry.Vector3D, devDept.Geometry.Point3D> init_orientation,
            Tuple<LinearDirection, devDept.Geometry.Point3D, devDept.Geometry.Point3D> custom_orientation)
        {
            InitialOrientation = init_orientation;
            CustomOrientation = custom_orientation;

            // If the new outer curve was one of the inner curves, it is removed first so it is not
            // kept twice. The top heading argument is null, so any top heading is dropped.
            _innerCurves2D.Remove(outer2D);
            bool retr = UpdateProfileCurves(outer2D, centre2D, null, new List<devDept.Eyeshot.Entities.ICurve>(_innerCurves2D));
            OuterType = OuterCurveType.CURVE;

            return retr;
        }

        /// <summary>
        /// Stores whichever curves are given, rebuilds their 3D copies and returns whether anything
        /// changed. On a change it also discards sections and box and recomputes Up and the
        /// reference points. A given outer curve always clears the top heading first. A null top2D
        /// clears it too, so omitting top2D drops any top heading even though nothing changed.
        /// </summary>
        public bool UpdateProfileCurves(
           devDept.Eyeshot.Entities.ICurve outer2D,
           devDept.Geometry.Point3D centre2D,
           devDept.Eyeshot.Entities.ICurve top2D = null,
           IList<devDept.Eyeshot.Entities.ICurve> curves2D = null)
        {
            bool somethingChanged = false;
            if (outer2D != null)
            {
                var o_region = new devDept.Eyeshot.Entities.Region(outer2D);
                // The curve passed in is reversed in place when its region normal points toward
                // +Z, so a stored outer curve always has the winding whose normal does not point
                // along +Z.
                if (devDept.Geometry.Vector3D.Dot(o_region.Plane.AxisZ, devDept.Geometry.Vector3D.AxisZ) > 0)
                {
                    outer2D.Reverse();
                }
                // The 2D curve takes its colour and line weight from its layer, and the 3D copy
                // below copies these settings from it.
                _outerCurve2D = outer2D;
                (_outerCurve2D as devDept.Eyeshot.Entities.Entity).ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                (_outerCurve2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                TrySetEntityID(_outerCurve2D);
                _outerCurve = ApplyProfileTransformation((_outerCurve2D as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity) as devDept.Eyeshot.Entities.ICurve;
                (_outerCurve as devDept.Eyeshot.Entities.Entity).Color = (_outerCurve2D as devDept.Eyeshot.Entities.Entity).Color;
                (_outerCurve as devDept.Eyeshot.Entities.Entity).ColorMethod = (_outerCurve2D as devDept.Eyeshot.Entities.Entity).ColorMethod;
                (_outerCurve as devDept.Eyeshot.Entities.Entity).LineWeight = (_outerCurve2D as devDept.Eyeshot.Entities.Entity).LineWeight;
                (_outerCurve as devDept.Eyeshot.Entities.Entity).LineWeightMethod = (_outerCurve2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod;
                _topHeading2D = null;
                _topHeading = null;
                somethingChanged = true;
            }
            if (top2D != null)
            {
                _topHeading2D = top2D;
                (_topHeading2D as devDept.Eyeshot.Entities.Entity).ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                TrySetEntityID(_topHeading2D);
                _topHeading = ApplyProfileTransformation((_topHeading2D as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity) as devDept.Eyeshot.Entities.ICurve;
                (_topHeading as devDept.Eyeshot.Entities.Entity).Color = (_topHeading2D as devDept.Eyeshot.Entities.Entity).Color;
                (_topHeading as devDept.Eyeshot.Entities.Entity).ColorMethod = (_topHeading2D as devDept.Eyeshot.Entities.Entity).ColorMethod;
                (_topHeading as devDept.Eyeshot.Entities.Entity).LineWeight = (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeight;
                (_topHeading as devDept.Eyeshot.Entities.Entity).LineWeightMethod = (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod;
                somethingChanged = true;
            }
            else
            {
                _topHeading = null;
                _topHeading2D = null;
            }
            // A null list leaves the inner curves untouched, while an empty list clears them and
            // still counts as a change.
            if (curves2D != null)
            {
                UpdateInnerCurves2D(curves2D);
                somethingChanged = true;
            }
            if (somethingChanged)
            {
                _polygonalRegions2D.Clear();
                _polygonalRegions.Clear();
                _boxMin = null;
                _boxMax = null;
                // Up is the transformed direction of Up2D. Both ends of a line from the origin to
                // Up2D's tip are transformed, so a translation in the transformation cancels out,
                // and the result is normalized and chopped.
                var dir = ApplyProfileTransformation(new devDept.Eyeshot.Entities.Line(devDept.Geometry.Point3D.Origin, new devDept.Geometry.Point3D(Up2D.X, Up2D.Y, Up2D.Z))) as devDept.Eyeshot.Entities.Line;
                Up = new devDept.Geometry.Vector3D(dir.StartPoint, dir.EndPoint);
                Up.Normalize();
                Up = Aux.Chop(Up);
                // With a null centre the old 2D and 3D reference points are kept as they were.
                if (!(centre2D is null))
                {
                    _refPt2D = centre2D.Clone() as devDept.Geometry.Point3D;
                    var point = ApplyProfileTransformation(new devDept.Eyeshot.Entities.Point(centre2D.X, centre2D.Y, centre2D.Z)) as devDept.Eyeshot.Entities.Point;
                    _refPt = point.StartPoint.Clone() as devDept.Geometry.Point3D;
                }
            }

            return somethingChanged;
        }

        /// <summary>
        /// Replaces only the top heading. A null argument clears the heading but returns false, and
        /// in that case the sections and box are kept.
        /// </summary>
        public bool UpdateTopHeadingCurve(devDept.Eyeshot.Entities.ICurve top2D)
        {
            bool somethingChanged = false;
            if (top2D != null)
            {
                _topHeading2D = top2D;
                (_topHeading2D as devDept.Eyeshot.Entities.Entity).ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                TrySetEntityID(_topHeading2D);
                _topHeading = ApplyProfileTransformation((_topHeading2D as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity) as devDept.Eyeshot.Entities.ICurve;
                (_topHeading as devDept.Eyeshot.Entities.Entity).Color = (_topHeading2D as devDept.Eyeshot.Entities.Entity).Color;
                (_topHeading as devDept.Eyeshot.Entities.Entity).ColorMethod = (_topHeading2D as devDept.Eyeshot.Entities.Entity).ColorMethod;
                (_topHeading as devDept.Eyeshot.Entities.Entity).LineWeight = (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeight;
                (_topHeading as devDept.Eyeshot.Entities.Entity).LineWeightMethod = (_topHeading2D as devDept.Eyeshot.Entities.Entity).LineWeightMethod;
                somethingChanged = true;
            }
            else
            {
                _topHeading = null;
                _topHeading2D = null;
            }
            if (somethingChanged)
            {
                _polygonalRegions2D.Clear();
                _polygonalRegions.Clear();
                _boxMin = null;
                _boxMax = null;
            }

            return somethingChanged;
        }

        /// <summary>
        /// A null list changes nothing and returns false; otherwise the inner curves are replaced
        /// and true is returned.
        /// </summary>
        public bool UpdateInnerCurves(IList<devDept.Eyeshot.Entities.ICurve> curves2D)
        {
            bool somethingChanged = false;
            if (curves2D != null)
            {
                UpdateInnerCurves2D(curves2D);
                somethingChanged = true;
            }
            if (somethingChanged)
            {
                _polygonalRegions2D.Clear();
                _polygonalRegions.Clear();
                _boxMin = null;
                _boxMax = null;
            }
            return somethingChanged;
        }

        /// <summary>
        /// IDs are set on the given curves before they are stored. Then the 2D list is replaced and
        /// each curve is cloned, transformed and stored in the 3D list. The argument must not be
        /// _innerCurves2D itself, which is cleared before the copy.
        /// </summary>
        private void UpdateInnerCurves2D(IList<devDept.Eyeshot.Entities.ICurve> curves2D)
        {
            foreach (devDept.Eyeshot.Entities.ICurve c in curves2D)
            {
                TrySetEntityID(c);
            }

            _innerCurves2D.Clear();
            _innerCurves2D.AddRange(curves2D);

            List<devDept.Eyeshot.Entities.ICurve> temp_inner = new List<devDept.Eyeshot.Entities.ICurve>(curves2D.Count);
            foreach (var c in curves2D)
            {
                var newT = (c as devDept.Eyeshot.Entities.Entity).Clone() as devDept.Eyeshot.Entities.Entity;
                devDept.Eyeshot.Entities.ICurve cNew = ApplyProfileTransformation(newT) as devDept.Eyeshot.Entities.ICurve;
                temp_inner.Add(cNew);
            }
            _innerCurves.Clear();
            _innerCurves.AddRange(temp_inner);

            _polygonalRegions2D.Clear();
            _polygonalRegions.Clear();
            _boxMin = null;
            _boxMax = null;
        }

        /// <summary>
        /// The custom direction and its second point are replaced while the first point is kept.
        /// All current 2D curves are then re-applied so the 3D copies, Up and ReferencePt follow
        /// the new orientation. A stored outer curve already has its final winding, so it is not
        /// reversed again.
        /// </summary>
        public bool UpdateCustomOrientation(LinearDirection ldir, devDept.Geometry.Point3D pt)
        {
            CustomOrientation = new Tuple<LinearDirection, devDept.Geometry.Point3D, devDept.Geometry.Point3D>(ldir, CustomOrientation.Item2, pt);
            return UpdateProfileCurves(_outerCurve2D, _refPt2D, _topHeading2D, new List<devDept.Eyeshot.Entities.ICurve>(_innerCurves2D));
        }

        /// <summary>
        /// Returns false with no message when there is no outer curve. All 2D curves go to the
        /// triangulation as one group. Each resulting mesh becomes a 2D section, and a transformed
        /// copy becomes a 3D section. ErrorHints is cleared only after a successful triangulation.
        /// </summary>
        public bool CreateMaterialRegions(out string errmsg)
        {
            errmsg = string.Empty;
            try
            {
                if (_outerCurve2D is null)
                {
                    return false;
                }

                IReadOnlyList<devDept.Eyeshot.Entities.ICurve> all_curves = GetAllCurves2D();
                var curves2triangulate = new List<IList<devDept.Eyeshot.Entities.ICurve>>();
                curves2triangulate.Add(all_curves.ToList());
                IList<devDept.Eyeshot.Entities.Mesh> regionsS = new List<devDept.Eyeshot.Entities.Mesh>();
                var triangulation = new Triangulation(curves2triangulate);
                if (triangulation.Mesh(out string msgErr))
                {
                    regionsS = triangulation.PolygonalRegions;
                    ErrorHints.Clear();
                }
                else
                {
                    errmsg = msgErr;
                    ErrorHints.Msg = "There seems to be poorly defined contour interactions." + Environment.NewLine + "Please try to simplify the geometry.";
                    // On a failed triangulation the hint label is placed at the 2D reference point
                    // when one exists.
                    if (ReferencePt2D != null)
                    {
                        var pt = ReferencePt2D;
                        ErrorHints.Labels.Add(new devDept.Eyeshot.Labels.LeaderAndText(pt, "Please simplify geometry in order to proceed.", Aux.LabelFont, Color.Red, 15, 15));
                    }
                    return false;
                }

                // 2D sections get the outer region's normal, while 3D sections get the extrusion
                // direction m1 from the custom orientation.
                var outerNorm = new devDept.Eyeshot.Entities.Region(OuterCurve2D).Plane.AxisZ;
                Aux.GetInitialExtrusionDirection(CustomOrientation, (OuterCurve as devDept.Eyeshot.Entities.Entity), out devDept.Geometry.Vector3D m1, out devDept.Geometry.Vector3D m2);
                _polygonalRegions2D = new List<ProfileSection>(regionsS.Count);
                for (int i = 0; i < regionsS.Count(); i++)
                {
                    var regionName = DefaultRegionName + " " + i;
                    var msh = regionsS[i];
                    // A non-manifold mesh stops the whole build. The sections added so far stay in
                    // the 2D list, and the 3D list keeps its earlier contents.
                    if (IsNonManifold(msh))
                    {
                        errmsg = "Non manifold polygon. You can add geometry to decompose non-manifold polygon into manifold parts.";
                        return false;
                    }
                    _polygonalRegions2D.Add(new ProfileSection(regionName, msh, DefaultMaterial, outerNorm));
                }

                foreach (var c in GetAllCurves())
                {
                    Aux.RegenCurve(c as devDept.Eyeshot.Entities.Entity);
                }

                // The 3D box is the running minimum and maximum over the 3D sections. Boxes
                // (0,0,0)-(2,1,0) and (-1,0,0)-(1,3,0) give BoxMin (-1,0,0) and BoxMax (2,3,0). A
                // mesh without a box has it computed first.
                _polygonalRegions = new List<ProfileSection>(regionsS.Count);
                foreach (var p in PolygonalRegions2D)
                {
                    var mTrans = ApplyProfileTransformation(p.Msh.Clone() as devDept.Eyeshot.Entities.Mesh) as devDept.Eyeshot.Entities.Mesh;
                    if (!(mTrans is null))
                    {
                        _polygonalRegions.Add(new ProfileSection(p.Name, mTrans, DefaultMaterial, m1));

                        if (mTrans.BoxMin == null || mTrans.BoxMax == null)
                        {
                            mTrans.UpdateBoundingBox(null);
                        }

                        if (_boxMin == null)
                        {
                            _boxMin = new devDept.Geometry.Point3D(mTrans.BoxMin.X, mTrans.BoxMin.Y, mTrans.BoxMin.Z);
                        }
                        else
                        {
                            _boxMin.X = Math.Min(_boxMin.X, mTrans.BoxMin.X);
                            _boxMin.Y = Math.Min(_boxMin.Y, mTrans.BoxMin.Y);
                            _boxMin.Z = Math.Min(_boxMin.Z, mTrans.BoxMin.Z);
                        }
                        if (_boxMax == null)
                        {
                            _boxMax = new devDept.Geometry.Point3D(mTrans.BoxMax.X, mTrans.BoxMax.Y, mTrans.BoxMax.Z);
                        }
                        else
                        {
                            _boxMax.X = Math.Max(_boxMax.X, mTrans.BoxMax.X);
                            _boxMax.Y = Math.Max(_boxMax.Y, mTrans.BoxMax.Y);
                            _boxMax.Z = Math.Max(_boxMax.Z, mTrans.BoxMax.Z);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is turned into a false result with its message in errmsg.
                errmsg = "TODO JDOE: " + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the material on every 2D and 3D section and always returns true. DefaultMaterial
        /// itself is not changed.
        /// </summary>
        public bool UpdateDefaultMaterialForRegion(MaterialProperty m)
        {
            foreach (var ps in _polygonalRegions2D)
            {
                ps.SetDefaultMaterial(m);
            }
            foreach (var ps in _polygonalRegions)
            {
                ps.SetDefaultMaterial(m);
            }
            return true;
        }

        /// <summary>
        /// The 2D reference point is placed at z = 0. Its transformed position becomes ReferencePt,
        /// so the orientations must be set before this call.
        /// </summary>
        public void UpdateCentre2D(double x, double y)
        {
            _refPt2D = new devDept.Geometry.Point3D(x, y, 0);
            if (_refPt2D is null)
            {
                _refPt = null;
                return;
            }
            var point = ApplyProfileTransformation(new devDept.Eyeshot.Entities.Point(_refPt2D.X, _refPt2D.Y, _refPt2D.Z)) as devDept.Eyeshot.Entities.Point;
            _refPt = point.Position.Clone() as devDept.Geometry.Point3D;
        }

        /// <summary>
        /// Returns the outer 2D entity's box size, or a zero size when there is no outer curve or
        /// no 2D reference point.
        /// </summary>
        public devDept.Geometry.Size3D GetProfileSize()
        {
            if (!(OuterCurve2D is null) && (OuterCurve2D as devDept.Eyeshot.Entities.Entity) is devDept.Eyeshot.Entities.Entity cr && !(ReferencePt2D is null))
            {
                return cr.BoxSize;
            }
            return new devDept.Geometry.Size3D(0, 0, 0);
        }

        /// <summary>
        /// Takes the XY bounding rectangle of the outer curve's vertices and returns the larger
        /// horizontal distance from the reference x to either side. Vertices spanning x from -4 to
        /// 6 with reference x 0 give max(4, 6) = 6. Without an outer curve or reference point it
        /// returns 0.
        /// </summary>
        public double GetNominalRoundingRadius()
        {
            if (!(OuterCurve2D is null) && (OuterCurve2D as devDept.Eyeshot.Entities.Entity) is devDept.Eyeshot.Entities.Entity cr && !(ReferencePt2D is null))
            {
                List<devDept.Geometry.Point2D> pnt = new List<devDept.Geometry.Point2D>(cr.Vertices.Count());
                foreach (var v in cr.Vertices)
                {
                    pnt.Add(new devDept.Geometry.Point2D(v.X, v.Y));
                }
                devDept.Geometry.Utility.BoundingRect(pnt, out devDept.Geometry.Point2D min, out devDept.Geometry.Point2D max);
                var xcenter = ReferencePt2D.X;
                return Math.Max(Math.Abs(xcenter - min.X), Math.Abs(max.X - xcenter));
            }
            return 0.0;
        }

        /// <summary>
        /// The size of the smallest feature of the profile: the shortest edge estimate over all its
        /// 2D curves. Smaller tolerances resolve every feature of the profile.
        /// </summary>
        public double MinGap
        {
            get { return Tooler.AuxICurve.MinEdgeLengthEstimate(GetAllCurves2D().ToList()); }
        }

        /// <summary>
        /// A source of another type is ignored. The geometry is rebuilt through
        /// InitializeWithProfileCurves, which resets all state. For that reason everything copied
        /// after it must follow that call, or the reset would wipe it.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is ProfileGeometryModel))
            {
                return;
            }

            base.copyProperties(other);

            var temp = other as ProfileGeometryModel;

            if (!(temp.OuterCurve2D is null))
            {
                // Outer and top heading are rebuilt as new composite curves from their segments.
                // Each takes the source's entity ID as a copy, or a fresh one if the source has
                // none.
                var outer = new devDept.Eyeshot.Entities.CompositeCurve(temp.OuterCurve2D.GetIndividualCurves());
                TrySetEntityID(outer, temp.OuterCurve2D);

                var top = temp.TopHeading2D is null ? null : new devDept.Eyeshot.Entities.CompositeCurve(temp.TopHeading2D.GetIndividualCurves());
                TrySetEntityID(top, temp.TopHeading2D);

                IList<devDept.Eyeshot.Entities.ICurve> oldCurves2D = null;
                if (!(temp.InnerCurves2D is null))
                {
                    oldCurves2D = new List<devDept.Eyeshot.Entities.ICurve>(temp.InnerCurves2D.Count);
                    foreach (var oldc in temp.InnerCurves2D)
                    {
                        // Each inner curve is cloned by its concrete type and keeps a copy of the
                        // source's entity ID. A curve of any type not listed here is left out of
                        // the copy.
                        devDept.Eyeshot.Entities.Entity newC = null;
                        if (oldc is devDept.Eyeshot.Entities.Line)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.Line).Clone() as devDept.Eyeshot.Entities.Line;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.LinearPath)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.LinearPath).Clone() as devDept.Eyeshot.Entities.LinearPath;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.Curve)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.Curve).Clone() as devDept.Eyeshot.Entities.Curve;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.CompositeCurve)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.CompositeCurve).Clone() as devDept.Eyeshot.Entities.CompositeCurve;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.Arc)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.Arc).Clone() as devDept.Eyeshot.Entities.Arc;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.EllipticalArc)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.EllipticalArc).Clone() as devDept.Eyeshot.Entities.EllipticalArc;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.Circle)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.Circle).Clone() as devDept.Eyeshot.Entities.Circle;
                        }
                        else if (oldc is devDept.Eyeshot.Entities.Ellipse)
                        {
                            newC = (oldc as devDept.Eyeshot.Entities.Ellipse).Clone() as devDept.Eyeshot.Entities.Ellipse;
                        }

                        if (!(newC is null))
                        {
                            var newc = newC as devDept.Eyeshot.Entities.ICurve;
                            if (!(newc is null))
                            {
                                TrySetEntityID(newc, oldc);
                                oldCurves2D.Add(newc);
                            }
                        }
                    }
                }

                var tmpCenter = new devDept.Geometry.Point3D();
                if (temp._refPt2D != null)
                {
                    tmpCenter = temp._refPt2D.Clone() as devDept.Geometry.Point3D;
                }

                // Tuple.Create copies references, so the orientation vectors, points and direction
                // are shared with the source model and not duplicated.
                var tmpOri = Tuple.Create(temp.InitialOrientation.Item1, temp.InitialOrientation.Item2, temp.InitialOrientation.Item3);
                var tmpCust = Tuple.Create(temp.CustomOrientation.Item1, temp.CustomOrientation.Item2, temp.CustomOrientation.Item3);

                InitializeWithProfileCurves(outer, top, oldCurves2D, tmpCenter, tmpOri, tmpCust);
            }

            // The profile definition is copied after the rebuild because Initialize set _profiler
            // to null. OuterType is restored for the same reason, since the rebuild set it to
            // CURVE.
            if (!(temp._profiler is null))
            {
                _profiler = new TunnelProfileDefinition(temp._profiler);
            }

            OuterType = temp.OuterType;

            // The rebuild discarded the sections, so they are replaced with copies of the source's
            // sections, together with the source's box and reference points.
            _polygonalRegions2D = new List<ProfileSection>(temp.PolygonalRegions2D.Count);
            foreach (var ps in temp.PolygonalRegions2D)
            {
                _polygonalRegions2D.Add(new ProfileSection(ps));
            }
            _polygonalRegions = new List<ProfileSection>(temp.PolygonalRegions.Count);
            foreach (var ps in temp.PolygonalRegions)
            {
                _polygonalRegions.Add(new ProfileSection(ps));
            }

            _boxMin = temp._boxMin == null ? null : new devDept.Geometry.Point3D(temp._boxMin.X, temp._boxMin.Y, temp._boxMin.Z);
            _boxMax = temp._boxMax == null ? null : new devDept.Geometry.Point3D(temp._boxMax.X, temp._boxMax.Y, temp._boxMax.Z);
            _refPt2D = temp._refPt2D == null ? null : new devDept.Geometry.Point3D(temp._refPt2D.X, temp._refPt2D.Y, temp._refPt2D.Z);
            _refPt = temp._refPt == null ? null : new devDept.Geometry.Point3D(temp._refPt.X, temp._refPt.Y, temp._refPt.Z);

            // These copies replace the Up vector that UpdateProfileCurves computed during the
            // rebuild.
            Up = new devDept.Geometry.Vector3D(temp.Up.X, temp.Up.Y, temp.Up.Z);
            Up2D = new devDept.Geometry.Vector3D(temp.Up2D.X, temp.Up2D.Y, temp.Up2D.Z);

            // The material ID is copied after the material, so it matches the source even when the
            // source's material is null.
            DefaultMaterial = temp.DefaultMaterial;
            DefaultRegionName = temp.DefaultRegionName;
            _DefaultMaterialID = temp._DefaultMaterialID;
            ProfileOrientation = temp.ProfileOrientation;
            ErrorHints = new HintModel(temp.ErrorHints);
        }

        /// <summary>
        /// Returns null unless the parent is a TunnelGeometryModel. The clone is created under that
        /// parent with this model's name and then filled by copyProperties.
        /// </summary>
        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is TunnelGeometryModel))
            {
                return null;
            }

            var p = new ProfileGeometryModel(Name, parentModel as TunnelGeometryModel);
            p.copyProperties(this);
            return p;
        }

        /// <summary>
        /// The args value is ignored; re-applying rebuilds the sections from the current 2D curves.
        /// </summary>
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return CreateMaterialRegions(out msgs);
        }

        public override bool Clear()
        {
            Initialize();
            ErrorHints.Clear();
            return true;
        }

        /// <summary>
        /// Sets the defaults every construction and rebuild starts from: no curves, empty lists,
        /// zero orientations, no box or reference points, Up2D along Y and Up along Z. It also
        /// takes a default material from the project, names regions "Region" and sets the XZ
        /// orientation type.
        /// </summary>
        private void Initialize()
        {
            _profiler = null;
            _outerCurve2D = null;
            _topHeading2D = null;
            _innerCurves2D = new List<devDept.Eyeshot.Entities.ICurve>();
            _outerCurve = null;
            _topHeading = null;
            _innerCurves = new List<devDept.Eyeshot.Entities.ICurve>();
            InitialOrientation = Tuple.Create(0.0, new devDept.Geometry.Vector3D(), new devDept.Geometry.Point3D());
            CustomOrientation = Tuple.Create(new LinearDirection(), new devDept.Geometry.Point3D(), new devDept.Geometry.Point3D());
            _polygonalRegions2D = new List<TunnelDesigner.ProfileSection>();
            _polygonalRegions = new List<TunnelDesigner.ProfileSection>();
            _boxMin = null;
            _boxMax = null;
            _refPt2D = null;
            _refPt = null;
            OuterType = OuterCurveType.NONE;
            Up2D = devDept.Geometry.Vector3D.AxisY;
            Up = devDept.Geometry.Vector3D.AxisZ;
            DefaultMaterial = GetDefaultMaterial();
            DefaultRegionName = "Region";
            ProfileOrientation = ProfileOrientationType.XZ;
        }

        /// <summary>
        /// Returns the first derived material in the project, or null when the project has no
        /// materials or none is derived.
        /// </summary>
        private MaterialProperty GetDefaultMaterial()
        {
            var m_properties = Aux.GetMaterialProperties(CADStagedProject);
            if (m_properties is null || !m_properties.Any())
            {
                return null;
            }
            MaterialProperty m_prop = m_properties.Find(m => m.isDerivedMaterial);

            return m_prop;
        }

        /// <summary>
        /// The initial rotation is built from the angle, axis and centre, and the custom
        /// orientation from its direction and points. The product applies the initial rotation
        /// first, then the custom orientation.
        /// </summary>
        public devDept.Geometry.Transformation GetProfileTransformation()
        {
            devDept.Geometry.Transformation rot_initial = new devDept.Geometry.Rotation(InitialOrientation.Item1, InitialOrientation.Item2, InitialOrientation.Item3);
            var t = Geometer.GetEntityOrientation(CustomOrientation.Item1, CustomOrientation.Item2, CustomOrientation.Item3);
            rot_initial = t * rot_initial;
            return rot_initial;
        }

        /// <summary>
        /// Returns null when the entity or either orientation is null. The entity is cloned again
        /// before transforming, so the argument is never changed, and the result is regenerated.
        /// </summary>
        private devDept.Eyeshot.Entities.Entity ApplyProfileTransformation(devDept.Eyeshot.Entities.Entity e)
        {
            if ((e is null) || (InitialOrientation is null) || (CustomOrientation is null))
            {
                return null;
            }
            var newE = e.Clone() as devDept.Eyeshot.Entities.Entity;
            newE.TransformBy(GetProfileTransformation());
            Aux.RegenCurve(newE);
            return newE;
        }

        private void TrySetEntityID(devDept.Eyeshot.Entities.ICurve c)
        {
            if (!(c is devDept.Eyeshot.Entities.Entity))
            {
                return;
            }
            TrySetEntityID(c as devDept.Eyeshot.Entities.Entity);
        }

        /// <summary>
        /// An entity that already carries an EntityID keeps it, so repeated updates of the same
        /// curve keep stable IDs. A new ID pairs a fresh GUID with DesignID.
        /// </summary>
        private void TrySetEntityID(devDept.Eyeshot.Entities.Entity e)
        {
            if (e is null)
            {
                return;
            }
            if (!(e.EntityData is EntityID))
            {
                e.EntityData = new EntityID(Guid.NewGuid().ToString(), DesignID);
            }
        }

        /// <summary>
        /// Used when copying curves: the new entity gets a copy of the old entity's ID, or a fresh
        /// one if the old has none. An ID the new entity already has is kept.
        /// </summary>
        private void TrySetEntityID(devDept.Eyeshot.Entities.ICurve cNew, devDept.Eyeshot.Entities.ICurve cOld)
        {
            if (!(cNew is devDept.Eyeshot.Entities.Entity) || !(cOld is devDept.Eyeshot.Entities.Entity))
            {
                return;
            }
            var e_new = cNew as devDept.Eyeshot.Entities.Entity;
            var e_old = cOld as devDept.Eyeshot.Entities.Entity;
            if (!(e_new.EntityData is EntityID))
            {
                e_new.EntityData = e_old.EntityData is EntityID ? new EntityID(e_old.EntityData as EntityID) : new EntityID(Guid.NewGuid().ToString(), DesignID);
            }
        }

        private void SetEntityID(devDept.Eyeshot.Entities.ICurve c, EntityID cID, bool cloneID = false)
        {
            if (!(c is devDept.Eyeshot.Entities.Entity) && !(cID is null))
            {
                return;
            }
            (c as devDept.Eyeshot.Entities.Entity).EntityData = cloneID ? new EntityID(cID) : cID;
        }

        /// <summary>
        /// Works on a regenerated clone so the mesh given is not touched. A boundary vertex joined
        /// to more than two boundary neighbours is non-manifold; two triangles touching at one
        /// corner give that vertex four. Each such vertex adds a square marker one hundredth of the
        /// box diagonal wide, labels, and the whole mesh to ErrorHints.
        /// </summary>
        private bool IsNonManifold(devDept.Eyeshot.Entities.Mesh msh)
        {
            var mesh = msh.Clone() as devDept.Eyeshot.Entities.Mesh;
            mesh.RegenNoChanges(0.1);

            var vertex2edges = GetVertex2Edges(mesh);
            bool retr = vertex2edges.Values.Any(e => e.Count > 2);
            if (retr)
            {
                ErrorHints.Msg = "There is geometry causing non-manifold features." + Environment.NewLine + Environment.NewLine + "You can add geometry to decompose non-manifold geometry into manifold pieces.";
                double rad = mesh.BoxSize.Diagonal / 100.0;
                foreach (var pair in vertex2edges)
                {
                    if (pair.Value.Count() > 2)
                    {
                        var pt = mesh.Vertices[pair.Key].Clone() as devDept.Geometry.Point3D;
                        var region = devDept.Eyeshot.Entities.Region.CreateRectangle(rad, rad, true);
                        region.Translate(pt.X, pt.Y, 0);
                        var bound = Geometer.getBoundingCurvesManifold(region.ConvertToMesh(0.0, devDept.Eyeshot.Entities.Mesh.natureType.Plain));
                        if (bound.Any() && bound.First() is devDept.Eyeshot.Entities.LinearPath)
                        {
                            ErrorHints.Entities.Add(bound.First() as devDept.Eyeshot.Entities.LinearPath);
                            ErrorHints.Labels.Add(new devDept.Eyeshot.Labels.LeaderAndText(pt, "Non-manifold feature", Aux.LabelFont, Color.Red, 15, 15));
                            var tri = mesh.Triangles[0];
                            var p = (mesh.Vertices[tri.V1] + mesh.Vertices[tri.V2] + mesh.Vertices[tri.V3]) / 3.0;
                            var endMessage = Environment.NewLine + "You can add geometry to decompose into manifold parts.";
                            ErrorHints.Entities.Add(mesh);
                            ErrorHints.Labels.Add(new devDept.Eyeshot.Labels.LeaderAndText(p, "Problem polygon" + endMessage, Aux.LabelFont, Color.Red, 15, 15));
                        }
                    }
                }
            }
            return retr;
        }

        /// <summary>
        /// Maps each boundary vertex index to the set of vertex indices it shares a boundary edge
        /// with. The sets ignore an edge listed twice.
        /// </summary>
        private Dictionary<int, HashSet<int>> GetVertex2Edges(devDept.Eyeshot.Entities.Mesh m)
        {
            var linesV = Geometer.getBoundingEdgesVertexIndices(m.Vertices, m.Triangles);

            Dictionary<int, HashSet<int>> v2edges = new Dictionary<int, HashSet<int>>();
            foreach (var idxPair in linesV)
            {
                (int e1, int e2) = idxPair;
                int idx1 = e1;
                int idx2 = e2;
                if (!v2edges.ContainsKey(idx1))
                {
                    v2edges[idx1] = new HashSet<int>();
                }
                if (!v2edges.ContainsKey(idx2))
                {
                    v2edges[idx2] = new HashSet<int>();
                }

                v2edges[idx1].Add(idx2);
                v2edges[idx2].Add(idx1);
            }

            return v2edges;
        }

        /// <summary>
        /// Each 2D field has a 3D counterpart made from it by ApplyProfileTransformation. Code that
        /// changes a 2D curve must rebuild its 3D copy and discard the sections and box, as the
        /// update methods do.
        /// </summary>
        private devDept.Eyeshot.Entities.ICurve _outerCurve2D { get; set; }
        private devDept.Eyeshot.Entities.ICurve _topHeading2D { get; set; }
        private List<devDept.Eyeshot.Entities.ICurve> _innerCurves2D { get; set; }
        private devDept.Eyeshot.Entities.ICurve _outerCurve { get; set; }
        private devDept.Eyeshot.Entities.ICurve _topHeading { get; set; }
        private List<devDept.Eyeshot.Entities.ICurve> _innerCurves { get; set; }
        private devDept.Geometry.Point3D _refPt2D { get; set; }
        private devDept.Geometry.Point3D _refPt { get; set; }
        private List<ProfileSection> _polygonalRegions2D { get; set; }
        private List<ProfileSection> _polygonalRegions { get; set; }
        private devDept.Geometry.Point3D _boxMin { get; set; }
        private devDept.Geometry.Point3D _boxMax { get; set; }

        /// <summary>
        /// Persisted by toXML and used by fromXML to resolve DefaultMaterial from the project.
        /// </summary>
        private string _DefaultMaterialID { get; set; }
    }
}
