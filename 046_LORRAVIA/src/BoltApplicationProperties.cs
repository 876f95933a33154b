/*
 * Holds the settings for placing bolts, either singly or as a pattern, and moves them between
 * memory and two saved formats. A settings object is built with defaults or copied from another.
 * It is then edited through properties that raise change notifications only when a value really
 * changes, and turned into a PatternSpecification for pattern generation. Loading reads either a
 * versioned BinaryReader stream or a hierarchical serial element, but saving writes only the
 * hierarchical element, so that writer and its reader must visit fields in the same order.
 * Spacing, offset, range, orientation and row fields are inherited and travel alongside the
 * bolt-specific ones.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using EntityOperators;
using devDept.Eyeshot.Entities;

using System.IO;

namespace LORRAVIA
{
    public class BoltApplicationProperties : PatternedLineElementProperty, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Defaults give a single, non-pattern bolt that is kept inside excavated volumes and uses
        /// no secondary path; both paths start null.
        /// </summary>
        public BoltApplicationProperties()
        {
            _isPattern = false;
            _autoRemoveInExcavated = false;
            _use_secondary = false;
        }

        /// <summary>
        /// Copies the bolt-specific settings after the base copy, cloning the paths so the two
        /// objects do not share LinearPath instances. A null source skips this block, leaving the
        /// bolt fields false and null and raising no notification.
        /// </summary>
        public BoltApplicationProperties(BoltApplicationProperties other)
            : base(other)
        {
            if (other != null)
            {
                _autoRemoveInExcavated = other.AutoRemoveInExcavated;
                _isPattern = other.IsPattern;
                _primary_path = (other.PrimaryPath != null) ?
                    (LinearPath)other.PrimaryPath.Clone() :
                    null;
                _use_secondary = other.UseSecondary;
                _secondary_path = (other.SecondaryPath != null) ?
                    (LinearPath)other.SecondaryPath.Clone() :
                    null;
                
                RaisePropertyChanged("BoltAppProps");
            }
        }


        /// <summary>
        /// Builds the pattern input from the stored fields. A row count takes effect only when its
        /// use flag is set; otherwise int.MaxValue is passed, e.g. _use_horizontal_rows false with
        /// _horizontal_rows 3 gives HorizontalRows = int.MaxValue. The range tuples are unpacked
        /// into separate min and max values.
        /// </summary>
        public PatternSpecification ConvertToPatternSpecification()
        {
            return new PatternSpecification()
            {
                HorizontalSpacing = _horizontalSpacing,
                VerticalSpacing = _verticalSpacing,

                HorizontalOffset = _horizontal_offset,
                VerticalOffset = _vertical_offset,

                HorizontalRows = _use_horizontal_rows ? _horizontal_rows : int.MaxValue,
                VerticalRows = _use_vertical_rows ? _vertical_rows : int.MaxValue,

                UseSecondary = _use_secondary,

                HorizontalMin = _horizontal_range.Item1,
                HorizontalMax = _horizontal_range.Item2,
                VerticalMin = _vertical_range.Item1,
                VerticalMax = _vertical_range.Item2,

            };
        }


        private bool _autoRemoveInExcavated;
        /// <summary>
        /// if a bolt is located within an exavated entity, it will be automatically deleted. 
        /// </summary>
        public bool AutoRemoveInExcavated
        {
            get { return _autoRemoveInExcavated; }
            set
            {
                // The change event carries the old and new value and fires only on a real change,
                // so setting the same value again notifies nobody.
                if (_autoRemoveInExcavated != value)
                {
                    bool old = _autoRemoveInExcavated;
                    _autoRemoveInExcavated = value;
                    RaisePropertyChanged("AutoRemoveInExcavated", old, value, null);
                }
            }
        }

        private bool _isPattern = false;
        public bool IsPattern
        {
            get { return _isPattern; }
            set
            {
                if (_isPattern != value)
                {
                    var old = _isPattern;
                    _isPattern = value;
                    RaisePropertyChanged("IsPattern", old, value, null);
                }
            }
        }

        /// <summary>
        /// Optional guide path; null means none and is saved as a false presence flag with no
        /// vertices.
        /// </summary>
        private LinearPath _primary_path;
        public LinearPath PrimaryPath
        {
            get { return _primary_path; }
            set
            {
                LinearPath old = _primary_path;
                // Paths are compared with != before notifying, so assigning the same path instance
                // again raises no event.
                if (_primary_path != value)
                {
                    _primary_path = value;
                    RaisePropertyChanged("PrimaryPath", old, value, null);
                }
            }
        }

        private LinearPath _secondary_path;
        public LinearPath SecondaryPath
        {
            get { return _secondary_path; }
            set
            {
                LinearPath old = _secondary_path;
                if (_secondary_path != value)
                {
                    _secondary_path = value;
                    RaisePropertyChanged("SecondaryPath", old, value, null);
                }
            }
        }

        /// <summary>
        /// For files older than PATTERN_ROWS_IO_UPDATE this flag is not stored and is derived from
        /// whether a secondary path was saved.
        /// </summary>
        private bool _use_secondary;
        public bool UseSecondary
        {
            get { return _use_secondary; }
            set
            {
                bool old = _use_secondary;
                if (_use_secondary != value)
                {
                    _use_secondary = value;
                    RaisePropertyChanged("UseSecondary", old, value, null);
                }
            }
        }


        private const double PATTERN_PATH_IO_UPDATE = 1.003; // IO BUG
        private const double PATTERN_ROWS_IO_UPDATE = 2.005; // IO BUG

        /// <summary>
        /// Binary load without the extra flag; forwards false to the virtual overload.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            fromSerialObject(reader, version, idToObjectMap, false);
        }
        /// <summary>
        /// Reads fields in a fixed stream order, so any change to the order or number of reads
        /// misreads every later field. A version below PATTERN_ROWS_IO_UPDATE has one extra boolean
        /// after the length and no row fields. For example, version 2.0 consumes and drops that
        /// boolean and keeps the current row settings. The is_rs3_file argument is not read here.
        /// </summary>
        public virtual void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap, bool is_rs3_file)
        {
            // see ElementProperty::fromSerialObject() for details of this this to worked. 
            _orientation = (OrientationType)reader.ReadInt32();
            _flipOrientation = reader.ReadBoolean();
            _autoRemoveInExcavated = reader.ReadBoolean();
            _isPattern = reader.ReadBoolean();
            // A presence flag precedes the radial point; when it is false no point is read and
            // _radialPoint keeps its current value.
            if (reader.ReadBoolean()) {
                _radialPoint = reader.pointFromBinary();
            }
            _trend = reader.ReadDouble();
            _plunge = reader.ReadDouble();
            vector = reader.vector3DFromBinary();
            _length = reader.ReadDouble();

            if (version < PATTERN_ROWS_IO_UPDATE) // Redundant field no longer needed.
                reader.ReadBoolean();

            _horizontalSpacing = reader.ReadDouble();
            _verticalSpacing = reader.ReadDouble();
            _horizontal_offset = reader.ReadDouble();
            _vertical_offset = reader.ReadDouble();
            // Each range is stored as min then max and rebuilt into a tuple.
            var hmin = reader.ReadDouble();
            var hmax = reader.ReadDouble();
            _horizontal_range = new System.Tuple<double, double>(hmin, hmax);
            var vmin = reader.ReadDouble();
            var vmax = reader.ReadDouble();
            _vertical_range = new System.Tuple<double, double>(vmin, vmax);

            bool isPP = reader.ReadBoolean();

            // A path is stored as a presence flag, a vertex count and that many points; a count of
            // zero builds a path from an empty list. When the flag is false the field keeps its
            // current value.
            if (isPP)
            {
                int pathcount = reader.ReadInt32();
                List<Point3D> pts = new List<Point3D>();
                for (int pt_idx = 0; pt_idx < pathcount; pt_idx++)
                {
                    Point3D pt = reader.pointFromBinary();
                    pts.Add(pt);
                }
                _primary_path = new LinearPath(pts);
            }

            bool isSP = reader.ReadBoolean();
            if (isSP)
            {
                int pathcount = reader.ReadInt32();
                List<Point3D> pts = new List<Point3D>();
                for (int pt_idx = 0; pt_idx < pathcount; pt_idx++)
                {
                    Point3D pt = reader.pointFromBinary();
                    pts.Add(pt);
                }
                _secondary_path = new LinearPath(pts);
            }

            // Older files had no explicit flag, so a saved secondary path implies that it is in
            // use.
            if (version < PATTERN_ROWS_IO_UPDATE)
            {
                _use_secondary = isSP;
            }
            else
            {
                _use_secondary = reader.ReadBoolean();
                _use_horizontal_rows = reader.ReadBoolean();
                _horizontal_rows = reader.ReadInt32();
                _use_vertical_rows = reader.ReadBoolean();
                _vertical_rows = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Reads the hierarchical format in exactly the order toSerialObject writes it. Unlike the
        /// binary reader it has no version branching: the secondary flag and row fields are always
        /// present.
        /// </summary>
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // see ElementProperty::fromSerialObject() for details of this this to worked. 
            _orientation = shObject.ReadEnum<OrientationType>();
            _flipOrientation = shObject.ReadBoolean();
            _autoRemoveInExcavated = shObject.ReadBoolean();
            _isPattern = shObject.ReadBoolean();
            // Points and vectors are read from the document rather than the element, matching the
            // calls in toSerialObject.
            if (shObject.ReadBoolean()) {
                _radialPoint = shDoc.pointFromBinary();
            }
            _trend = shObject.ReadDouble();
            _plunge = shObject.ReadDouble();
            vector = shDoc.vector3DFromBinary();
            _length = shObject.ReadDouble();
            _horizontalSpacing = shObject.ReadDouble();
            _verticalSpacing = shObject.ReadDouble();
            _horizontal_offset = shObject.ReadDouble();
            _vertical_offset = shObject.ReadDouble();
            var hmin = shObject.ReadDouble();
            var hmax = shObject.ReadDouble();
            _horizontal_range = new System.Tuple<double, double>(hmin, hmax);
            var vmin = shObject.ReadDouble();
            var vmax = shObject.ReadDouble();
            _vertical_range = new System.Tuple<double, double>(vmin, vmax);

            bool isPP = shObject.ReadBoolean();
            if (isPP)
            {
                int pathcount = shObject.ReadInt32();
                List<Point3D> pts = new List<Point3D>();
                for (int pt_idx = 0; pt_idx < pathcount; pt_idx++)
                {
                    Point3D pt = shDoc.pointFromBinary();
                    pts.Add(pt);
                }
                _primary_path = new LinearPath(pts);
            }

            bool isSP = shObject.ReadBoolean();
            if (isSP)
            {
                int pathcount = shObject.ReadInt32();
                List<Point3D> pts = new List<Point3D>();
                for (int pt_idx = 0; pt_idx < pathcount; pt_idx++)
                {
                    Point3D pt = shDoc.pointFromBinary();
                    pts.Add(pt);
                }
                _secondary_path = new LinearPath(pts);
            }

            _use_secondary = shObject.ReadBoolean();
            _use_horizontal_rows = shObject.ReadBoolean();
            _horizontal_rows = shObject.ReadInt32();
            _use_vertical_rows = shObject.ReadBoolean();
            _vertical_rows = shObject.ReadInt32();
        }

        /// <summary>
        /// Writes every field the hierarchical reader expects, in the same order, and returns the
        /// element it was given. Points and vectors go through the document, while scalars go to
        /// the element.
        /// </summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // see ElementProperty::toSerialObject for details of this to work. 
            shObject.WriteEnum(_orientation);
            shObject.Write(_flipOrientation);
            shObject.Write(_autoRemoveInExcavated);
            shObject.Write(_isPattern);
            bool hasRadialPoint = _radialPoint != null;
            shObject.Write(hasRadialPoint);
            if (hasRadialPoint) {
                shDoc.pointToBinary(_radialPoint);
            }
            shObject.Write(_trend);
            shObject.Write(_plunge);
            shDoc.vectorToBinary(this.vector);
            shObject.Write(_length);

            shObject.Write(_horizontalSpacing);
            shObject.Write(_verticalSpacing);

            shObject.Write(_horizontal_offset);
            shObject.Write(_vertical_offset);
            // A null range is written as double.MinValue and double.MaxValue so the reader always
            // finds two values for each range.
            if (_horizontal_range != null)
            {
                shObject.Write(_horizontal_range.Item1);
                shObject.Write(_horizontal_range.Item2);
            }
            else
            {
                shObject.Write(double.MinValue);
                shObject.Write(double.MaxValue);
            }
            if (_vertical_range != null)
            {
                shObject.Write(_vertical_range.Item1);
                shObject.Write(_vertical_range.Item2);
            }
            else
            {
                shObject.Write(double.MinValue);
                shObject.Write(double.MaxValue);
            }

            // The presence flag is always written so the reader knows whether a vertex count and
            // points follow.
            var is_primary_path = (_primary_path != null);
            shObject.Write(is_primary_path);
            if (is_primary_path)
            {
                shObject.Write(_primary_path.Vertices.Length);
                foreach (Point3D pt_3d in _primary_path.Vertices)
                {
                    shDoc.pointToBinary(pt_3d);
                }
            }
            var is_secondary_path = (_secondary_path != null);
            shObject.Write(is_secondary_path);
            if (is_secondary_path)
            {
                shObject.Write(_secondary_path.Vertices.Length);
                foreach (Point3D pt_3d in _secondary_path.Vertices)
                {
                    shDoc.pointToBinary(pt_3d);
                }
            }
            // Row flags and counts are written even when unused, since the reader reads them
            // unconditionally.
            shObject.Write(_use_secondary);

            shObject.Write(_use_horizontal_rows);
            shObject.Write(_horizontal_rows);
            shObject.Write(_use_vertical_rows);
            shObject.Write(_vertical_rows);

            return shObject;
        }
    }
}
