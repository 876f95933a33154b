/*
 * Mirrors the 2D control's snap settings for a docked panel captioned "Snap". Initialize stores
 * the control, pushes the panel's default stickyness values to it, builds the unit label and icon
 * paths, and reads the control's active snap modes into the per-type flags; every setter writes
 * through to the stored control, so Initialize must come first. Each per-type flag setter adds its
 * snap type to or removes it from the control's ActiveSnapModes, keeping flags and collection in
 * step while changes go through these properties. UpdateSnapTol derives the object snap base
 * length from the extent of the current entities.
 */
using CADModelSpace;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using devDept.Geometry;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using Tooler.Utils;

namespace CADModelSpace2D
{
	public class SnappingViewModel : LORRAVIA.PropertyChangedRaiser, IMVVMDockingProperties
	{
		//Recommended Values:
		//GridSnapStickyness = 0.2
		//ObjectSnapStickyness = 1

		private CAD2DControl _CAD2DMV;

		/// <summary>
		/// Passed with _UnitType to GetUnitString to build the short unit label.
		/// </summary>
		public Units Units { get; private set; } = new Units();
		private Unit.UnitType _UnitType = Unit.UnitType.LENGTH;

        #region Constructors
        public SnappingViewModel()
		{ //Default Constructor

			// Only the caption is set here; the docking TargetName is fixed to "DrawToolGroup" and
			// its setter ignores any value.
			Caption = "Snap";
		}
        #endregion

        #region Implementation of IMVVMDockingProperties

        /// <summary>
        /// FrameworkElement.Name of the View
        /// </summary>
        string IMVVMDockingProperties.TargetName { get { return "DrawToolGroup"; } set { } }
		public string Caption { get; set; }

        #endregion
        public void Initialize(CAD2DControl cadMV)
		{
			_CAD2DMV = cadMV;
			// The control snaps with the panel's stickyness from the start; the setters pass on
			// later changes, and those of the grid and object snap switches.
			_CAD2DMV.GridSnapStickyness = _GridSnapStickyness;
			_CAD2DMV.ObjectSnapStickyness = _ObjectSnapStickyness;

			// The UnitText setter stores the bare label; its getter adds the parentheses.
			UnitText = LORRAVIA.Units.GetUnitString(_UnitType, Units, LORRAVIA.Units.LabelLength.SHORT);

			CircleDarkSVG = AuxVisualElements.GetSVGRelativeURI(this.GetType().Assembly.GetName().Name, @"Icons/Snap", @"circle_dark.svg");
			CircleLightSVG = AuxVisualElements.GetSVGRelativeURI(this.GetType().Assembly.GetName().Name, @"Icons/Snap", @"circle_light.svg");
			TestSVG = AuxVisualElements.GetSVGRelativeURI(this.GetType().Assembly.GetName().Name, @"Icons", @"snap.svg");


			RaisePropertyChanged(nameof(SnappingViewModel) + ".Initialize");
			// Must follow the assignment of _CAD2DMV, since it reads the control's
			// ActiveSnapModes.
			InitializeSnapModes();
		}

		public void UpdateSnapTol()
		{
			// With no entities there is no bounding box, so the previous base length is kept.
			if (!_CAD2DMV.Entities.Any()) return;

			MiscUtils.GetBoundingBox(_CAD2DMV.Entities, out Point3D min, out Point3D max);
			var len = Point3D.Distance(min, max);
			// One percent of the bounding box diagonal: a box from (0,0,0) to (300,400,0) has
			// diagonal 500, giving 5.00; a diagonal of 123.456 gives 1.23456, rounded to 1.23.
			double tol = len * 1E-2;
			// Assigned through the property so the control receives the value and a change is
			// raised only when it differs.
			ObjectSnapBaseLength = Misc.RoundToDecimalPlaces(tol, 2);
		}

		private void InitializeSnapModes()
		{
			// Flags are set on the backing fields so the setters do not add modes back into the
			// collection being read; this loop only turns flags on, never off.
			foreach (var snapMode in _CAD2DMV.ActiveSnapModes)
			{
				switch (snapMode)
				{
					case CAD2DControl.objectSnapType.Vertex:
					_IsVertexSnapOn = true;
					break;
					case CAD2DControl.objectSnapType.Edge:
					_IsEdgeSnapOn = true;
					break;
					case CAD2DControl.objectSnapType.End:
					_IsEndSnapOn = true;
					break;
					case CAD2DControl.objectSnapType.Mid:
					_IsMidSnapOn = true;
					break;
					case CAD2DControl.objectSnapType.Center:
					_IsCentreSnapOn = true;
					break;
					case CAD2DControl.objectSnapType.Quad:
					_IsQuadSnapOn = true;
					break;
					default:
					break;
				}
			}
			// Raised for all six because the fields above changed without going through the
			// setters.
			RaisePropertyChanged(nameof(IsVertexSnapOn));
			RaisePropertyChanged(nameof(IsEdgeSnapOn));
			RaisePropertyChanged(nameof(IsEndSnapOn));
			RaisePropertyChanged(nameof(IsMidSnapOn));
			RaisePropertyChanged(nameof(IsCentreSnapOn));
			RaisePropertyChanged(nameof(IsQuadSnapOn));
		}

		#region Properties



		#region GridSnap

		public bool IsGridSnapOn
		{
			get
			{
				return _IsGridSnapOn;
			}
			set
			{
				// Each toggle compares first, so assigning the current value neither touches the
				// control nor raises a change.
				if (_IsGridSnapOn != value)
				{
					_IsGridSnapOn = value;
					_CAD2DMV.GridSnapOn = value;
					RaisePropertyChanged(nameof(IsGridSnapOn));
				}
			}
		}
		bool _IsGridSnapOn;

		public double GridSnapStickyness
		{
			get
			{
				return _GridSnapStickyness;
			}
			set
			{
				if (_GridSnapStickyness != value)
				{
					_GridSnapStickyness = value;
					_CAD2DMV.GridSnapStickyness = value;
					RaisePropertyChanged(nameof(GridSnapStickyness));
				}
			}
		}
		/// <summary>
		/// Field initializer, so the value exists before Initialize copies it to the control.
		/// </summary>
		private double _GridSnapStickyness = 0.2;

		public double GridSnapBaseLength
		{
			get
			{
				// Read live from the active viewport's grid step and rounded to two places;
				// nothing here raises a change, so bindings see a new step only when they read it
				// again.
				return Misc.RoundToDecimalPlaces(_CAD2DMV.ActiveViewport.Grid.Step, 2);
			}
		}

		#endregion

		#region ObjectSnap

		public bool IsObjectSnapOn
		{
			get
			{
				return _IsObjectSnapOn;
			}
			set
			{
				if (_IsObjectSnapOn != value)
				{
					_IsObjectSnapOn = value;
					_CAD2DMV.ObjectSnapOn = value;
					RaisePropertyChanged(nameof(IsObjectSnapOn));
				}
			}
		}
		bool _IsObjectSnapOn;

		public bool IsVertexSnapOn
		{
			get
			{
				return _IsVertexSnapOn;
			}
			set
			{
				if (_IsVertexSnapOn != value)
				{
					_IsVertexSnapOn = value;
					// True adds the Vertex type to the control's active modes, false removes it;
					// the other per-type setters below follow the same pattern.
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.Vertex);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.Vertex);
					RaisePropertyChanged(nameof(IsVertexSnapOn));
				}
			}
		}
		private bool _IsVertexSnapOn;

		public bool IsEdgeSnapOn
		{
			get
			{
				return _IsEdgeSnapOn;
			}
			set
			{
				if (_IsEdgeSnapOn != value)
				{
					_IsEdgeSnapOn = value;
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.Edge);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.Edge);
					RaisePropertyChanged(nameof(IsEdgeSnapOn));
				}
			}
		}
		private bool _IsEdgeSnapOn;

		public bool IsEndSnapOn
		{
			get
			{
				return _IsEndSnapOn;
			}
			set
			{
				if (_IsEndSnapOn != value)
				{
					_IsEndSnapOn = value;
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.End);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.End);
					RaisePropertyChanged(nameof(IsEndSnapOn));
				}
			}
		}
		private bool _IsEndSnapOn;

		public bool IsMidSnapOn
		{
			get
			{
				return _IsMidSnapOn;
			}
			set
			{
				if (_IsMidSnapOn != value)
				{
					_IsMidSnapOn = value;
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.Mid);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.Mid);
					RaisePropertyChanged(nameof(IsMidSnapOn));
				}
			}
		}
		private bool _IsMidSnapOn;

		public bool IsCentreSnapOn //Center is conflicting with another property so went with Centre
		{
			get
			{
				return _IsCentreSnapOn;
			}
			set
			{
				if (_IsCentreSnapOn != value)
				{
					_IsCentreSnapOn = value;
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.Center);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.Center);
					RaisePropertyChanged(nameof(IsCentreSnapOn));
				}
			}
		}
		private bool _IsCentreSnapOn;

		public bool IsQuadSnapOn
		{
			get
			{
				return _IsQuadSnapOn;
			}
			set
			{
				if (_IsQuadSnapOn != value)
				{
					_IsQuadSnapOn = value;
					if (value == true) _CAD2DMV.ActiveSnapModes.Add(CAD2DControl.objectSnapType.Quad);
					else _CAD2DMV.ActiveSnapModes.Remove(CAD2DControl.objectSnapType.Quad);
					RaisePropertyChanged(nameof(IsQuadSnapOn));
				}
			}
		}
		private bool _IsQuadSnapOn;

		public double ObjectSnapStickyness
		{
			get
			{
				return _ObjectSnapStickyness;
			}
			set
			{
				if (_ObjectSnapStickyness != value)
				{
					_ObjectSnapStickyness = value;
					_CAD2DMV.ObjectSnapStickyness = value;
					RaisePropertyChanged(nameof(ObjectSnapStickyness));
				}
			}
		}
		/// <summary>
		/// Default object snap stickyness, copied to the control in Initialize.
		/// </summary>
		private double _ObjectSnapStickyness = 1;
		private double _ObjectSnapBaseLength;
		public double ObjectSnapBaseLength
		{
			get { return _ObjectSnapBaseLength; }
			set
			{
				if (_ObjectSnapBaseLength != value)
				{
					_ObjectSnapBaseLength = value;
					// UpdateSnapTol also sets this, so a computed tolerance reaches the control
					// the same way as a typed one.
					_CAD2DMV.ObjectSnapBaseLength = _ObjectSnapBaseLength;
					RaisePropertyChanged(nameof(ObjectSnapBaseLength));
				}
			}
		}

		#endregion

		#region Set Units

		private string _UnitText ="";
		public string UnitText
		{
			get
			{
				// UNITLESS yields empty text; otherwise a stored label such as mm is shown as
				// (mm).
				if (_UnitType != Unit.UnitType.UNITLESS)
				{
					return "(" + _UnitText + ")";
				}
				return "";
			}
			set
			{
				if (_UnitText != value)
				{
					_UnitText = value;
					RaisePropertyChanged(nameof(UnitText));
				}
			}
		}
		public Unit.UnitType UnitType
		{
			get
			{
				return _UnitType;
			}
			set
			{
				if (_UnitType != value)
				{
					_UnitType = value;
					// Set through the UnitText property, which raises its own change only when the
					// label text differs.
					UnitText = LORRAVIA.Units.GetUnitString(_UnitType, Units, LORRAVIA.Units.LabelLength.SHORT);
					RaisePropertyChanged(nameof(UnitType));

				}
			}
		}

		#endregion

        #region SVG Paths

		/// <summary>
		/// Plain auto-properties without change notification; Initialize fills them before raising
		/// its own notification.
		/// </summary>
		public string CircleDarkSVG { get; set; }
		public string CircleLightSVG { get; set; }
		public string TestSVG { get; set; }

        #endregion


        #endregion


    }

}
