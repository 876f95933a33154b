/*
 * Contracts for copying, unit conversion and graphing. The generic copy interfaces use a
 * self-referencing constraint, so the copy or source has the implementing type; the non-generic
 * ones take a plain object. IGraphable pairs initialize and dispose calls around its sample data,
 * and reads samples and their IDs by index, bounded by getGraphableTotalNumSamples.
 */
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// The constraint ties Copy's return type to the implementer: for example, class A :
    /// ICopyable&lt;A&gt; returns an A.
    /// </summary>
    public interface ICopyable<T> where T: ICopyable<T>
    {
        T Copy();
    }

    public interface ICopyAssignable
    {
        void CopyAssign(object from);
    }

    public interface ICopyAssignable<T> where T: ICopyAssignable<T>
    {
        void CopyAssign(T from);    //will only copy supported values
    }

    /// <summary>
    /// The source is typed as object, so any check on its actual type has to be made by the
    /// implementer.
    /// </summary>
    public interface ICopyableObject
    {
        void CopyFrom(object otherObj);
    }

    public interface ICopyableSettings
    {
        void copy_settings(object otherObj);
    }

    public interface IUnitConvertable
    {
        void ConvertToUnit(Units old_unit, Units new_unit);
    }

    public interface IGraphableProvider
    {
        GraphableBase GraphContext { get; }
    }

    public interface IGraphable
    {   
        IGraphable getGraphableCopy();

        void initializeGraphableData();

        string getGraphableID();
        
        string getGraphableLabel();

        string getGraphableEntityTypeName(bool plural);

        IGraphableEvaluationContext getGraphableLocalContext();

        void setGraphableLocalContext(IGraphableEvaluationContext context);

        bool generateGraphableSampleValues();

        int getGraphableTotalNumSamples();

        /// <summary>
        /// previousSampleID defaults to null, so a caller can pass only the index.
        /// </summary>
        IGraphableSampleIdentifier getGraphableSampleID(int sampleIndex, IGraphableSampleIdentifier previousSampleID = null);

        GraphableDataValue getGraphableSampleValue(int sampleIndex);

        int NodeMaterial
        { get; }

        bool getGraphableHasConstants(IGraphableEvaluationContext context);

        GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context);

        void disposeGraphableData();
    }

    /// <summary>
    /// A value struct, so assigning it copies the label reference, the colour and the number
    /// together. The colour is a WPF System.Windows.Media.Color.
    /// </summary>
    public struct GraphableConstantData
    {
        public string label;
        public System.Windows.Media.Color colour;
        public double value;
    }

    /// <summary>
    /// Extends a sample identifier with a location text and with X, Y and Z values carried as
    /// GraphableDataValue rather than as plain doubles.
    /// </summary>
    public interface IGraphableSampleWithLocationIdentifier : IGraphableSampleIdentifier
    {
        string LocationString{ get;}
        GraphableDataValue LocationX { get; }
        GraphableDataValue LocationY { get; }
        GraphableDataValue LocationZ { get; }
    }
}
