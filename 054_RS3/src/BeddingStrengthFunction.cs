/*
 * Holds the strength data for a bedding material: a choice between two tabular function forms, a
 * dilation ratio, peak and residual tensile strengths, and one point list for each function form.
 * Both point lists are kept whichever form is selected, and the type setter never touches them, so
 * switching the form discards no data. Cloning, unit conversion and XML reading and writing each
 * call the base class first (cloning goes through the constructor) and then handle these fields,
 * walking both point lists element by element. The property tree exposes only the scalar values
 * and the unsaturated soil subtree; the point lists are not added to it.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
  public class BeddingStrengthFunction : MaterialStrength
  {
    public enum eBeddindStregnthFunctionType
    {
      [DescriptionWithFileLabelAttribute("Shear/Normal Function", "ShearNormalFunction")]
      SHEAR_NORMAL,
      [DescriptionWithFileLabelAttribute("Cohesion/Friction Function", "CohesionFrictionFunction")]
      COHESION_FRICTION
    };

    private eBeddindStregnthFunctionType _beddingFunctionType;

    private double _dilationRatio;

    private double _peakTensileStrength;

    private double _ResidualTensileStrength;

    protected DelayedObservableCollection<RS3ShearNormalPoints> _dataPointsShearNormal;

    protected DelayedObservableCollection<RS3CohsesionFrictionPoints> _dataPointsCohesionFriction;

    public BeddingStrengthFunction(MaterialData m) : base(m)
    {
      // _allowedEntries is only a buffer that the AllowedEntries getter refills. Each point list
      // starts with one default point, so a newly built function has one row in each table.
      _allowedEntries = new List<string>();
      _dataPointsShearNormal = new DelayedObservableCollection<RS3ShearNormalPoints>();
      _dataPointsShearNormal.Add(new RS3ShearNormalPoints());
      _dataPointsCohesionFriction = new DelayedObservableCollection<RS3CohsesionFrictionPoints>();
      _dataPointsCohesionFriction.Add(new RS3CohsesionFrictionPoints());
    }
    public override MaterialStrength internal_clone(MaterialData m)
    {
      // The constructor seeds each list with a default point, but both lists are replaced below,
      // so those seeds do not end up in the copy.
      BeddingStrengthFunction func = new BeddingStrengthFunction(m);

      func._beddingFunctionType = this._beddingFunctionType;
      func._dilationRatio = this._dilationRatio;
      func._peakTensileStrength = this._peakTensileStrength;
      func._ResidualTensileStrength = this._ResidualTensileStrength;

      // Fresh lists filled with cloned points keep the copy from sharing list objects with this
      // instance.
      func._dataPointsShearNormal = new DelayedObservableCollection<RS3ShearNormalPoints>();
      foreach (RS3ShearNormalPoints element in _dataPointsShearNormal)
      {
        func._dataPointsShearNormal.Add(element.clone());
      }

      func._dataPointsCohesionFriction = new DelayedObservableCollection<RS3CohsesionFrictionPoints>();
      foreach (RS3CohsesionFrictionPoints element in _dataPointsCohesionFriction)
      {
        func._dataPointsCohesionFriction.Add(element.clone());
      }

      // Copies the unsaturated soil settings into the object the copy already holds instead of
      // assigning this instance's reference.
      func.UnsaturatedSoil.clone(UnsaturatedSoil);

      return func;
    }

    public override void ConvertToUnit(Units oldUnit, Units newUnit)
    {
      // The dilation ratio is unitless and keeps its number. Only the two tensile strengths are
      // converted as pressures, and each point converts its own values.
      base.ConvertToUnit(oldUnit, newUnit);
      _peakTensileStrength = Units.SpecialConversions(_peakTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
      _ResidualTensileStrength = Units.SpecialConversions(_ResidualTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

      foreach (RS3ShearNormalPoints set in _dataPointsShearNormal)
      {
        set.ConvertToUnit(oldUnit, newUnit);
      }

      foreach (RS3CohsesionFrictionPoints set in _dataPointsCohesionFriction)
      {
        set.ConvertToUnit(oldUnit, newUnit);
      }
    }

    [
    DisplayProperty("Function Type", "BeddingFunctionType"),
    ComboProperty(typeof(eBeddindStregnthFunctionType)),
    ResettingProperty()
    ]
    public eBeddindStregnthFunctionType BeddingFunctionType
    {
      get
      {
        return _beddingFunctionType;
      }
      set
      {
        // Notification fires only on a real change and carries the old and new values. The other
        // scalar setters in this class follow the same pattern.
        if (_beddingFunctionType != value)
        {
          eBeddindStregnthFunctionType tmp = _beddingFunctionType;
          _beddingFunctionType = value;
          RaisePropertyChanged("BeddingFunctionType", tmp, value);
        }
      }
    }

    [DisplayProperty("Dilation Ratio", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "DilationRatio")]
    public double DilationRatio
    {
      get
      {
        return _dilationRatio;
      }
      set
      {
        if (_dilationRatio != value)
        {
          double tmp = _dilationRatio;
          _dilationRatio = value;
          RaisePropertyChanged("DilationRatio", tmp, value);
        }
      }
    }

    [DisplayProperty("Peak Tensile Strength", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "PeakTensileStrength")]
    public double PeakTensileStrength
    {
      get
      {
        return _peakTensileStrength;
      }
      set
      {
        if (_peakTensileStrength != value)
        {
          double tmp = _peakTensileStrength;
          _peakTensileStrength = value;
          RaisePropertyChanged("PeakTensileStrength", tmp, value);
        }
      }
    }

      [DisplayProperty("Residual Tensile Strength", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ResidualTensileStrength")]
    public double ResidualTensileStrength
    {
      get
      {
        return _ResidualTensileStrength;
      }
      set
      {
        if (_ResidualTensileStrength != value)
        {
          double tmp = _ResidualTensileStrength;
          _ResidualTensileStrength = value;
          RaisePropertyChanged("ResidualTensileStrength", tmp, value);
        }
      }
    }

    public DelayedObservableCollection<RS3ShearNormalPoints> DataPointsShearNormal
    {
      get
      {
        return _dataPointsShearNormal;
      }
      // Unlike the scalar setters, this one raises a notification on every assignment, even of the
      // same list, and passes no old value.
      set
      {
        _dataPointsShearNormal = value;
        RaisePropertyChanged("DataPointsShearNormal");
      }
    }

    public DelayedObservableCollection<RS3CohsesionFrictionPoints> DataPointsCohesionFriction
    {
      get
      {
        return _dataPointsCohesionFriction;
      }
      set
      {
        _dataPointsCohesionFriction = value;
        RaisePropertyChanged("DataPointsCohesionFriction");
      }
    }

    private List<string> _allowedEntries;

    public List<string> AllowedEntries
    {
      get
      {
        // The getter clears and refills the backing list on every read. Any list passed to the
        // setter is therefore emptied and overwritten on the next read, first with three
        // shear/normal point property names and then with five cohesion/friction ones, in this
        // order.
        _allowedEntries.Clear();

        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3ShearNormalPoints), "Normal");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3ShearNormalPoints), "Shear");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3ShearNormalPoints), "ResidualShear");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3CohsesionFrictionPoints), "Normal");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3CohsesionFrictionPoints), "Cohesion");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3CohsesionFrictionPoints), "ResidualCohesion");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3CohsesionFrictionPoints), "FrictionAngle");
        DisplayNameExtension.AddDisplayNameToList(_allowedEntries, typeof(RS3CohsesionFrictionPoints), "ResidualFrictionAngle");

        return _allowedEntries;
      }
      set
      {
        _allowedEntries = value;
      }

    }

    public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
    {
      base.fromXML(xElement, xDoc);

      // The lists are rebuilt through the property setters, so listeners are notified. If the list
      // element is absent, the list stays empty, unlike a newly constructed function, which starts
      // with one point.
      DataPointsShearNormal = new DelayedObservableCollection<RS3ShearNormalPoints>();
      XObjectElement lstShearNormal = xElement.ObjectElement("DataPointsShearNormal");
      if (lstShearNormal != null)
      {
        // Every child element is read as a point whatever its name, which matches the
        // one_data_point children that toXML writes.
        foreach (XObjectElement set in lstShearNormal.ObjectElements())
        {
          RS3ShearNormalPoints point = new RS3ShearNormalPoints();
          point.fromXML(set, xDoc);
          DataPointsShearNormal.Add(point);
        }
      }

      DataPointsCohesionFriction = new DelayedObservableCollection<RS3CohsesionFrictionPoints>();
      XObjectElement lstCohesionFriction = xElement.ObjectElement("DataPointsCohesionFriction");
      if (lstCohesionFriction != null)
      {
        foreach (XObjectElement set in lstCohesionFriction.ObjectElements())
        {
          RS3CohsesionFrictionPoints point = new RS3CohsesionFrictionPoints();
          point.fromXML(set, xDoc);
          DataPointsCohesionFriction.Add(point);
        }
      }

      // Scalars are assigned through their properties after the lists, so their notifications fire
      // only when a loaded value differs from the current one.
      BeddingFunctionType = xElement.Item("BeddingFunctionType", BeddingFunctionType);
      DilationRatio = xElement.Item("DilationRatio", DilationRatio);
      PeakTensileStrength = xElement.Item("PeakTensileStrength", PeakTensileStrength);
      ResidualTensileStrength = xElement.Item("ResidualTensileStrength", ResidualTensileStrength);

    }

    public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
    {
      // The keys written here must stay identical to those fromXML reads, or loading will not find
      // them.
      base.toXML(xElement, xDoc);

      XObjectElement lstShearNormal = new XObjectElement("DataPointsShearNormal", typeof(System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalPoints>));
      foreach (RS3ShearNormalPoints set in this.DataPointsShearNormal)
      {
        // Each point is written under a one_data_point element tagged with the point's runtime
        // type, and the point fills that element itself.
        lstShearNormal.Add(set.toXML(new XObjectElement("one_data_point", set.GetType()), xDoc));
      }
      xElement.Add(lstShearNormal);

      XObjectElement lstCohesionFriction = new XObjectElement("DataPointsCohesionFriction", typeof(System.Collections.ObjectModel.ObservableCollection<RS3CohsesionFrictionPoints>));
      foreach (RS3CohsesionFrictionPoints set in this.DataPointsCohesionFriction)
      {
        lstCohesionFriction.Add(set.toXML(new XObjectElement("one_data_point", set.GetType()), xDoc));
      }
      xElement.Add(lstCohesionFriction);

      xElement.Item("BeddingFunctionType", BeddingFunctionType);
      xElement.Item("DilationRatio", DilationRatio);
      xElement.Item("PeakTensileStrength", PeakTensileStrength);
      xElement.Item("ResidualTensileStrength", ResidualTensileStrength);

      return xElement;
    }


    #region tree

    public override RFCPropertyTree buildTree(IStagedProject proj)
    {
      RFCPropertyTree tree = new RFCPropertyTree(this);

      tree.AddNodeToRoot("BeddingFunctionType");
      tree.AddNodeToRoot("DilationRatio");
      tree.AddNodeToRoot("PeakTensileStrength");
      // The residual tensile strength node appears only for plastic materials; function type,
      // dilation and peak tensile strength are always added.
      if (IsPlastic)
      {
        tree.AddNodeToRoot("ResidualTensileStrength");
      }
      tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
     
      return tree;
    }

    #endregion

    public override void restoreDefaults(Units units)
    {
      // Fields are written directly, so no change notifications are raised. The function type and
      // both point lists keep their current contents.
      _dilationRatio = 0;
      _peakTensileStrength = 0;
      _ResidualTensileStrength = 0;

      UnsaturatedSoil.restoreDefaults(units);
    }
  }
}
