/*
 * Keeps a mesh's named density (LOW, MEDIUM, HIGH or CUSTOM) in step with its advanced sizing
 * values. Choosing a named density copies that preset's advanced values in. Changing any advanced
 * value re-matches them all against the three presets and lands on the first match, or on CUSTOM.
 * The presets are static instances reached only through virtual properties, so
 * Examine3FieldPointMeshSettings reuses the same matching logic with its own table. Values persist
 * as XML, read with version checks, or as a positional serial stream whose write and read order
 * must stay identical.
 */
using System;
using LORRAVIA;

namespace Examine3
{
	public class Examine3MeshSettings : PropertyChangedRaiser, IXMLConvertible
	{

		public enum eMeshDensity
		{
			[DescriptionWithFileLabel("Low", "Low")]
			LOW,
			[DescriptionWithFileLabel("Medium", "Medium")]
			MEDIUM,
			[DescriptionWithFileLabel("High", "High")]
			HIGH,
			[DescriptionWithFileLabel("Custom", "Custom")]
			CUSTOM
		}

		/// <summary>
		/// This equals the double machine epsilon and is used as an absolute tolerance. Values such
		/// as 10 and 10.000000000001 (difference 1e-12) therefore compare as different, so only
		/// near-identical values match a preset.
		/// </summary>
		private const double DoubleTolerance = 2.220446049250313e-16;

		protected eMeshDensity _meshDensity;
		protected eElementSize _meshElementSizeType;
		protected double _relativeMinElementSize;
		protected double _relativeMaxElementSize;
		/// <summary>
		/// These initializers also run for the static preset instances, so every preset carries
		/// absolute sizes 1 and 10. Those sizes are not compared while the size type is RELATIVE.
		/// </summary>
		protected double _absoluteMinElementSize = 1;
		protected double _absoluteMaxElementSize = 10;
		protected double _gradation1D;
		protected double _gradation2D;

		/// <summary>
		/// Presets are built through the protected parameterless constructor and assign fields
		/// directly. No setter, notification or preset matching runs during static initialization.
		/// </summary>
		private static Examine3MeshSettings _lowMeshSettingDefaults = new Examine3MeshSettings
		{
			_meshDensity = eMeshDensity.LOW,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 10,
			_relativeMaxElementSize = 50,
			_gradation1D = 0.5,
			_gradation2D = 0.5
		};

		private static Examine3MeshSettings _mediumMeshSettingDefaults = new Examine3MeshSettings
		{
			_meshDensity = eMeshDensity.MEDIUM,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 20,
			_relativeMaxElementSize = 100,
			_gradation1D = 0.5,
			_gradation2D = 0.5
		};

		private static Examine3MeshSettings _highMeshSettingDefaults = new Examine3MeshSettings
		{
			_meshDensity = eMeshDensity.HIGH,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 40,
			_relativeMaxElementSize = 200,
			_gradation1D = 0.5,
			_gradation2D = 0.5
		};

		/// <summary>
		/// Overridden by Examine3FieldPointMeshSettings. Every preset lookup in
		/// UpdateSettingsFromDensityChange and SetDensityFromAdvancedChange goes through these
		/// three properties.
		/// </summary>
		protected virtual Examine3MeshSettings LowMeshSettingsDefault
		{
			get
			{
				return _lowMeshSettingDefaults;
			}
		}

		protected virtual Examine3MeshSettings MediumMeshSettingsDefault
		{
			get
			{
				return _mediumMeshSettingDefaults;
			}
		}

		protected virtual Examine3MeshSettings HighMeshSettingsDefault
		{
			get
			{
				return _highMeshSettingDefaults;
			}
		}

		#region Public Properties

		public eMeshDensity MeshDensity
		{
			get { return _meshDensity; }
			set
			{
				// Only a real change copies preset values. This stops the re-entry from CopyFrom,
				// which assigns the same density back, from looping.
				if (_meshDensity != value)
				{
					_meshDensity = value;
					RaisePropertyChanged("MeshDensity");
					UpdateSettingsFromDensityChange();
				}
			}
		}

		public eElementSize MeshElementSizeType
		{
			get { return _meshElementSizeType; }
			set
			{
				if (_meshElementSizeType != value)
				{
					_meshElementSizeType = value;
					RaisePropertyChanged("MeshElementSizeType");
					// Every preset uses RELATIVE, so switching to any other size type makes this
					// re-match end on CUSTOM.
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double RelativeMinElementSize
		{
			get { return _relativeMinElementSize; }
			set
			{
				if (_relativeMinElementSize != value)
				{
					_relativeMinElementSize = value;
					RaisePropertyChanged("RelativeMinElementSize");
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double RelativeMaxElementSize
		{
			get { return _relativeMaxElementSize; }
			set
			{
				if (_relativeMaxElementSize != value)
				{
					_relativeMaxElementSize = value;
					RaisePropertyChanged("RelativeMaxElementSize");
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double AbsoluteMinElementSize
		{
			get { return _absoluteMinElementSize; }
			set
			{
				if (_absoluteMinElementSize != value)
				{
					_absoluteMinElementSize = value;
					RaisePropertyChanged("AbsoluteMinElementSize");
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double AbsoluteMaxElementSize
		{
			get { return _absoluteMaxElementSize; }
			set
			{
				if (_absoluteMaxElementSize != value)
				{
					_absoluteMaxElementSize = value;
					RaisePropertyChanged("AbsoluteMaxElementSize");
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double Gradation1D
		{
			get { return _gradation1D; }
			set
			{
				if (_gradation1D != value)
				{
					_gradation1D = value;
					RaisePropertyChanged("Gradation1D");
					SetDensityFromAdvancedChange();
				}
			}
		}

		public double Gradation2D
		{
			get { return _gradation2D; }
			set
			{
				if (_gradation2D != value)
				{
					_gradation2D = value;
					RaisePropertyChanged("Gradation2D");
					SetDensityFromAdvancedChange();
				}
			}
		}

		#endregion

		#region Public Constructors

		protected Examine3MeshSettings()
		{

		}

		/// <summary>
		/// Writes the field directly and then applies the preset, because assigning LOW through the
		/// setter on a fresh instance would be skipped: the field already holds LOW, the enum's
		/// zero value. With CUSTOM no preset is copied, so the relative sizes and gradations stay 0
		/// and the absolute sizes stay 1 and 10.
		/// </summary>
		public Examine3MeshSettings(eMeshDensity meshDensity)
		{
			_meshDensity = meshDensity;
			UpdateSettingsFromDensityChange();
		}

		/// <summary>
		/// The resulting density is re-derived from the copied values against this instance's own
		/// presets. Copying a field-point LOW into a base instance therefore ends on CUSTOM.
		/// </summary>
		public Examine3MeshSettings(Examine3MeshSettings otherSettings)
		{
			CopyFrom(otherSettings);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Density is assigned before the advanced values, and each changed advanced value
		/// re-matches the presets. The final density can therefore differ from
		/// otherSettings.MeshDensity.
		/// </summary>
		public void CopyFrom(Examine3MeshSettings otherSettings)
		{
			MeshDensity = otherSettings.MeshDensity;
			CopyAdvancedFrom(otherSettings);
		}

		public void CopyAdvancedFrom(Examine3MeshSettings otherSettings)
		{
			MeshElementSizeType = otherSettings.MeshElementSizeType;
			RelativeMinElementSize = otherSettings.RelativeMinElementSize;
			RelativeMaxElementSize = otherSettings.RelativeMaxElementSize;
			AbsoluteMinElementSize = otherSettings.AbsoluteMinElementSize;
			AbsoluteMaxElementSize = otherSettings.AbsoluteMaxElementSize;
			Gradation1D = otherSettings.Gradation1D;
			Gradation2D = otherSettings.Gradation2D;
		}

		public bool IsEqualTo(Examine3MeshSettings otherSettings)
		{
			bool isEqual = MeshDensity == otherSettings.MeshDensity
				&& IsAdvancedEqualTo(otherSettings);
			return isEqual;
		}

		/// <summary>
		/// Compares the size type, then only the active pair of sizes (relative or absolute), then
		/// both gradations. The inactive pair is ignored, so two RELATIVE settings with different
		/// absolute sizes still count as equal.
		/// </summary>
		public bool IsAdvancedEqualTo(Examine3MeshSettings otherSettings)
		{
			bool isEqual = true;
			isEqual &= MeshElementSizeType == otherSettings.MeshElementSizeType;
			
			if (MeshElementSizeType == eElementSize.RELATIVE)
			{
				isEqual &= Math.Abs(RelativeMinElementSize - otherSettings.RelativeMinElementSize) < DoubleTolerance;
				isEqual &= Math.Abs(RelativeMaxElementSize - otherSettings.RelativeMaxElementSize) < DoubleTolerance;
			}
			else
			{
				isEqual &= Math.Abs(AbsoluteMinElementSize - otherSettings.AbsoluteMinElementSize) < DoubleTolerance;
				isEqual &= Math.Abs(AbsoluteMaxElementSize - otherSettings.AbsoluteMaxElementSize) < DoubleTolerance;
			}

			isEqual &= Math.Abs(Gradation1D - otherSettings.Gradation1D) < DoubleTolerance;
			isEqual &= Math.Abs(Gradation2D - otherSettings.Gradation2D) < DoubleTolerance;
			return isEqual;
		}

		/// <summary>
		/// Presets are tried in LOW, MEDIUM, HIGH order and the first match wins. When the density
		/// actually changes, the setter copies that preset back in. That keeps the matched values
		/// but resets the uncompared absolute sizes to the preset's 1 and 10.
		/// </summary>
		public void SetDensityFromAdvancedChange()
		{
			if (IsAdvancedEqualTo(LowMeshSettingsDefault))
			{
				MeshDensity = eMeshDensity.LOW;
			}
			else if (IsAdvancedEqualTo(MediumMeshSettingsDefault))
			{
				MeshDensity = eMeshDensity.MEDIUM;
			}
			else if (IsAdvancedEqualTo(HighMeshSettingsDefault))
			{
				MeshDensity = eMeshDensity.HIGH;
			}
			else
			{
				MeshDensity = eMeshDensity.CUSTOM;
			}
		}

		/// <summary>
		/// Trace of LOW to MEDIUM: copying RelativeMin 10→20 gives (20, 50), which matches no
		/// preset, so density briefly becomes CUSTOM and raises a notification. Copying RelativeMax
		/// 50→100 then matches MEDIUM, which re-enters here and copies MEDIUM again with no further
		/// changes.
		/// </summary>
		private void UpdateSettingsFromDensityChange()
		{
			switch (MeshDensity)
			{
				// CUSTOM and any unlisted value leave the advanced values as they are.
				default:
					break;
				case eMeshDensity.LOW:
					CopyFrom(LowMeshSettingsDefault);
					break;
				case eMeshDensity.MEDIUM:
					CopyFrom(MediumMeshSettingsDefault);
					break;
				case eMeshDensity.HIGH:
					CopyFrom(HighMeshSettingsDefault);
					break;
				case eMeshDensity.CUSTOM:
					break;
			}
		}

		#region XML and SHF serialization methods

		/// <summary>
		/// Assigns fields directly, so loading raises no change notifications and does not re-match
		/// the density against the presets.
		/// </summary>
		public void fromXML(XObjectElement xObject, XDocumentWithMetadata xDoc)
		{
			var version = xDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");
			// Files below version 1.009 keep the current density, and files below 1.019 keep all
			// current advanced values. A file between those two versions loads only the density.
			if (version >= 1.009)
			{
				_meshDensity = xObject.Item<eMeshDensity>("MeshDensity", MeshDensity);
			}
			if (version >= 1.019)
			{
				_meshElementSizeType = xObject.Item<eElementSize>("MeshElementSizeType", MeshElementSizeType);
				_relativeMinElementSize = xObject.Item("RelativeMinElementSize", RelativeMinElementSize);
				_relativeMaxElementSize = xObject.Item("RelativeMaxElementSize", RelativeMaxElementSize);
				_absoluteMinElementSize = xObject.Item("AbsoluteMinElementSize", AbsoluteMinElementSize);
				_absoluteMaxElementSize = xObject.Item("AbsoluteMaxElementSize", AbsoluteMaxElementSize);
				_gradation1D = xObject.Item("Gradation1D", Gradation1D);
				_gradation2D = xObject.Item("Gradation2D", Gradation2D);
			}
		}

		/// <summary>
		/// Writes every value with no version gate. fromXML takes the version from document
		/// metadata, not from this element.
		/// </summary>
		public XObjectElement toXML(XObjectElement xObject, XDocumentWithMetadata shDoc)
		{
			xObject.Item<eMeshDensity>("MeshDensity", MeshDensity);
			xObject.Item<eElementSize>("MeshElementSizeType", MeshElementSizeType);
			xObject.Item("RelativeMinElementSize", RelativeMinElementSize);
			xObject.Item("RelativeMaxElementSize", RelativeMaxElementSize);
			xObject.Item("AbsoluteMinElementSize", AbsoluteMinElementSize);
			xObject.Item("AbsoluteMaxElementSize", AbsoluteMaxElementSize);
			xObject.Item("Gradation1D", Gradation1D);
			xObject.Item("Gradation2D", Gradation2D);
			return xObject;
		}

		/// <summary>
		/// Values must be read in exactly the order toSerialObject writes them: two enums, then six
		/// doubles. Fields are assigned directly, with no notification or re-match.
		/// </summary>
		public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			_meshDensity = shObject.ReadEnum<eMeshDensity>();
			_meshElementSizeType = shObject.ReadEnum<LORRAVIA.eElementSize>();
			_relativeMinElementSize = shObject.ReadDouble();
			_relativeMaxElementSize = shObject.ReadDouble();
			_absoluteMinElementSize = shObject.ReadDouble();
			_absoluteMaxElementSize = shObject.ReadDouble();
			_gradation1D = shObject.ReadDouble();
			_gradation2D = shObject.ReadDouble();
		}

		public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject,
			SerialHierarchicalDocumentWithMetadata shDoc)
		{
			shObject.WriteEnum<eMeshDensity>(MeshDensity);
			shObject.WriteEnum<LORRAVIA.eElementSize>(MeshElementSizeType);
			shObject.Write(RelativeMinElementSize);
			shObject.Write(RelativeMaxElementSize);
			shObject.Write(AbsoluteMinElementSize);
			shObject.Write(AbsoluteMaxElementSize);
			shObject.Write(Gradation1D);
			shObject.Write(Gradation2D);
			return shObject;
		}

		#endregion XML and SHF serialization methods

		#endregion

	}

	public class Examine3FieldPointMeshSettings : Examine3MeshSettings
	{
		/// <summary>
		/// Relative size ranges double from one preset to the next (10–100, 20–200, 40–400). The 1D
		/// gradation halves (0.03125, 0.015625, 0.0078125), and the 2D gradation goes 0.5, 0.25,
		/// 0.125.
		/// </summary>
		private static Examine3MeshSettings _lowFieldPointMeshSettingDefaults = new Examine3FieldPointMeshSettings
		{
			_meshDensity = eMeshDensity.LOW,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 10,
			_relativeMaxElementSize = 100,
			_gradation1D = 1d/32,
			_gradation2D = 0.5
		};

		private static Examine3MeshSettings _mediumFieldPointMeshSettingDefaults = new Examine3FieldPointMeshSettings
		{
			_meshDensity = eMeshDensity.MEDIUM,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 20,
			_relativeMaxElementSize = 200,
			_gradation1D = 1d/64,
			_gradation2D = 1d/4
		};

		private static Examine3MeshSettings _highFieldPointMeshSettingDefaults = new Examine3FieldPointMeshSettings
		{
			_meshDensity = eMeshDensity.HIGH,
			_meshElementSizeType = eElementSize.RELATIVE,
			_relativeMinElementSize = 40,
			_relativeMaxElementSize = 400,
			_gradation1D = 1d/128,
			_gradation2D = 1d/8
		};

		protected override Examine3MeshSettings LowMeshSettingsDefault
		{
			get
			{
				return _lowFieldPointMeshSettingDefaults;
			}
		}

		protected override Examine3MeshSettings MediumMeshSettingsDefault
		{
			get
			{
				return _mediumFieldPointMeshSettingDefaults;
			}
		}

		protected override Examine3MeshSettings HighMeshSettingsDefault
		{
			get
			{
				return _highFieldPointMeshSettingDefaults;
			}
		}

		#region Constructors

		protected Examine3FieldPointMeshSettings()
		{
			
		}

		/// <summary>
		/// The base constructor's call to UpdateSettingsFromDensityChange dispatches to these
		/// overrides, and the static presets already exist by then. A new instance therefore
		/// receives field-point values.
		/// </summary>
		public Examine3FieldPointMeshSettings(eMeshDensity meshDensity) : base(meshDensity)
		{
		}

		public Examine3FieldPointMeshSettings(Examine3MeshSettings otherSettings) : base(otherSettings)
		{

		}

		#endregion
	}
}
