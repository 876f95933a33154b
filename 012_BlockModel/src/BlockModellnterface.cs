/*
 * Declares the contracts the block model code depends on. Inquirers look up material functions and
 * property data from a project, and a graph adds or removes block model nodes. Small query
 * interfaces over (i, j, k) block indices can be combined to give iteration, membership tests,
 * value lookup, bounds, numeric statistics and discrete remapping. A parameters contract covers
 * binary and CSV serialization.
 */
using System.Collections.Generic;
using System.IO;
using LORRAVIA;
using System;
using LORRAVIA.Vector.XYZ;
using LORRAVIA.Vector;

namespace BlockModel
{
  public interface IFunctionInquirer
  {
    bool InqueryMaterialFunction(IStagedProject proj, out BlockModelMaterialFunctionInformation info);
    bool InqueryMaterialFunctionIDFromProperty(IStagedProject proj, PropertyData prop, out string functionID);

  }

  public interface IPropertyDataInquirer
  {
    Dictionary<string, PropertyData> InquryAllPropertyDataInUniqueID(ICAD3DProject proj);
  }

  public interface IBlockModelGraph
  {
    void CreateNewBlockModelNode(BlockModelMaterialFunctionInformation info);
    void RemoveBlockModelNode(string nodeID);
  }

  public interface ISupportBlockModelFunctionLibrary
  {
    bool HasBlockModels();
    bool HasBlockModelMatData();
  }


  public interface IBlockModelQuery
  {
    IEnumerable<(int i, int j, int k)> IndicesInQuery();
  }

  public interface IIndexableBlockModelQuery
  {
    bool IsIndexInQuery(in (int i, int j, int k) index);
  }

  public interface IValueHavingBlockModelQuery<T>
  {
    bool TryGetValue(in (int i, int j, int k) index, out T ret);
    T GetValue(in (int i, int j, int k) index);
  }

  // force query users to implement how to fix invalid index
  public interface IInvalidBlockQueryIndexFixable<T>
  {
    /// <summary>
    /// The value map is passed with the rejected index so an implementation can choose a
    /// replacement from its values. The bool reports whether fixedIndex holds one.
    /// </summary>
    bool TryFixInvalidBlockQueryIndex(IValueHavingBlockModelQuery<T> idMap, (int i, int j, int k) index, out (int i, int j, int k) fixedIndex);
  }

  /// <summary>
  /// T is covariant, so a query over a derived value type can be used where a query over a base
  /// type is expected.
  /// </summary>
  public interface IValueIterableBlockModelQuery<out T>
  {
    IEnumerable<T> ValuesInQuery();
  }

  public interface IBoundedBlockModelQuery
  {
    Tuple<(int i, int j, int k), (int i, int j, int k)> GetBoundingMinMax();
  }

  public interface INumericPerMaterialQueryable
  {
    void OnQueryNumericParametersByMaterial(BlockModelFunctionData bmFuncData, PropertyData propData);
    void ResetToDefaultNumeric();
  }

  public interface IContineousNumericValueHavingBlockModelQuery
  {
    double mean();
    double min();
    double max();
  }

  public interface IDiscreteValueHavingBlockModelQuery<T>
  {
    IEnumerable<T> GetAllValueOptions();
  }

  public interface IRemapableDiscreteValueHavingBlockModelQuery<T>
  {
    void Remap(System.Func<T, T> mappingFunction);
  }

  public interface IBlockModelParameters
  {
    void Serialize(BinaryWriter w);
    void Deserialize(BinaryReader r);

    // To unify serialization by csv.
    string CreateCSVString();
  }
}
