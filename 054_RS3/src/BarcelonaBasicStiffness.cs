/*
 * Stores the elastic settings of a stiffness model as one mode choice plus a shear modulus and a
 * Poisson's ratio. It copies, resets, saves, loads and converts units for these three values.
 * buildTree shows the mode and then only the value that mode uses, although both values are stored
 * and saved regardless of the mode.
 */
#nullable disable
using LORRAVIA;

namespace RS3
{
  public class BarcelonaBasicStiffness : MaterialStiffness
  {
    public enum eElasticPrameters
    {
      [DescriptionWithFileLabel("Constant Shear Modulus", "ConstantShearModulus")] CONSTANT_SHEAR_MODULUS,

      [DescriptionWithFileLabel("Constant Poisson Ratio", "ConstantPoissonsRatio")] CONSTANT_POISSON_RATIO
    }

    /// <summary>
    /// Selects which of _shearModulus or _poissonsRatio buildTree offers for editing.
    /// </summary>
    private eElasticPrameters _elasticParameters;
    private double _shearModulus;
    private double _poissonsRatio;

    public BarcelonaBasicStiffness(MaterialData m):base(m)
    {}

    /// <summary>
    /// The object initializer sets the private fields of the new instance directly, so the clone
    /// raises no change events.
    /// </summary>
    public override MaterialStiffness clone(MaterialData m)
    {
      return new BarcelonaBasicStiffness(m) {
        _shearModulus = _shearModulus,
        _poissonsRatio = _poissonsRatio,
        _elasticParameters = _elasticParameters
      };
    }

    /// <summary>
    /// The argument must be a BarcelonaBasicStiffness: with any other type the `as` cast yields
    /// null, and the first property read throws a NullReferenceException. The values go through the
    /// setters, so each one that differs raises a change event.
    /// </summary>
    public override void copyFrom(MaterialStiffness temp)
    {
      BarcelonaBasicStiffness push = temp as BarcelonaBasicStiffness;
      ShearModulus = push.ShearModulus;
      PoissonsRatio = push.PoissonsRatio;
      ElasticParameters = push.ElasticParameters;
    }

    /// <summary>
    /// Uses the setters, so unlike a direct field write, each default that differs from the current
    /// value raises a change event.
    /// </summary>
    public override void restoreDefaults(LORRAVIA.Units units)
    {
      ElasticParameters = eElasticPrameters.CONSTANT_SHEAR_MODULUS;
      ShearModulus = units.convert_pressure(8.3333, 4);
      PoissonsRatio = 0.4;
    }

    public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
    {
      base.toXML(xStiffness, xDoc);
      xStiffness.Item(nameof(ShearModulus), _shearModulus);
      xStiffness.Item(nameof(PoissonsRatio), _poissonsRatio);
      xStiffness.Item(nameof(ElasticParameters), _elasticParameters);
      return xStiffness;
    }

    /// <summary>
    /// Each read passes the current field value as its second argument and writes the result to the
    /// field without notifying.
    /// </summary>
    public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
    {
      base.fromXML(xStiffness, xDoc);
      _shearModulus = xStiffness.Item(nameof(ShearModulus),_shearModulus);
      _poissonsRatio = xStiffness.Item(nameof(PoissonsRatio),_poissonsRatio);
      _elasticParameters = xStiffness.Item(nameof(ElasticParameters),_elasticParameters);
    }

    /// <summary>
    /// Only the shear modulus is tagged as PRESSURE; Poisson's ratio is unitless and stays as it
    /// is.
    /// </summary>
    public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
    {
      ShearModulus = LORRAVIA.Units.SpecialConversions(ShearModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
    }

    [DisplayProperty("Elastic Parameters", "ElasticParameters")]
    [ComboProperty(typeof(eElasticPrameters))]
    [ResettingProperty]
    public eElasticPrameters ElasticParameters
    {
      get => _elasticParameters;
      set
      {
        if (_elasticParameters != value)
        {
          eElasticPrameters old = _elasticParameters;
          _elasticParameters = value;
          RaisePropertyChanged(nameof(ElasticParameters), old, value);
        }
      }
    }

    [DisplayProperty("Shear Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
    public double ShearModulus
    {
      get => _shearModulus;
      set
      {
        if (_shearModulus != value)
        {
          double old = _shearModulus;
          _shearModulus = value;
          RaisePropertyChanged(nameof(ShearModulus), old, value);
        }
      }
    }

    [DisplayProperty("Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS)]
    public double PoissonsRatio
    {
      get => _poissonsRatio;
      set
      {
        if (_poissonsRatio != value)
        {
          double old = _poissonsRatio;
          _poissonsRatio = value;
          RaisePropertyChanged(nameof(PoissonsRatio), old, value);
        }
      }
    }

    public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
    {
    }

    /// <summary>
    /// The mode node always comes first. CONSTANT_POISSON_RATIO shows Poisson's ratio, and every
    /// other mode shows the shear modulus, so changing the mode changes which value can be edited.
    /// </summary>
    public override RFCPropertyTree buildTree(IStagedProject proj)
    {
      RFCPropertyTree treeRoot = new RFCPropertyTree(this);
        treeRoot.AddNodeToRoot(nameof(ElasticParameters));
      if (ElasticParameters == eElasticPrameters.CONSTANT_POISSON_RATIO) {
        treeRoot.AddNodeToRoot(nameof(PoissonsRatio));
      } else {
        treeRoot.AddNodeToRoot(nameof(ShearModulus)); // constant shear modulus
      }
      return treeRoot;        
    }
  }
}
