/*
 * A load sample: a 3D position, a magnitude, a boundary flag and an index. It also keeps a
 * separate unprojected copy of the position, which later edits to Point do not change. Setters
 * raise property-change notifications only when the value differs, and the coordinate setters also
 * report their change as a change to Point. Both constructors that take a point allocate fresh
 * Point3D objects, so the sample never shares coordinates with its source. The XML methods write
 * and read all five values by key.
 */
using System;
using System.Windows;
using System.Xml.Linq;

using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    public class LoadPoint : PropertyChangedRaiser, IXMLConvertible
    {
        #region Constructors
        public LoadPoint()
        {
            // Only unprojected is created here; the position stays unset until fromXML or the
            // Point setter assigns it.
            this.unprojected = new Point3D();
        }

        /// <summary>
        /// Copies the coordinates field by field into the existing unprojected object, making it a
        /// snapshot of the current position.
        /// </summary>
        public void SaveUnprojected()
        {
            this.unprojected.X = this._point.X;
            this.unprojected.Y = this._point.Y;
            this.unprojected.Z = this._point.Z;
        }

        /// <summary>
        /// The private setter means outside code changes this only through SaveUnprojected, the
        /// constructors or fromXML.
        /// </summary>
        public Point3D unprojected { get; private set; }

        public LoadPoint(Point3D point, double magnitude=0)
        {
            this._point = new Point3D(point.X, point.Y, point.Z);
            this._magnitude = magnitude;
            this._isBoundary = false;
            this.unprojected = new Point3D(point.X, point.Y, point.Z);
        }

        public LoadPoint(LoadPoint other)
        {
            // Point, unprojected and the scalar fields are copied into new objects, so the copy
            // can be edited without touching other.
            this._point = new Point3D(other.Point.X, other.Point.Y, other.Point.Z);
            this._magnitude = other.Magnitude;
            this._isBoundary = other.IsBoundary;
            this._index = other.Index;
            this.unprojected = new Point3D(other.unprojected.X, other.unprojected.Y, other.unprojected.Z);
        }
        #endregion

        #region Properties
        public Point3D Point 
        {
            get { return _point; }
            set 
            {
                if (_point != value)
                {
                    Point3D oldValue = _point;
                    _point = value;
                    RaisePropertyChanged("Point", oldValue, value);
                }
            }
        }

        public double X
        {
            get { return _point.X; }
            set 
            {
                // The coordinate is changed inside the same Point3D object, so Point's reference
                // stays the same; "Point" is raised with the old and new coordinate, then "X" with
                // no values, and Y and Z do the same.
                if(_point.X != value)
                {
                    double oldValue = _point.X;
                    _point.X = value;
                    RaisePropertyChanged("Point", oldValue, value);
                    RaisePropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get { return _point.Y; }
            set
            {
                if (_point.Y != value)
                {
                    double oldValue = _point.Y;
                    _point.Y = value;
                    RaisePropertyChanged("Point", oldValue, value);
                    RaisePropertyChanged("Y");
                }
            }
        }

        public double Z
        {
            get { return _point.Z; }
            set
            {
                if (_point.Z != value)
                {
                    double oldValue = _point.Z;
                    _point.Z = value;
                    RaisePropertyChanged("Point", oldValue, value);
                    RaisePropertyChanged("Z");
                }
            }
        }
        public double Magnitude
        {
            get { return _magnitude; }
            set 
            {
                if(_magnitude != value)
                {
                    double oldValue = _magnitude;
                    _magnitude = value;
                    RaisePropertyChanged("Magnitude", oldValue, value);
                }
            }
        }
        public bool IsBoundary
        {
            get { return _isBoundary; }
            set
            {
                if (_isBoundary != value)
                {
                    bool oldValue = _isBoundary;
                    _isBoundary = value;
                    RaisePropertyChanged("IsBoundary", oldValue, value);
                }
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    int oldValue = _index;
                    _index = value;
                    RaisePropertyChanged("Index", oldValue, value);
                }
            }
        }
        #endregion

        #region // Private Variables //
        private Point3D _point;
        private double _magnitude;
        private bool _isBoundary;
        private int _index;
        #endregion

        #region IXMLConvertible Implementation

        public XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // These keys must match the ones fromXML reads: Point, Magnitude, IsBoundary, Index
            // and unprojected.
            xLoad.Item("Point", this._point);
            xLoad.Item("Magnitude", this._magnitude);
            xLoad.Item("IsBoundary", this._isBoundary);
            xLoad.Item("Index", this._index);
            xLoad.Item("unprojected", unprojected);
            return xLoad;
        }

        public void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // Fields are assigned directly, so loading raises no property-change notifications;
            // each current value goes in with its key and the returned value replaces it.
            this._point = xLoad.Item("Point", this._point);
            this._magnitude = xLoad.Item("Magnitude", this._magnitude);
            this._isBoundary = xLoad.Item("IsBoundary", this._isBoundary);
            this._index = xLoad.Item("Index", this._index);
            this.unprojected = xLoad.Item("unprojected", this.unprojected);
        }
        #endregion
    }
}
