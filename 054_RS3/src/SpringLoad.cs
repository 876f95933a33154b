/*
 * Spring load holding force and stiffness components along x, y and z, plus a list of load points.
 * Defaults are 10 for each force and 30000 for each stiffness. It supports copying, resetting and
 * XML persistence tagged with a load version label. Loading leaves the current values when that
 * label is missing or older than 1.002. Property setters raise change notifications only when the
 * value actually changes.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using Newtonsoft.Json.Linq;
using LORRAVIA;
using System.Collections.ObjectModel;



namespace RS3
{ 
    public class SpringLoad : Load
    {

        /// <summary>
        /// These back the six public properties; restoreDefaults resets them but not Points.
        /// </summary>
        private double _forcex, _forcey, _forcez, _stiffx, _stiffy, _stiffz;
        public ObservableCollection<LoadPoint> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                RaisePropertyChanged("Points");
            }
        }
        private ObservableCollection<LoadPoint> _points = new ObservableCollection<LoadPoint>();

        public SpringLoad()
        {
            _forcex = 10.0;
            _forcey = 10.0;
            _forcez = 10.0;
            _stiffx = 30000.0;
            _stiffy = 30000.0;
            _stiffz = 30000.0;
        }
        /// <summary>
        /// Delegates to copyFrom, so Points becomes a new collection holding the same LoadPoint
        /// items.
        /// </summary>
        public SpringLoad(SpringLoad other)
        {
            copyFrom(other);
        }

        #region Methods

        /// <summary>
        /// Points is a new collection with the same LoadPoint instances. Edits to a point show in
        /// both loads, but adding or removing points does not.
        /// </summary>
        public override Load clone()
        {
            return new SpringLoad()
            {
                _forcex = this._forcex,
                _forcey = this._forcey,
                _forcez = this._forcez,
                _stiffx = this._stiffx,
                _stiffy = this._stiffy,
                _stiffz = this._stiffz,
                Points = new ObservableCollection<LoadPoint>(this.Points)
            };

        }


        /// <summary>
        /// Expects a SpringLoad and reads it through the public properties rather than the fields.
        /// </summary>
        public override void copyFrom(Load temp)
        {
            SpringLoad load = temp as SpringLoad;
            this._forcex = load.Forcex;
            this._forcey = load.Forcey;
            this._forcez = load.Forcez;
            this._stiffx = load.Stiffx;
            this._stiffy = load.Stiffy;
            this._stiffz = load.Stiffz;
            this.Points = new ObservableCollection<LoadPoint>(load.Points);
        }

        /// <summary>
        /// Resets the six components to the constructor values; Points is left as it is and unit is
        /// not used.
        /// </summary>
        public override void restoreDefaults(Units unit = null)
        {
            _forcex = 10.0;
            _forcey = 10.0;
            _forcez = 10.0;
            _stiffx = 30000.0;
            _stiffy = 30000.0;
            _stiffz = 30000.0;
        }



        public override XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // Records load version 1.002 in the document, the minimum version fromXML accepts.
            xDoc.addVersionMetadata("RFC_LOAD_VERSION_LABEL", 1.002, "F3");
            xLoad.Item("Forcex", _forcex);
            xLoad.Item("Forcey", _forcey);
            xLoad.Item("Forcez", _forcez);
            xLoad.Item("Stiffx", _stiffx);
            xLoad.Item("Stiffy", _stiffy);
            xLoad.Item("Stiffz", _stiffz);

            // The container and each point are both named UniformPoint, matching the names fromXML
            // looks up.
            XObjectElement xLoadData = new XObjectElement("UniformPoint", typeof(ObservableCollection<LoadPoint>));
            foreach (var p in _points)
            {
                xLoadData.Add(p.toXML(new XObjectElement("UniformPoint", p.GetType()), xDoc));
            }
            xLoad.Add(xLoadData);
            return xLoad;
        }

        public override void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            // NaN means the file has no version label. In that case, and for versions below 1.002,
            // every value stays unchanged.
            var ver = xDoc.getVersionMetadata("RFC_LOAD_VERSION_LABEL");
            if(double.IsNaN(ver))
                return;
            else if(ver < 1.002)
                return;

            _forcex = xLoad.Item("Forcex", _forcex);
            _forcey = xLoad.Item("Forcey", _forcey);
            _forcez = xLoad.Item("Forcez", _forcez);
            _stiffx = xLoad.Item("Stiffx", _stiffx);
            _stiffy = xLoad.Item("Stiffy", _stiffy);
            _stiffz = xLoad.Item("Stiffz", _stiffz);

            // l tracks the point just appended, so each new LoadPoint is filled from its element
            // in file order after any points already present.
            int l = 0;
            var xLoadData = xLoad.ObjectElement("UniformPoint");
            if (xLoadData != null)
            {
                foreach (var el in xLoadData.ObjectElements())
                {
                    _points.Add(new LoadPoint());
                    _points[l].fromXML(el, xDoc);
                    l++;
                }
            }
        }

        /// <summary>
        /// Empty, so forces and stiffnesses keep their numeric values when units change.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Forcex is the only property marked searchable. Its notification, like the others, passes
        /// the field name with the old and new values.
        /// </summary>
        [SearchableProperty(true, true)]
        public double Forcex
        {
            get { return _forcex; }
            set
            {
                if (this._forcex != value)
                {
                    var oldval = _forcex;
                    _forcex = value;
                    RaisePropertyChanged("_forcex", oldval, value);
                }

            }
        }

        public double Forcey
        {
            get { return _forcey; }
            set
            {
                if (this._forcey != value)
                {
                    var oldval = _forcey;
                    _forcey = value;
                    RaisePropertyChanged("_forcey", oldval, value);
                }

            }
        }

        public double Forcez
        {
            get { return _forcez; }
            set
            {
                if (this._forcez != value)
                {
                    var oldval = _forcez;
                    _forcez = value;
                    RaisePropertyChanged("_forcez", oldval, value);
                }

            }
        }

        public double Stiffx
        {
            get { return _stiffx; }
            set
            {
                if (this._stiffx != value)
                {
                    var oldval = _stiffx;
                    _stiffx = value;
                    RaisePropertyChanged("_stiffx", oldval, value);
                }

            }
        }

        public double Stiffy
        {
            get { return _stiffy; }
            set
            {
                if (this._stiffy != value)
                {
                    var oldval = _stiffy;
                    _stiffy = value;
                    RaisePropertyChanged("_stiffy", oldval, value);
                }

            }
        }

        public double Stiffz
        {
            get { return _stiffz; }
            set
            {
                if (this._stiffz != value)
                {
                    var oldval = _stiffz;
                    _stiffz = value;
                    RaisePropertyChanged("_stiffz", oldval, value);
                }

            }
        }

        #endregion



    }
}
