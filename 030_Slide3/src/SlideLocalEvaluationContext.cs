using LORRAVIA;

namespace Slide3
{
  public class SlideLocalEvaluationContext : IGraphableEvaluationContext
  {
    public SlideLocalEvaluationContext(SlideProject proj)
    {
      SlideProj = proj;
      // Starts with no stage or SRF, so Label stays empty until both are set.
      StageAndSRF = new StageAndSRFDimension(proj, null, null);
      // NUM_MATERIALS with ulong.MaxValue marks a data type not yet chosen; equality still
      // compares both fields.
      DataType = new DataTypeDimension(proj,
        Results.Material.NUM_MATERIALS, ulong.MaxValue);
    }

    public StageAndSRFDimension StageAndSRF { get; private set; }
    public DataTypeDimension DataType { get; private set; }
    public SlideProject SlideProj { get; private set; }

    // Returns the list of all dimensions
    public System.Collections.Generic.IEnumerable<IGraphableEvaluationContextDimension> Dimensions
    { 
      // A new list is built on every read, so callers may change it without touching this context;
      // order matches getDimension, 0 then 1.
      get { return new System.Collections.Generic.List<IGraphableEvaluationContextDimension>(NumDimensions) 
        { StageAndSRF, DataType }; } 
    }

    // Returns the number of dimensions in the evaluation context.
    public int NumDimensions { get { return 2; } }

    // Returns the given dimension.
    public IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
    {
      // Any index other than 0 or 1 falls through and returns null rather than throwing.
      IGraphableEvaluationContextDimension ret = null;
      
      switch (dimensionIndex)
      {
        case 0: ret = StageAndSRF; break;
        case 1: ret = DataType; break;
      }

      return ret;
    }

    // Returns a string based on dimension labels. Not to be confused with the chart title.
    public string Label { get { return DataType.Label + " - " + StageAndSRF.Label; } }

    // Returns the chart title, which is empty here. Not to be confused with the label.
    public string ChartTitle { get { return string.Empty; } }

    /// <summary>
    /// Equality and hashing use only Stage and SRF; the project is ignored, so two dimensions from
    /// different projects with the same stage and SRF compare equal.
    /// </summary>
    public class StageAndSRFDimension : IGraphableEvaluationContextDimension, System.IEquatable<IGraphableEvaluationContextDimension>
    {
      public StageAndSRFDimension(SlideProject proj, Stage stage, SRFValue srf)
      {
        this.SlideProj = proj;
        Stage = stage;
        SRF = srf;
      }

      // Provides access to project units via SlideProj.Units
      public SlideProject SlideProj { get; private set; }

      public Stage Stage { get; set; }
      public SRFValue SRF { get; set; }

      public string Label
      {
        get
        {
          string ret = "";

          // Both must be set; if either is null the label is the empty string.
          if (Stage != null && SRF != null)
          {
            ret = Stage.GetFullName(SlideProj.Units, SlideProj.isTimeOn());

            // SRFNONE means no strength reduction, so only the stage name is shown.
            if (SRF != SRFValue.SRFNONE)
            {
              ret += " SRF " + SRF.SRF;
            }         
          }

          return ret;
        }
      }

      #region Implementation of IEquatable<IGraphableEvaluationContextDimension>

      public bool Equals(IGraphableEvaluationContextDimension other)
      {
        bool ret = false;

        // A DataTypeDimension or null never equals a stage dimension.
        if (other is StageAndSRFDimension otherDefined)
        {
          // Stage and SRF are compared with ==, so this is reference equality unless those types
          // overload it.
          ret = (Stage == otherDefined.Stage) && (this.SRF == otherDefined.SRF);
        }

        return ret;
      }

      public override bool Equals(object obj)
      {
        // The exact runtime type must match, so a subclass instance is never equal here even if
        // Equals(IGraphable...) would say so.
        if (obj == null || GetType() != obj.GetType())
        {
          return false;
        }

        StageAndSRFDimension objDefined = (StageAndSRFDimension)obj;

        return Equals(objDefined);
      }

      public static bool operator == (StageAndSRFDimension v1, IGraphableEvaluationContextDimension v2)
      {
        // Handle null conditions
        if (v1 is null || v2 is null)
          return Equals(v1, v2);

        return v1.Equals(v2);
      }

      public static bool operator != (StageAndSRFDimension v1, IGraphableEvaluationContextDimension v2)
      {
        // Handle null conditions
        if (v1 is null || v2 is null)
          return !Equals(v1, v2);

        return !v1.Equals(v2);
      }

      public override int GetHashCode()
      {
        // Null members hash as 0, matching Equals where two null stages are equal.
        return 17 * (Stage?.GetHashCode() ?? 0) + 23 * (SRF?.GetHashCode() ?? 0);
      }

      #endregion Implementation of IEquatable<IGraphableEvaluationContextDimension>
    }

    /// <summary>
    /// Equality and hashing use ResultsMaterial and DataType only.
    /// </summary>
    public class DataTypeDimension : IGraphableEvaluationContextDimension, System.IEquatable<IGraphableEvaluationContextDimension>
    {
      public DataTypeDimension(Project proj, Results.Material resultsMaterial, ulong dataType)
      {
        // A Project that is not a SlideProject leaves SlideProj null, and Label and getUnits then
        // pass null units lookups a null project.
        SlideProj = proj as SlideProject;
        DataType = dataType;
        ResultsMaterial = resultsMaterial;
      }

      public SlideProject SlideProj { get; private set; }

      public Results.Material ResultsMaterial { get; set; }

      // The data type we are interested in your ChartLine - Conceptually "Stresses > Effective Stress"
      public ulong DataType { get; set; }

      // Gets the name of the dimension label for the chart.
      public string Label { get { return SlideCharting.chartingDataTypeToName(this, SlideProj.Units, true); } }

      /// <summary>   Gets the units associated with the data type on this axis. </summary>
      /// <param name="includeBrackets">  (Optional) True to include brackets. </param>
      /// <param name="labelLength">      (Optional) Length of the label being requested. </param>
      /// <returns>   The units. </returns>

      public string getUnits(bool includeBrackets = false, Units.LabelLength labelLength = Units.LabelLength.SHORT)
      {
        return Results.DataTypeUnits(ResultsMaterial, DataType, SlideProj.Units, includeBrackets, labelLength);
      }

      #region Implementation of IEquatable<IGraphableEvaluationContextDimension>

      public bool Equals(IGraphableEvaluationContextDimension other)
      {
        bool ret = false;

        if (other is DataTypeDimension otherDefined)
        {
          // We don't actually care about the project assembly location
          ret = (ResultsMaterial == otherDefined.ResultsMaterial) && DataType == (otherDefined.DataType);
        }

        return ret;
      }

      public override bool Equals(object obj)
      {
        if (obj == null || GetType() != obj.GetType())
        {
          return false;
        }

        DataTypeDimension objDefined = (DataTypeDimension)obj;

        return Equals(objDefined);
      }

      public static bool operator == (DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
      {
        // Handle null conditions
        if (v1 is null || v2 is null)
          return Equals(v1, v2);

        return v1.Equals(v2);
      }

      public static bool operator != (DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
      {
        // Handle null conditions
        if (v1 is null || v2 is null)
          return !Equals(v1, v2);

        return !v1.Equals(v2);
      }

      public override int GetHashCode()
      {
        // Keep in step with Equals: only the two compared fields feed the hash.
        return 17 * ResultsMaterial.GetHashCode() + 23 * DataType.GetHashCode();
      }

      #endregion Implementation of IEquatable<IGraphableEvaluationContextDimension>
    }
  }
}
