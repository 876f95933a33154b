/*
 * Holds a user-defined hydraulic model as three editable point lists (permeability, water content
 * and degree of saturation), plus a UUID and a water-content input choice. The constructor gives
 * each instance a new GUID and seeds every list with one default point. clone and copyFrom
 * deep-copy the lists point by point and carry the source UUID, so copies keep the same identity.
 * toXML writes each list as a child element with one "one_node" per point, and fromXML rebuilds
 * only those lists whose element is present. ConvertToUnit passes the unit change on to every
 * point.
 */
using LORRAVIA;
using System;
using System.Collections.ObjectModel;

namespace RS3
{
    /// <summary>
    ///  A custom hydraulic model.
    /// </summary>
    public class CustomHydraulicModel : HydraulicModel
    {
        #region fields
        //fields
        private DelayedObservableCollection<PermeabilityPoint> _permeabilityPoints;
        /// <summary>
        /// The point-list fields are filled lazily by their property getters. fromXML and
        /// ConvertToUnit use the fields directly and rely on the constructor having created them
        /// through initializeLists.
        /// </summary>
        private DelayedObservableCollection<WaterContentPoint> _waterContentPoints;
        private DelayedObservableCollection<DegreeSaturationPoint> _degreeSaturationPoints;
        #endregion

        #region constructors
        //constructors

        /// <summary>
        /// Constructor 1. Create a custom hydraulic model with specified name.
        /// </summary>
        /// <param name="name">Hydraulic model name</param>
        public CustomHydraulicModel(string name): base(name, null)
        {
            // The base is given a null material, so this model's data lives only in its point
            // lists; copyFrom can later copy a material reference in.
            Name = name;
            // Only construction makes a new identity; clone and copyFrom overwrite this GUID with
            // the source's.
            UUID = Guid.NewGuid().ToString();
            initializeLists();
        }
        #endregion

        #region methods (public, private)
        //methods (public, private)

        /// <summary>
        /// A way to distinguish copies of CustomHydraulicModels. Important for
        /// material library operations, override menus, etc.
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// Each getter creates its list on first access, so a new model starts with exactly one
        /// default point per list.
        /// </summary>
        private void initializeLists()
        {
            PermeabilityPoints.Add(new PermeabilityPoint());
            WaterContentPoints.Add(new WaterContentPoint());
            DegreeSaturationPoints.Add(new DegreeSaturationPoint());
        }
        #endregion

        #region methods (public)
        //methods (public)

        /// <summary>
        /// Clone this custom hydraulic model.
        /// </summary>
        /// <returns>CustomHydraulicModel</returns>
        public override HydraulicModel clone()
        {
            // The constructor creates a new UUID and seeded one-point lists; both are replaced
            // below.
            CustomHydraulicModel temp = new CustomHydraulicModel(Name);

            temp.Name = Name;
            temp.UseAirEntryPressure = UseAirEntryPressure;
            temp.AirEntryPressure = AirEntryPressure;
            // Keeping the UUID lets a clone be matched with its source.
            temp.UUID = UUID;

            // A new list replaces the seeded one, and each point is cloned rather than shared, so
            // editing the copy's points does not touch the source.
            temp.PermeabilityPoints = new DelayedObservableCollection<PermeabilityPoint>();
            foreach (PermeabilityPoint p in PermeabilityPoints)
            {
                temp.PermeabilityPoints.Add(p.clone());
            }

            temp.WaterContentPoints = new DelayedObservableCollection<WaterContentPoint>();
            foreach (WaterContentPoint w in WaterContentPoints)
            {
                temp.WaterContentPoints.Add(w.clone());
            }

            temp.DegreeSaturationPoints = new DelayedObservableCollection<DegreeSaturationPoint>();
            foreach (DegreeSaturationPoint d in DegreeSaturationPoints)
            {
                temp.DegreeSaturationPoints.Add(d.clone());
            }

            // WCInput is a plain auto-property, so copying it raises no change notification.
            temp.WCInput = WCInput;

            return temp;
        }

        /// <summary>
        /// Copy fields from a CustomHydraulicModel temp.
        /// </summary>
        /// <param name="temp">CustomHydraulicModel</param>
        public override void copyFrom(HydraulicModel temp)
        {
            // Any other model type is ignored, and nothing on this instance changes.
            if (temp is CustomHydraulicModel)
            {
                CustomHydraulicModel cl = temp as CustomHydraulicModel;

                // Only the material reference is copied, so both models point to the same
                // MaterialData.
                material = cl.material;

                Name = cl.Name;
                UseAirEntryPressure = cl.UseAirEntryPressure;
                AirEntryPressure = cl.AirEntryPressure;
                UUID = cl.UUID;

                // New collections go in through the setters, which raise a change notification
                // whenever the new list differs from the old one; they are then filled with cloned
                // points.
                PermeabilityPoints = new DelayedObservableCollection<PermeabilityPoint>();
                WaterContentPoints = new DelayedObservableCollection<WaterContentPoint>();
                DegreeSaturationPoints = new DelayedObservableCollection<DegreeSaturationPoint>();

                foreach (PermeabilityPoint p in cl.PermeabilityPoints)
                {
                    PermeabilityPoints.Add(p.clone());
                }
                foreach (WaterContentPoint w in cl.WaterContentPoints)
                {
                    WaterContentPoints.Add(w.clone());
                }
                foreach (DegreeSaturationPoint d in cl.DegreeSaturationPoints)
                {
                    DegreeSaturationPoints.Add(d.clone());
                }

                WCInput = cl.WCInput;
            }
        }

        /// <summary>
        /// Restore the fields to the global default variables.
        /// </summary>
        /// <param name="units">Project units</param>
        public override void restoreDefaults(Units units)
        {
            UseAirEntryPressure = true;
            AirEntryPressure = 0.0;

            // Clearing and refilling keeps the same collection instances, so anything bound to
            // them stays attached. Each list ends with one default point.
            PermeabilityPoints.Clear();
            PermeabilityPoints.Add(new PermeabilityPoint());

            WaterContentPoints.Clear();
            WaterContentPoints.Add(new WaterContentPoint());

            DegreeSaturationPoints.Clear();
            DegreeSaturationPoints.Add(new DegreeSaturationPoint());

            WCInput = HydraulicData.WCInputType.WATERCONTENT;
        }

        /// <summary>
        /// Produces an XML representation of this hydraulic model.
        /// </summary>
        /// <returns>XObjectElement</returns>
        public override XObjectElement toXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            // The base writes the shared hydraulic fields before the custom data is added.
            base.toXML(xGWModel, xDoc);

            // UUID
            xGWModel.Item("UUID", UUID);

            //points
            XObjectElement xPermPoints = new XObjectElement("PermeabilityPoints", typeof(ObservableCollection<PermeabilityPoint>));
            // Each point is written as a "one_node" child tagged with the point's runtime type.
            // fromXML reads the children back in order, so point order is kept.
            foreach (PermeabilityPoint p in PermeabilityPoints)
            {
                xPermPoints.Add(p.toXML(new XObjectElement("one_node", p.GetType()), xDoc));
            }
            xGWModel.Add(xPermPoints);

            XObjectElement xWCPoints = new XObjectElement("WaterContentPoints", typeof(ObservableCollection<WaterContentPoint>));
            foreach (WaterContentPoint p in WaterContentPoints)
            {
                xWCPoints.Add(p.toXML(new XObjectElement("one_node", p.GetType()), xDoc));
            }
            xGWModel.Add(xWCPoints);


            XObjectElement xDegSatPoints = new XObjectElement("DegreeSaturationPoints", typeof(ObservableCollection<DegreeSaturationPoint>));
            foreach (DegreeSaturationPoint p in DegreeSaturationPoints)
            {
                xDegSatPoints.Add(p.toXML(new XObjectElement("one_node", p.GetType()), xDoc));
            }
            xGWModel.Add(xDegSatPoints);

            // The enum is stored as an int, and fromXML casts it back.
            xGWModel.Item("WCInput", (int)WCInput);

            return xGWModel;
        }

        /// <summary>
        /// Reads the XML representation of this hydraulic model.
        /// </summary>
        /// <param name="xGWModel">XObjectElement</param>
        public override void fromXML(XObjectElement xGWModel, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xGWModel, xDoc);

            // The current UUID is passed as the fallback value for the read.
            UUID = xGWModel.Item("UUID", UUID);

            XObjectElement xPermPoints = xGWModel.ObjectElement("PermeabilityPoints");
            // If the element is absent, the existing list (for example the constructor's single
            // default point) is kept. If it is present but has no children, the list ends up
            // empty.
            if (xPermPoints is not null)
            {
                // Clearing the field keeps the same collection instance, and no PropertyChanged is
                // raised for the list property.
                _permeabilityPoints.Clear();
                foreach (XObjectElement xPt in xPermPoints.ObjectElements())
                {
                    // Each point starts from its constructor defaults before its element is read
                    // into it.
                    PermeabilityPoint pt = new PermeabilityPoint();
                    pt.fromXML(xPt, xDoc);
                    _permeabilityPoints.Add(pt);
                }
            }

            XObjectElement xWCPoints = xGWModel.ObjectElement("WaterContentPoints");
            if (xWCPoints is not null)
            {
                _waterContentPoints.Clear();
                foreach (XObjectElement xPt in xWCPoints.ObjectElements())
                {
                    WaterContentPoint pt = new WaterContentPoint();
                    pt.fromXML(xPt, xDoc);
                    _waterContentPoints.Add(pt);
                }
            }

            XObjectElement xDegSatPoints = xGWModel.ObjectElement("DegreeSaturationPoints");
            if (xDegSatPoints is not null)
            {
                _degreeSaturationPoints.Clear();
                foreach (XObjectElement xPt in xDegSatPoints.ObjectElements())
                {
                    DegreeSaturationPoint pt = new DegreeSaturationPoint();
                    pt.fromXML(xPt, xDoc);
                    _degreeSaturationPoints.Add(pt);
                }
            }

            WCInput = (HydraulicData.WCInputType)xGWModel.Item("WCInput", (int)WCInput);
        }

        /// <summary>
        /// Convert Units
        /// </summary>
        /// <param name="oldUnit">The units being converted from</param>
        /// <param name="newUnit">The units being converted to</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // The base converts its own fields; the points then convert their values.
            base.ConvertToUnit(oldUnit, newUnit);

            // Each point converts its own values. For example, a DegreeSaturationPoint converts
            // only MatricSuction as a pressure and leaves DegreeOfSaturation unchanged.
            foreach (PermeabilityPoint pt in _permeabilityPoints)
            {
                pt.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (WaterContentPoint pt in _waterContentPoints)
            {
                pt.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (DegreeSaturationPoint pt in _degreeSaturationPoints)
            {
                pt.ConvertToUnit(oldUnit, newUnit);
            }
        }
        #endregion

        #region properties
        //properties
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        /// <summary>
        /// Marks this model as user-defined, whereas the analytic models use parameters.
        /// </summary>
        public override bool IsCustom=>true;

        public override bool UseAirEntryPressure
        {
            get => base.UseAirEntryPressure;
            set => base.UseAirEntryPressure = value;
        }

        public override double AirEntryPressure
        {
            get => base.AirEntryPressure;
            set => base.AirEntryPressure = value;
        }

        public HydraulicData.WCInputType WCInput { get; set; }

        /// <summary>
        /// Only this list carries a DisplayProperty; the water content and degree of saturation
        /// lists have none.
        /// </summary>
        [DisplayProperty("Edit User Defined Model", nameof(PermeabilityPoints))]
        public DelayedObservableCollection<PermeabilityPoint> PermeabilityPoints
        {
            get
            {
                // A null field is replaced with an empty list, so this getter never returns null.
                if (_permeabilityPoints is null)
                {
                    _permeabilityPoints = new DelayedObservableCollection<PermeabilityPoint>();
                }

                return _permeabilityPoints;
            }
            set
            {
                // The setter assigns and notifies when the field is null or not Equal to the
                // value. Unlike the scalar parameters, it passes no previous or new value to
                // RaisePropertyChanged.
                if ((_permeabilityPoints is null) || !_permeabilityPoints.Equals(value))
                {
                    _permeabilityPoints = value;
                    RaisePropertyChanged(nameof(PermeabilityPoints));
                }
            }
        }

        /// <summary>
        /// Same lazy-create and notify-on-change pattern as PermeabilityPoints.
        /// </summary>
        public DelayedObservableCollection<WaterContentPoint> WaterContentPoints
        {
            get
            {
                if (_waterContentPoints is null)
                {
                    _waterContentPoints = new DelayedObservableCollection<WaterContentPoint>();
                }

                return _waterContentPoints;
            }
            set
            {
                if ((_waterContentPoints is null) || !_waterContentPoints.Equals(value))
                {
                    _waterContentPoints = value;
                    RaisePropertyChanged(nameof(WaterContentPoints));
                }
            }
        }

        /// <summary>
        /// Same lazy-create and notify-on-change pattern as PermeabilityPoints.
        /// </summary>
        public DelayedObservableCollection<DegreeSaturationPoint> DegreeSaturationPoints
        {
            get
            {
                if (_degreeSaturationPoints is null)
                {
                    _degreeSaturationPoints = new DelayedObservableCollection<DegreeSaturationPoint>();
                }

                return _degreeSaturationPoints;
            }
            set
            {
                if ((_degreeSaturationPoints is null) || !_degreeSaturationPoints.Equals(value))
                {
                    _degreeSaturationPoints = value;
                    RaisePropertyChanged(nameof(DegreeSaturationPoints));
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates the hydraulic property tree for this model.
        /// </summary>
        /// <param name="proj">The staged project.</param>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree holds only this model, with no parameter group whatever proj is. The
            // Brooks-Corey, Fredlund-Xing and Gardner models, by contrast, add one when a project
            // is given.
            RFCPropertyTree result = new RFCPropertyTree(this);
            return result;
        }
    }
}
