using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// How a support of a slope is placed: the bolt placement (single or pattern, paths,
    /// orientation, length), the rotation of an RSPile pile about its axis, and for a
    /// geosynthetic placed between two paths, which of its four edges are anchored.
    /// </summary>
    public class SlideBoltApplicationProperties : BoltApplicationProperties
    {
        /// <summary>
        /// Bolt format version from which the slope fields follow the bolt placement.
        /// </summary>
        public const double SLIDE_BOLT_APP_PROPS_VERSION = 1.002;

        private double _rspileRotation;
        private bool _geoTextAnchoredSeg1;
        private bool _geoTextAnchoredSeg2;
        private bool _geoTextAnchoredSeg3;
        private bool _geoTextAnchoredSeg4;

        public SlideBoltApplicationProperties() : base()
        {
        }

        /// <summary>
        /// Rotation of an RSPile pile about its own axis, in degrees.
        /// </summary>
        public double RSPileRotation
        {
            get { return _rspileRotation; }
            set
            {
                if (_rspileRotation != value)
                {
                    double old = _rspileRotation;
                    _rspileRotation = value;
                    RaisePropertyChanged("RSPileRotation", old, value, null);
                }
            }
        }

        /// <summary>
        /// Edge 1 of a geosynthetic (primary start to primary end) is anchored.
        /// </summary>
        public bool GeoTextAnchoredSeg1
        {
            get { return _geoTextAnchoredSeg1; }
            set { if (_geoTextAnchoredSeg1 != value) { bool old = _geoTextAnchoredSeg1; _geoTextAnchoredSeg1 = value; RaisePropertyChanged("GeoTextAnchoredSeg1", old, value, null); } }
        }

        public bool GeoTextAnchoredSeg2
        {
            get { return _geoTextAnchoredSeg2; }
            set { if (_geoTextAnchoredSeg2 != value) { bool old = _geoTextAnchoredSeg2; _geoTextAnchoredSeg2 = value; RaisePropertyChanged("GeoTextAnchoredSeg2", old, value, null); } }
        }

        public bool GeoTextAnchoredSeg3
        {
            get { return _geoTextAnchoredSeg3; }
            set { if (_geoTextAnchoredSeg3 != value) { bool old = _geoTextAnchoredSeg3; _geoTextAnchoredSeg3 = value; RaisePropertyChanged("GeoTextAnchoredSeg3", old, value, null); } }
        }

        public bool GeoTextAnchoredSeg4
        {
            get { return _geoTextAnchoredSeg4; }
            set { if (_geoTextAnchoredSeg4 != value) { bool old = _geoTextAnchoredSeg4; _geoTextAnchoredSeg4 = value; RaisePropertyChanged("GeoTextAnchoredSeg4", old, value, null); } }
        }

        /// <summary>
        /// The bolt placement, then, from bolt format version 1.002, the pile rotation and the four
        /// anchored-edge flags; older files keep their defaults.
        /// </summary>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);
            double version = shDoc.getVersionMetadata("RFC_BOLT_VERSION_LABEL");
            if (version >= SLIDE_BOLT_APP_PROPS_VERSION)
            {
                _rspileRotation = shObject.ReadDouble();
                _geoTextAnchoredSeg1 = shObject.ReadBoolean();
                _geoTextAnchoredSeg2 = shObject.ReadBoolean();
                _geoTextAnchoredSeg3 = shObject.ReadBoolean();
                _geoTextAnchoredSeg4 = shObject.ReadBoolean();
            }
        }

        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            shObject.Write(_rspileRotation);
            shObject.Write(_geoTextAnchoredSeg1);
            shObject.Write(_geoTextAnchoredSeg2);
            shObject.Write(_geoTextAnchoredSeg3);
            shObject.Write(_geoTextAnchoredSeg4);
            return shObject;
        }
    }
}
