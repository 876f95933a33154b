/*
 * Holds the settings shared by anisotropic linear strength models: four angle parameters (A1, A2,
 * B1, B2), a choice of how anisotropy is defined, a plane direction, a selected surface ID and a
 * base material ID. The constructor binds a surface-lookup delegate from the owning project, and
 * AnisoSurfs calls it on each read so the list of candidate surfaces follows the current model.
 * toXML and fromXML use the same keys, and both call the base class first. restoreDefaults and
 * fromXML write the fields directly, so they raise no property-change events; the property setters
 * do raise them.
 */
#nullable disable
using System;
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Abstract, so each concrete model supplies the rest of the strength behaviour and inherits
    /// these parameters, their persistence and their unit conversion.
    /// </summary>
    public abstract class AnisotropicLinearBase : MaterialStrength
    {
        /// <summary>
        /// Chooses between a plane direction (PlaneDefinition) and a surface picked from the model
        /// (SelectedSurfID). Both values are stored and saved whichever mode is active.
        /// </summary>
        public enum eSurfaceDefinition 
        {
            [DescriptionWithFileLabel("Plane Definition", "PlaneDefinition")]PLANE_DEFINITION,
            [DescriptionWithFileLabel("Surface", "Surface")] SURFACE
        }

        private double _a1Parameter;
        private double _a2Parameter;
        private double _b1Parameter;
        private double _b2Parameter;
        private eSurfaceDefinition _anisotropyDefinition;
        private PlanarDirection _planeDefinition;
        /// <summary>
        /// Bound to the model graph's getAnisotropicSurfaces only when the owning project is an
        /// RS3Project; otherwise null, and AnisoSurfs then returns an empty list.
        /// </summary>
        private Func<List<GeometryNode>> _getAnisoSurfsFunction;
        private string _selectedSurfID;
        /// <summary>
        /// Not written by toXML, not read by fromXML and not changed by restoreDefaults; it only
        /// changes through its property setter.
        /// </summary>
        private int _baseMatID;

        /// <summary>
        /// Going through the PlaneDefinition setter means a change notification is raised, and the
        /// new PlanarDirection is always non-null, so toXML and fromXML can call into it.
        /// </summary>
        protected AnisotropicLinearBase(MaterialData m) : base(m)
        {
            _selectedSurfID = string.Empty;
            if (m.StagedProject is RS3Project proj)
            {
                _getAnisoSurfsFunction = proj.RS3ModelGraph.getAnisotropicSurfaces;
            }
            else
            {
                _getAnisoSurfsFunction = null;
            }
            PlaneDefinition = new PlanarDirection();
        }

        /// <summary>
        /// Fields are assigned directly, so no property-change events fire. The plane is replaced
        /// with a fresh instance rather than reset in place. Unsaturated-soil settings are reset
        /// through the base class's UnsaturatedSoil object.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            IsPlastic = false;
            _a1Parameter = 0;
            _a2Parameter = 0;
            _b1Parameter = 0;
            _b2Parameter = 0;
            _anisotropyDefinition = eSurfaceDefinition.PLANE_DEFINITION;
            _planeDefinition = new PlanarDirection();
            _selectedSurfID = string.Empty;
            base.UnsaturatedSoil.restoreDefaults(units);
        }

        /// <summary>
        /// Keys come from nameof, so renaming a property changes the key it is saved under, and
        /// files saved before the rename would no longer supply that value.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item(nameof(A1Parameter), _a1Parameter);
            xStrength.Item(nameof(A2Parameter), _a2Parameter);
            xStrength.Item(nameof(B1Parameter), _b1Parameter);
            xStrength.Item(nameof(B2Parameter), _b2Parameter);
            xStrength.Item(nameof(AnisotropyDefinition), _anisotropyDefinition);
            var xPlaneDef = new XObjectElement("PlaneDefinition", typeof(PlanarDirection));
            xStrength.Add(_planeDefinition.toXML(xPlaneDef, xDoc));
            xStrength.Item(nameof(SelectedSurfID), _selectedSurfID);
            return xStrength;
        }

        /// <summary>
        /// Each Item read passes the current field value as its second argument, and the result is
        /// written straight to the field without a notification.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _a1Parameter = xStrength.Item(nameof(A1Parameter), _a1Parameter);
            _a2Parameter = xStrength.Item(nameof(A2Parameter), _a2Parameter);
            _b1Parameter = xStrength.Item(nameof(B1Parameter), _b1Parameter);
            _b2Parameter = xStrength.Item(nameof(B2Parameter), _b2Parameter);
            _anisotropyDefinition = xStrength.Item(nameof(AnisotropyDefinition), _anisotropyDefinition);
            // The plane is read in place into the existing PlanarDirection instance, and only when
            // a "PlaneDefinition" element exists; if it is absent, the current plane is kept.
            var xPlaneDef = xStrength.ObjectElement("PlaneDefinition");
            if (xPlaneDef != null)
            {
                _planeDefinition.fromXML(xPlaneDef, xDoc);
            }
            _selectedSurfID = xStrength.Item(nameof(SelectedSurfID), _selectedSurfID);
        }

        /// <summary>
        /// The base class converts its own values first. Then each of the four parameters goes
        /// through SpecialConversions tagged as ANGLE.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _a1Parameter = LORRAVIA.Units.SpecialConversions(_a1Parameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
            _a2Parameter = LORRAVIA.Units.SpecialConversions(_a2Parameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
            _b1Parameter = LORRAVIA.Units.SpecialConversions(_b1Parameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
            _b2Parameter = LORRAVIA.Units.SpecialConversions(_b2Parameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
        }

        [DisplayProperty("A1 Parameter", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE)]
        public double A1Parameter
        {
            get => _a1Parameter;
            // An event is raised only when the value actually changes, and it carries both the old
            // and the new value. The other setters in this class follow the same pattern.
            set
            {
                if (_a1Parameter != value)
                {
                    double old = _a1Parameter;
                    _a1Parameter = value;
                    RaisePropertyChanged(nameof(A1Parameter), old, value);
                }
            }
        }

        [DisplayProperty("A2 Parameter", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE)]
        public double A2Parameter
        {
            get => _a2Parameter;
            set
            {
                if (_a2Parameter != value)
                {
                    double old = _a2Parameter;
                    _a2Parameter = value;
                    RaisePropertyChanged(nameof(A2Parameter), old, value);
                }
            }
        }

        [DisplayProperty("B1 Parameter", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE)]
        public double B1Parameter
        {
            get => _b1Parameter;
            set
            {
                if (_b1Parameter != value)
                {
                    double old = _b1Parameter;
                    _b1Parameter = value;
                    RaisePropertyChanged(nameof(B1Parameter), old, value);
                }
            }
        }

        [DisplayProperty("B2 Parameter", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE)]
        public double B2Parameter
        {
            get => _b2Parameter;
            set
            {
                if (_b2Parameter != value)
                {
                    double old = _b2Parameter;
                    _b2Parameter = value;
                    RaisePropertyChanged(nameof(B2Parameter), old, value);
                }
            }
        }

        [DisplayProperty("Anisotropy Definition", nameof(AnisotropyDefinition))]
        [ComboProperty(typeof(eSurfaceDefinition))]
        [ResettingProperty]
        public eSurfaceDefinition AnisotropyDefinition
        {
            get => _anisotropyDefinition;
            set
            {
                if (_anisotropyDefinition != value)
                {
                    _anisotropyDefinition = value;
                    // Unlike the other setters, this raises the event with the property name only,
                    // without old and new values.
                    RaisePropertyChanged(nameof(AnisotropyDefinition));
                }
            }
        }

        [DisplayProperty("Plane Definition", nameof(PlaneDefinition))]
        public PlanarDirection PlaneDefinition
        {
            get => _planeDefinition;
            set
            {
                if (_planeDefinition != value)
                {
                    PlanarDirection old = _planeDefinition;
                    _planeDefinition = value;
                    RaisePropertyChanged(nameof(PlaneDefinition), old, value);
                }
            }
        }

        [DisplayProperty("Surface", nameof(AnisoSurfs))]
        [ListComboProperty(typeof(GeometryNode), nameof(GeometryNode.Name), nameof(SelectedSurfID), nameof(GeometryNode.UID))]
        public List<GeometryNode> AnisoSurfs
        {
            // Assignments are ignored; the list is always rebuilt by the getter.
            set { }
            get
            {
                // A new list is built on every read, either an empty one or whatever the bound
                // delegate returns at that moment.
                if (_getAnisoSurfsFunction == null)
                {
                    return new List<GeometryNode>();
                }
                else
                {
                    return _getAnisoSurfsFunction();
                }
            }
        }

        public string SelectedSurfID
        {
            get => _selectedSurfID;
            set
            {
                if (_selectedSurfID != value)
                {
                    string old = _selectedSurfID;
                    _selectedSurfID = value;
                    RaisePropertyChanged(nameof(this.SelectedSurfID), old, value);
                }
            }
        }

        public int BaseMatID
        {
            get => _baseMatID;
            set
            {
                if (_baseMatID != value)
                {
                    int old = _baseMatID;
                    _baseMatID = value;
                    RaisePropertyChanged(nameof(BaseMatID), old, value);
                }
            }
        }

    }
}
