using System;
using System.Collections.Generic;
using System.Linq;
using EyeshotExtensions;
using Newtonsoft.Json;
using LORRAVIA;
using Dallatix;

namespace RS3
{
	/// <summary>
	/// Base class for the strength settings of a material. Holds whether the material is plastic and its unsaturated soil data,
	/// and maps each material strength type to the class that implements it.
	/// </summary>
	[SubSectionProperty("Strength Properties", SubSectionPropertyAttribute.SectionType.OUTER)]
	public abstract class MaterialStrength : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
	{
		/// <summary>
		/// Constructor of this abstract class.
		/// </summary>
		/// <param name="m">represents the material data this strength belongs to.</param>
		public MaterialStrength(MaterialData m)
		{
			// A null m leaves material null, and then UseSSR, Joints, CanSSR and the IsPlastic
			// setter throw on first use.
			if (m != null) material = m;
			// The unsaturated soil data is built even when m is null, so UnsaturatedSoil is never
			// null after construction.
			UnsaturatedSoil = new UnsaturatedSoilData(m);
		}
		[DisplayProperty("Apply SSR (Shear Strength Reduction)")]
		public bool UseSSR 
		{ 
			get => material.UseSSR;
			set { material.UseSSR = value; }
		}
		/// <summary>
		/// This property is shown in the materials dialog, but the dialog is used by MohrCoulomb and HoekBrown materials.  Joints are not used in other material models.
		/// </summary>
		[DisplayProperty("Joint Options")]
		[DisplayReadonlyStringValueProperty("N/A")]
		[SubDialogProperty]
		public MaterialJoint[] Joints
		{
			get => material.Joints;
			set => material.Joints = value;
		}
		/// <summary>
		/// Cam Clay and Modified Cam Clay both map to CamClayStrength, so a lookup from type to
		/// enum is not one-to-one. Anisotropic linear types have no entry here, so indexing by them
		/// throws.
		/// </summary>
		public static SortedDictionary<MaterialStrengthType, Type> StrengthTypeToType { get; } = new SortedDictionary<MaterialStrengthType, Type>()
		{
			{ MaterialStrengthType.MOHR_COULOMB, typeof(MohrCoulombStrength) },
			{ MaterialStrengthType.HOEK_BROWN, typeof(HoekBrownStrength) },
			{ MaterialStrengthType.DRUCKER_PRAGER, typeof(DruckerPragerStrength) },
			{ MaterialStrengthType.GENERALIZED_HOEK_BROWN, typeof(GeneralizedHoekBrownStrength) },
			{ MaterialStrengthType.CAM_CLAY, typeof(CamClayStrength)},
			{ MaterialStrengthType.MODIFIED_CAM_CLAY, typeof(CamClayStrength) },
			{ MaterialStrengthType.DISCRETE_FUNCTION, typeof(DiscreteFunctionStrength) },
			{ MaterialStrengthType.MOHR_COULOMB_WITH_CAP, typeof(MohrCoulombWithCapStrength) },
			{ MaterialStrengthType.SOFTENING_HARDENING_MODEL, typeof(SofteningHardeningStrength) },
			{ MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY, typeof(BoundingSurfacePlasticityStrength) },
			{ MaterialStrengthType.MANZARI_AND_DAFALIAS, typeof(ManzariAndDafaliasStrength) },
			{ MaterialStrengthType.JOINTED_MOHR_COULOMB, typeof(JointedMohrCoulombStrength) },
			{ MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN, typeof(JointedGeneralizedHoekBrownStrength) },
			{ MaterialStrengthType.BARTON_BANDIS, typeof(BartonBandisStrength) },
			{ MaterialStrengthType.HYPERBOLIC, typeof(HyperbolicStrength)},
			{ MaterialStrengthType.POWER_CURVE, typeof(PowerCurveStrength)},
			{ MaterialStrengthType.CH_SOIL, typeof(CHSoilStrength) },
			{ MaterialStrengthType.CY_SOIL, typeof(CYSoilStrength) },
			{ MaterialStrengthType.DOUBLE_YIELD, typeof(DoubleYieldStrength) },
			{ MaterialStrengthType.GENERALIZED_ANISOTROPIC, typeof(GeneralizedAnisotropicStrength) },
		};

		/// <summary>
		/// This function compares an enum from StrengthTypeToType with anistropic material stregnth type
		/// </summary>
		/// <param name="matStrengthType">an enum from dictionary StrengthTypeToType </param>
		/// <returns>a bool representing if the param enum is anisotropic</returns>
		public static bool IsStrengthEnumAnisotropic(Enum matStrengthType)
		{
			// Equals on a boxed enum matches only the same enum type with the same value, so a
			// value of any other enum type always returns false.
			return matStrengthType.Equals(MaterialStrengthType.JOINTED_MOHR_COULOMB) || matStrengthType.Equals(MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN) ||
				   matStrengthType.Equals(MaterialStrengthType.ANISOTROPIC_LINEAR) || matStrengthType.Equals(MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR) ||
				   matStrengthType.Equals(MaterialStrengthType.GENERALIZED_ANISOTROPIC);
		}

		protected virtual bool CanSSR()
		{
			// Strength reduction is offered only for plastic materials, and never when the
			// stiffness type is Duncan-Chang hyperbolic; derived classes may narrow this further.
			return IsPlastic && material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC;
		}

		/// <summary>
		/// Copies the plastic flag, the material and the unsaturated soil data of the input parameter to this object.
		/// </summary>
		/// <param name="s"></param>
		public virtual void copyFrom(MaterialStrength s)
		{
			if (s == null) return;
			_isPlastic = s.IsPlastic;
			// The material reference is shared with s, not copied, so both objects then read and
			// write the same UseSSR and Joints.
			material = s.material;
			UnsaturatedSoil.clone(s.UnsaturatedSoil);
		}

		public virtual MaterialStrength clone(MaterialData m)
		{
			var theClone = internal_clone(m);
			// Only the plastic flag and the unsaturated soil data are copied here; every other
			// field comes from internal_clone, which receives the new material m.
			theClone._isPlastic = _isPlastic;
			theClone.UnsaturatedSoil.clone(UnsaturatedSoil);

			return theClone;
		}

		public abstract MaterialStrength internal_clone(MaterialData m);

		public virtual XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			xStrength.Item("IsPlastic", _isPlastic);
			UnsaturatedSoil.toXML(xStrength, xDoc);
			return xStrength;
		}
		public virtual void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// The current value is passed as the default, so a file without IsPlastic keeps the
			// existing flag.
			this._isPlastic = xStrength.Item("IsPlastic", _isPlastic);
			UnsaturatedSoil.fromXML(xStrength, xDoc);
		}

		public virtual void ConvertToUnit( Units oldUnit, Units newUnit)
		{

		}
		[DisplayProperty("Material Type", nameof(IsPlastic))]
		[ComboProperty(typeof(eIsPlasticMaterial))]
		[ResettingProperty()]
		virtual public bool IsPlastic
		{
			get
			{
				return _isPlastic;
			}
			set
			{
				// The event and the material notice fire only on a real change, so setting the
				// same value twice raises nothing.
				if (_isPlastic != value)
				{
					bool oldValue = _isPlastic;
					_isPlastic = value;
					RaisePropertyChanged("IsPlastic", oldValue, value, null);
					// Switching between plastic and elastic changes which values depend on the
					// datum, so the material is asked to rebuild that list.
					material.NotifyOfChange("DatumDependencyListShort");
				}
			}
		}
		bool _isPlastic = false;

		public abstract RFCPropertyTree buildTree(IStagedProject proj);
		public MaterialData material { get; protected set; } = null;
		/// <summary>
		/// Stage factors apply only when the stage is given, a material exists, stage factors are
		/// switched on, and the project contains that stage.
		/// </summary>
		protected bool IsStaged(Stage s) => s != null && material != null && material.ApplyStageFactors && material.StageFactors.ProjectContainsStage(s);
		public virtual string Formula
		{
			get
			{
				return " ";
			}
		}
		public UnsaturatedSoilData UnsaturatedSoil { get; protected set; }

		public virtual bool IsUseMaxNegativePWPCorrected()
		{
			// Returns true only when the refresh flipped UseMaxNegativePWP; the refresh itself is
			// done as a side effect.
			bool oldB = material.Hydraulic.UseMaxNegativePWP;
			UnsaturatedSoil.RefreshUseMaxNegativePWP();
			bool newB = material.Hydraulic.UseMaxNegativePWP;

			return oldB != newB;
		}

		public abstract void restoreDefaults(Units units);
    }
}
