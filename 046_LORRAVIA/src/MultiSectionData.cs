/*
 * Holds the settings for cutting many sections along a polyline: the path points, a creation mode
 * and section counts. From them it produces SingleSectionData children, and the IDs of the last
 * generated set are kept in Children. Property setters raise change notifications only when the
 * value differs. Changes to the point collection also raise PolylineDefined, so bindings follow
 * edits to the path. copyProperties, fromXML and toXML carry the same settings, the child IDs and
 * the points.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using Newtonsoft.Json;
using devDept.Geometry;

namespace LORRAVIA
{
    using ID = System.String;

    public class MultiSectionData : SectionData
    {
        public const string MULTI_SECTION_DATA_STRING = "Multi-Section Data";

        private SectionCreationMode _creationMode;
        private int _numSections;
        private int _numSectionsPerSegment;

        /// <summary>
        /// The IDs of the generated sections. They are replaced by each call to
        /// GenerateSectionChildrenAndUpdateReferences.
        /// </summary>
        private IList<ID> _children = new List<ID>();
        private ObservableCollection<Point3D> _multiSectionPathPts = new ObservableCollection<Point3D>();

        public MultiSectionData()
        {
            FileLabel = MULTI_SECTION_DATA_STRING;
            // The handler is attached here and moved to any replacement collection in the
            // MultiSectionPathPts setter. Without that, edits to the points would not raise
            // PolylineDefined.
            _multiSectionPathPts.CollectionChanged += MultiSectionPathPts_CollectionChanged;
        }

        #region Properties

        public SectionCreationMode CreationMode
        {
            get { return _creationMode; }
            set
            {
                if (_creationMode != value)
                {
                    _creationMode = value;
                    RaisePropertyChanged("CreationMode");
                }
            }
        }

        public int NumSections
        {
            get { return _numSections; }
            set
            {
                if (_numSections != value)
                {
                    _numSections = value;
                    RaisePropertyChanged("NumSections");
                }
            }
        }

        public int NumSectionsPerSegment
        {
            get { return _numSectionsPerSegment; }
            set
            {
                if (_numSectionsPerSegment != value)
                {
                    _numSectionsPerSegment = value;
                    RaisePropertyChanged("NumSectionsPerSegment");
                }
            }
        }

        public IList<ID> Children
        {
            get { return _children; }
            set
            {
                if (_children != value)
                {
                    _children = value;
                    RaisePropertyChanged("Children");
                }
            }
        }

        public ObservableCollection<Point3D> MultiSectionPathPts
        {
            get { return _multiSectionPathPts; }
            set
            {
                if (_multiSectionPathPts != value)
                {
                    // The handler is detached from the old collection first, so edits to that
                    // collection stop notifying this object once it is replaced.
                    _multiSectionPathPts.CollectionChanged -= MultiSectionPathPts_CollectionChanged;

                    _multiSectionPathPts = value;

                    _multiSectionPathPts.CollectionChanged += MultiSectionPathPts_CollectionChanged;

                    RaisePropertyChanged("MultiSectionPathPts");
                    RaisePropertyChanged("PolylineDefined");
                }
            }
        }

        private void MultiSectionPathPts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("MultiSectionPathPtsCollectionChanged");
            RaisePropertyChanged("PolylineDefined");
        }

        /// <summary>
        /// True only when the path has at least one point. Section generation still needs two
        /// points to produce anything.
        /// </summary>
        public Boolean PolylineDefined
        {
            get { return (_multiSectionPathPts != null) && (_multiSectionPathPts.Count > 0);  }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Also update the references of children held in this node
        /// </summary>
        /// <returns>List of section children</returns>
        public IList<SingleSectionData> GenerateSectionChildrenAndUpdateReferences()
        {
            IList<SingleSectionData> lstSectionChildren = new List<SingleSectionData>();

            // The old IDs are dropped before generation, so afterwards Children lists exactly the
            // returned sections, in the same order.
            Children.Clear();

            switch (CreationMode)
            {
                case SectionCreationMode.TotalNumberOfSections:
                    // For the total-count mode, sections are spread over the whole path and
                    // numbered from 1.
                    GenerateSectionsEvenly(_multiSectionPathPts, NumSections, 1, ref lstSectionChildren);
                    break;
                case SectionCreationMode.AtEachVertex:
                    GenerateSectionsAtVertices(ref lstSectionChildren, SectionCreationMode.AtEachVertex);
                    break;
                case SectionCreationMode.OnEachSegment:
                    GenerateSectionsOnEachSegment(_multiSectionPathPts, NumSectionsPerSegment, ref lstSectionChildren);
                    break;
                case SectionCreationMode.AtEachSegmentMidpoint:
                    GenerateSectionsAtVertices(ref lstSectionChildren, SectionCreationMode.AtEachSegmentMidpoint);
                    break;
                case SectionCreationMode.AtEachSegmentMidpointAndVertex:
                    GenerateSectionsAtVertices(ref lstSectionChildren, SectionCreationMode.AtEachSegmentMidpointAndVertex);
                    break;
            }

            // An unhandled mode leaves the list empty, so Children also ends up empty.
            foreach (var section in lstSectionChildren)
            {
                Children.Add(section.ID);
            }

            return lstSectionChildren;
        }

        public enum SectionCreationMode
        {
            [Description("By total number of sections")]
            TotalNumberOfSections,
            [Description("At each vertex")]
            AtEachVertex,
            [Description("On each segment")]
            OnEachSegment,
            [Description("At each segment midpoint")]
            AtEachSegmentMidpoint,
            [Description("At each segment midpoint and vertex")]
            AtEachSegmentMidpointAndVertex
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A virtual factory, so derived data types can produce their own section type. This
        /// object's ID is passed to each new section.
        /// </summary>
        protected virtual SingleSectionData InstantiateSectionChild()
        {
            return new SingleSectionData(ID);
        }

        /// <summary>
        /// Generates multiple sections evenly along the path
        /// </summary>
        /// <param name="path">List of segment end points. Each point represents a path segment from the previous point</param>
        /// <param name="numSections">Number of ections to generate</param>
        /// <param name="startIndex">Index onto first section name</param>
        /// <param name="lstSectionChildren">Out List of section children</param>
        private void GenerateSectionsEvenly(IList<Point3D> path, int numSections, int startIndex, ref IList<SingleSectionData> lstSectionChildren)
        {
            // Places the first section at the start of the path and the last at its end, with
            // numSections-2 sections between them at equal distances along the path. Example: path
            // (0,0),(10,0),(10,10) with 3 sections gives a length of 20 and a spacing of 10. The
            // first section is at (0,0). The walker then uses up the first leg, so the second
            // lands at (10,0) facing +Y. The last is at (10,10) facing along the final leg.
            if (path != null && lstSectionChildren != null)
            {
                var pathLength = GetPathLength(path);
                var sectionSpacing = GetSectionSpacing(pathLength, numSections);

                int index = startIndex;
                // The walker trims and removes points as it goes, so it works on a copy and leaves
                // the caller's path unchanged.
                IList<Point3D> path_copy = new List<Point3D>(path);
                // A spacing of zero means a zero-length path or a count of zero or less, and then
                // no sections are made.
                if (sectionSpacing != 0 && numSections > 0)
                {
                    var firstIndex = GetSubSectionName(index);

                    SingleSectionData sec = GetNextSection(firstIndex, 0, ref path_copy);
                    lstSectionChildren.Add(sec);

                    var generate_count = numSections - 2;
                    for (int i = 0; i < generate_count; i++)
                    {
                        index++;
                        var name = GetSubSectionName(index);
                        sec = GetNextSection(name, sectionSpacing, ref path_copy);
                        lstSectionChildren.Add(sec);
                    }
                    // A generate_count of -1 means a single section, which was already placed at
                    // the start. In that case no end section is added.
                    if (generate_count >= 0)
                    {
                        index++;
                        var name = GetSubSectionName(index);
                        // The end direction is taken from the last two points of the untouched
                        // original path, not from the walker's copy.
                        var o = path[path.Count - 2];
                        var last_point = path[path.Count - 1];
                        var direction = new Vector3D(o, last_point);
                        direction.Normalize();
                        sec = CreateSection(name, last_point, direction);
                        lstSectionChildren.Add(sec);
                    }                    
                }
            }
        }

        /// <summary>
        /// Makes one pass per segment, from p0 to p1, and names the sections by segment number.
        /// Midpoint modes add a section at the segment centre. Vertex modes add one at the
        /// segment's start point, so the path's final vertex gets none. In the combined mode, both
        /// sections of a segment share the same name.
        /// </summary>
        private void GenerateSectionsAtVertices(ref IList<SingleSectionData> lstSectionChildren, SectionCreationMode type)
        {
            if (lstSectionChildren != null)
            {
                // A path with fewer than two points has no segment and produces nothing.
                if (_multiSectionPathPts?.Count > 1)
                {
                    int index = 0;
                    IList<Point3D> path_copy = new List<Point3D>(_multiSectionPathPts);
                    for (int i = 0; i < path_copy.Count - 1; i++)
                    {
                        ++index;
                        var name = GetSubSectionName(index);
                        var p0 = path_copy[i];
                        var p1 = path_copy[i + 1];
                        var midPoint = (p0 + p1) * 0.5;
                        var direction = new Vector3D(p0, p1);

                        switch (type)
                        {
                            case SectionCreationMode.AtEachSegmentMidpoint:
                            case SectionCreationMode.AtEachSegmentMidpointAndVertex:
                                var toAdd0 = CreateSection(name, midPoint, direction);
                                lstSectionChildren.Add(toAdd0);
                                break;
                        }

                        switch (type)
                        {
                            case SectionCreationMode.AtEachSegmentMidpointAndVertex:
                            case SectionCreationMode.AtEachVertex:
                                var toAdd1 = CreateSection(name, p0, direction);
                                lstSectionChildren.Add(toAdd1);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats each segment as its own two-point path and spreads NumSectionsPerSegment sections
        /// over it. Both ends are included, so a shared vertex gets one section from each adjacent
        /// segment.
        /// </summary>
        private void GenerateSectionsOnEachSegment(IList<Point3D> path, int numSections, ref IList<SingleSectionData> lstSectionChildren)
        {
            if (path != null && lstSectionChildren != null)
            {
                for (int i = 0; i < path.Count - 1; ++i)
                {
                    var p0 = path[i];
                    var p1 = path[i + 1];
                    IList<Point3D> path_pair = new List<Point3D>() { p0, p1 };

                    IList<SingleSectionData> subPath = new List<SingleSectionData>();
                    // Numbering continues from the sections made so far. For example, 3 sections
                    // per segment on two segments give names ending -1 to -3 and then -4 to -6.
                    int startIndex = lstSectionChildren.Count + 1;
                    GenerateSectionsEvenly(path_pair, NumSectionsPerSegment, startIndex, ref subPath);

                    foreach (var sec in subPath)
                    {
                        lstSectionChildren.Add(sec);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the origin into U, V and Z, and turns the horizontal direction into a strike
        /// angle in degrees. Example: direction +X gives atan2(-1,0) = -90, so strike is 180.
        /// Direction +Y gives atan2(0,1) = 0, so strike is 90.
        /// </summary>
        private SingleSectionData CreateSection(string sectionName, Point3D origin, Vector3D direction)
        {
            var section = InstantiateSectionChild();
            section.Name = sectionName;
            section.U = origin.X;
            section.V = origin.Y;
            section.Z = origin.Z;
            direction.Normalize();
            section.Strike = 90 - (Math.Atan2(-direction.X, direction.Y) * 180 / Math.PI);
            section.Colour = Colour;
            return section;
        }

        /// <summary>
        /// Moves a distance of spacing along the path from its first point. Whole legs shorter than
        /// or equal to the remaining distance are removed, with their length subtracted. Inside a
        /// leg, the first point is replaced by the new origin, so the next call starts from there.
        /// Returns null if the path runs out first.
        /// </summary>
        private SingleSectionData GetNextSection(string sectionName, double spacing, ref IList<Point3D> path)
        {
            SingleSectionData section = default;

            if (path != null && path.Count >= 2)
            {
                var p0 = path[0];
                var p1 = path[1];
                var dist = Point3D.Distance(p0, p1);

                // When the distance equals the leg length exactly, the leg is dropped and the
                // section is placed at the next vertex with zero remaining spacing. It then faces
                // along the following leg.
                if (spacing < dist)
                {
                    var direction = new Vector3D(p0, p1);
                    direction.Normalize();

                    var sectionOrigin = p0 + (spacing * direction);
                    section = CreateSection(sectionName, sectionOrigin, direction);

                    path[0] = sectionOrigin;
                }
                else
                {
                    //  move to next path segment
                    path.RemoveAt(0);
                    section = GetNextSection(sectionName, spacing - dist, ref path);
                }
            }
            return section;
        }

        /// <summary>
        /// With more than one section, the length is divided by n-1, so sections fall on both ends.
        /// For example, 20 with 5 sections gives a spacing of 5. One section gives the full length,
        /// and zero or negative counts give 0.
        /// </summary>
        private double GetSectionSpacing(double pathLength, int numSections)
        {
            double sectionSpacing = 0d;
            if (numSections > 1)
            {
                sectionSpacing = pathLength / (numSections - 1);
            }
            else if (numSections > 0)
            {
                sectionSpacing = pathLength / (numSections);
            }
            return sectionSpacing;
        }

        /// <summary>
        /// The sum of the straight distances between consecutive points. Fewer than two points give
        /// 0.
        /// </summary>
        private double GetPathLength(IList<Point3D> path)
        {
            double length = 0d;
            if (path != null && path.Count >= 2)
            {
                for (int i = 0; i < path.Count - 1; i++)
                {
                    var p0 = path[i];
                    var p1 = path[i + 1];
                    var dist = Point3D.Distance(p0, p1);
                    length += dist;
                }
            }

            return length;
        }

        /// <summary>
        /// Builds a child name from this object's name and the index, for example "Name-3".
        /// </summary>
        private string GetSubSectionName(int sectionIndex)
        {
            return Name + "-" + sectionIndex;
        }
        #endregion

        #region IPersist ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Copies the modes, counts, child IDs and deep copies of the path points from another
        /// MultiSectionData. The two counts are written to their fields directly, so no change
        /// notification is raised for them.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            MultiSectionData other_MultiSectionData = other as MultiSectionData;
            CreationMode = other_MultiSectionData.CreationMode;
            _numSectionsPerSegment = other_MultiSectionData._numSectionsPerSegment;
            _numSections = other_MultiSectionData.NumSections;
            _children = new ObservableCollection<ID>(other_MultiSectionData.Children);
            _multiSectionPathPts.Clear();
            foreach (var point in other_MultiSectionData.MultiSectionPathPts)
            {
                // The existing path is cleared first, so the copied points replace it.
                _multiSectionPathPts.Add(new Point3D(point.X, point.Y, point.Z));
            }
        }

        /// <summary>
        /// Each value is read with the current value as its default, so a missing entry leaves the
        /// setting unchanged. The creation mode is stored as an integer.
        /// </summary>
        public override void fromXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xPropertyData, xDoc);

            NumSections = xPropertyData.Item("NumSections", NumSections);
            NumSectionsPerSegment = xPropertyData.Item("NumSectionsPerSegment", NumSectionsPerSegment);
            CreationMode = (SectionCreationMode)xPropertyData.Item("CreationMode", (int)CreationMode);

            var xObjectChildren = xPropertyData.ObjectElement("Children");
            // Child IDs are appended to any already held; the list is not cleared first.
            foreach (var child in xObjectChildren.ObjectElements())
            {
                var id = Convert.ToString(child.Value);
                Children.Add(id);
            }

            var xObjectPathPoints = xPropertyData.ObjectElement("MultiSectionPathPts");
            // Points are added to the existing collection, so each one raises the
            // collection-changed notifications.
            foreach (var point in xObjectPathPoints.ObjectElements())
            {
                var x = point.Item("X", 0);
                var y = point.Item("Y", 0);
                var z = point.Item("Z", 0);
                Point3D p = new Point3D(x, y, z);
                _multiSectionPathPts.Add(p);
            }
        }

        /// <summary>
        /// Writes the same entries that fromXML reads: the counts, the mode as an integer, one
        /// Child item per ID and one Point item per path point.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            xPropertyData = base.toXML(xPropertyData, xDoc);

            xPropertyData.Item("NumSections", NumSections);
            xPropertyData.Item("NumSectionsPerSegment", NumSectionsPerSegment);
            xPropertyData.Item("CreationMode", (int)CreationMode);


            XObjectElement xObjectChildren = new XObjectElement("Children", Children.GetType());
            foreach (var child in Children)
            {
                xObjectChildren.Item("Child", child);
            }
            xPropertyData.Add(xObjectChildren);

            XObjectElement xObjectPathPoints = new XObjectElement("MultiSectionPathPts", MultiSectionPathPts.GetType());
            foreach (var point in MultiSectionPathPts)
            {
                xObjectPathPoints.Item("Point", point);
            }
            xPropertyData.Add(xObjectPathPoints);

            return xPropertyData;
        }
        #endregion
    }
}
