/*
 * Stores the parameters of a bounding surface plasticity strength model: peak tensile strength,
 * friction angle and cohesion, a critical friction angle, a hardening term, an unloading to
 * loading plastic modulus ratio and a power term. Each value lives in a private field behind a
 * property that raises a change notification only when the value really changes. Copying, cloning
 * and XML reading move the fields directly and raise no notifications, while restoreDefaults and
 * ConvertToUnit assign through the properties. Cloning, copying, resetting and tree building also
 * carry the unsaturated soil settings along.
 */
using LORRAVIA;
using System;

namespace RS3
{
  public class BoundingSurfacePlasticityStrength : MaterialStrength, IPlasticStrengthOnly
  {
    
    private double _tensileStrength;
    private double _frictionAngle;
    private double _cohesion;
    private double _criticalFrictionAngle;
    private double _hardeningProperty;
    private double _unloadLoadPlasticModRatio;
    private double _powerTerm;

    public BoundingSurfacePlasticityStrength(MaterialData m) : base(m)
    {
    }

    public override void copyFrom(MaterialStrength temp)
    {
      // When the source is a different strength type, nothing happens and every value here stays
      // unchanged. A matching source overwrites all seven fields and the unsaturated soil
      // settings.
      if (temp is BoundingSurfacePlasticityStrength)
      {
        BoundingSurfacePlasticityStrength str = temp as BoundingSurfacePlasticityStrength;
        this._tensileStrength = str._tensileStrength;
        this._frictionAngle = str._frictionAngle;
        this._cohesion = str._cohesion;
        this._criticalFrictionAngle = str._criticalFrictionAngle;
        this._hardeningProperty = str._hardeningProperty;
        this._unloadLoadPlasticModRatio = str._unloadLoadPlasticModRatio;
        this._powerTerm = str._powerTerm;
        this.UnsaturatedSoil.clone(str.UnsaturatedSoil);
      }
    }

    #region ICloneable Members

    public override MaterialStrength internal_clone(MaterialData m)
    {

      #region Copy properties
      
      // The object initializer can set the private fields because it runs inside the same class.
      // The constructor body is empty, so these assignments alone give the copy its values.
      BoundingSurfacePlasticityStrength copy = new BoundingSurfacePlasticityStrength(m) { _tensileStrength = this._tensileStrength,
                                                                                          _frictionAngle = this._frictionAngle,
                                                                                          _cohesion = this._cohesion,
                                                                                          _criticalFrictionAngle = this._criticalFrictionAngle,
                                                                                          _hardeningProperty = this._hardeningProperty,
                                                                                          _unloadLoadPlasticModRatio = this._unloadLoadPlasticModRatio,
                                                                                          _powerTerm = this._powerTerm
      };
      copy.UnsaturatedSoil.clone(UnsaturatedSoil);

      #endregion

      return copy;
    }

    #endregion

    public override void restoreDefaults(Units units)
    {
      // The two cohesion defaults differ by a factor of a thousand, 10.5 against 0.0105, selected
      // by the units' large defaults flag. Both pass through convert_pressure, as the zero tensile
      // strength does below.
      if (units.UseLargeDefaults)
        Cohesion = units.convert_pressure(10.5, 1);
      else
        Cohesion = units.convert_pressure(0.0105, 1);

      // Resetting also switches the material back to non-plastic.
      IsPlastic = false;
      TensileStrength = units.convert_pressure(0, 1);
      // The angles and the unitless values are set as plain numbers, without going through the
      // unit converter.
      FrictionAngle = 35; // Deg
      CriticalFrictionAngle = 25;
      HardeningProperty = 0.005;
      UnloadLoadPlasticModRatio = 1.0;
      PowerTerm = 1.0;

      UnsaturatedSoil.restoreDefaults(units); 
    }

    #region XML serialization

    public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
    {
      // The base class writes its part first, then the seven keys follow. fromXML must read these
      // same key names.
      base.toXML(xStrength, xDoc);

      // Specific to strength         
      xStrength.Item("TensileStrength", _tensileStrength);
      xStrength.Item("FrictionAngle", _frictionAngle);
      xStrength.Item("Cohesion", _cohesion);
      xStrength.Item("CriticalFrictionAngle", _criticalFrictionAngle);
      xStrength.Item("HardeningProperty", _hardeningProperty);
      xStrength.Item("UnloadLoadPlasticModRatio", _unloadLoadPlasticModRatio);
      xStrength.Item("PowerTerm", _powerTerm);

      return xStrength;
    }
    
    public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
    {
      base.fromXML(xStrength, xDoc);

      // Fields are assigned directly, so loading a file raises no change notifications.
      _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
      _frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
      _cohesion = xStrength.Item("Cohesion", _cohesion);
      _criticalFrictionAngle = xStrength.Item("CriticalFrictionAngle", _criticalFrictionAngle);
      _hardeningProperty = xStrength.Item("HardeningProperty", _hardeningProperty);
      _unloadLoadPlasticModRatio = xStrength.Item("UnloadLoadPlasticModRatio", _unloadLoadPlasticModRatio);
      _powerTerm = xStrength.Item("PowerTerm", _powerTerm);
    }

    #endregion

    public override void ConvertToUnit(Units oldUnit, Units newUnit)
    {
        // Only tensile strength and cohesion are converted as pressures; the other five values
        // keep their numbers. Because the assignments go through the properties, a notification
        // follows whenever a converted value differs.
        TensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

        Cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);            
    }

    public override RFCPropertyTree buildTree(IStagedProject proj)
    {
      RS3Project project = proj as RS3Project;

      RFCPropertyTree tree = new RFCPropertyTree(this);

      // When the project is not an RS3Project, the tree is returned with no nodes at all, not even
      // the unsaturated soil subtree.
      if (project != null)
      {
        tree.AddNodeToRoot("TensileStrength");
        tree.AddNodeToRoot("FrictionAngle");
        tree.AddNodeToRoot("Cohesion");
        tree.AddNodeToRoot("CriticalFrictionAngle");
        tree.AddNodeToRoot("HardeningProperty");
        tree.AddNodeToRoot("UnloadLoadPlasticModRatio");
        tree.AddNodeToRoot("PowerTerm");

        // UseSSR is offered only when the project's SSRSetting has SRF_is_on set and CanSSR
        // returns true for this material.
        if (project.SSRSetting.SRF_is_on && this.CanSSR())
        {
          tree.AddNodeToRoot("UseSSR");
        }

        tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
      }

      return tree;
    }

    #region Public Accessors

    [DisplayProperty("Peak Tensile Strength", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "TensileStrength")]
    public double TensileStrength
    {
      get
      {
        return _tensileStrength;
      }
      set
      {
        // The range text in each DisplayProperty is not checked here; the setters accept any value
        // and notify with the old and new values.
        if (_tensileStrength != value)
        {
          double tmp = _tensileStrength;
          _tensileStrength = value;
          RaisePropertyChanged("TensileStrength", tmp, value);
        }
      }
    }

    [DisplayProperty("Peak Friction Angle", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE, "FrictionAngle")]
    public double FrictionAngle
    {
      get
      {
        return _frictionAngle;
      }
      set
      {
        if (_frictionAngle != value)
        {
          double tmp = _frictionAngle;
          _frictionAngle = value;
          RaisePropertyChanged("FrictionAngle", tmp, value);
        }
      }
    }

    [DisplayProperty("Peak Cohesion", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "Cohesion")]
    public double Cohesion
    {
      get
      {
        return _cohesion;
      }
      set
      {
        if (_cohesion != value)
        {
          double tmp = _cohesion;
          _cohesion = value;
          RaisePropertyChanged("Cohesion", tmp, value);
        }
      }
    }

    /// <summary>
    /// The range text uses FrictionAngle as its upper bound, but the setter does not compare the
    /// two values.
    /// </summary>
    [DisplayProperty("Critical Friction Angle (zero dilation)", "[0,FrictionAngle]", LORRAVIA.Unit.UnitType.UNITLESS, "CriticalFrictionAngle")]
    public double CriticalFrictionAngle
    {
      get
      {
        return _criticalFrictionAngle;
      }
      set
      {
        if (_criticalFrictionAngle != value)
        {
          double tmp = _criticalFrictionAngle;
          _criticalFrictionAngle = value;
          RaisePropertyChanged("CriticalFrictionAngle", tmp, value);
        }
      }
    }

    [DisplayProperty("Hardening Property", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "HardeningProperty")]
    public double HardeningProperty
    {
      get
      {
        return _hardeningProperty;
      }
      set
      {
        if (_hardeningProperty != value)
        {
          double tmp = _hardeningProperty;
          _hardeningProperty = value;
          RaisePropertyChanged("HardeningProperty", tmp, value);
        }
      }
    }

    [DisplayProperty("Unloading to Loading Plastic Modulus Ratio", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "UnloadLoadPlasticModRatio")]
    public double UnloadLoadPlasticModRatio
    {
      get
      {
        return _unloadLoadPlasticModRatio;
      }
      set
      {
        if (_unloadLoadPlasticModRatio != value)
        {
          double tmp = _unloadLoadPlasticModRatio;
          _unloadLoadPlasticModRatio = value;
          RaisePropertyChanged("UnloadLoadPlasticModRatio", tmp, value);
        }
      }
    }

    [DisplayProperty("Power Term", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "PowerTerm")]
    public double PowerTerm
    {
      get
      {
        return _powerTerm;
      }
      set
      {
        if (_powerTerm != value)
        {
          double tmp = _powerTerm;
          _powerTerm = value;
          RaisePropertyChanged("PowerTerm", tmp, value);
        }
      }
    }
    #endregion
  }
}
