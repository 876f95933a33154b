/*
 * Collects lists of vectors under string IDs and merges them into one list with near-duplicates
 * dropped. Add, Remove and Clear edit the map. GetInsertion flattens it, first normalizing the
 * stored vectors in place when the instance was built with normalize_ set to true.
 */
using AuxilaryAlgorithms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TunnelDesigner
{
  public class TunnelInsertion
  {
    //properties
    bool is_normalized;
    public Dictionary<string, List<Vector3D>> insertion_models { get; private set; }

    //ctor, etc
    public TunnelInsertion(bool normalize_)
    {
      is_normalized = normalize_;
      insertion_models = new Dictionary<string, List<Vector3D>>();
    }

    public TunnelInsertion(TunnelInsertion other)
    {
      // Copies each list vector by vector, so edits to one instance's vectors do not reach the
      // other.
      insertion_models = new  Dictionary<string, List<Vector3D>>(other.insertion_models.Count);

      foreach (var pair in other.insertion_models)
      {
        insertion_models[pair.Key] = ClonePointList(pair.Value);
      }
    }

    //methods (public)------------------------------------
    public List<Vector3D> ClonePointList(List<Vector3D> to_copy)
    {
      List<Vector3D> p = new List<Vector3D>(to_copy.Count);
      foreach (var pt in to_copy)
      {
        p.Add(new Vector3D(pt.X, pt.Y, pt.Z));
      }
      return p;
    }

    /// <summary>
    /// A new ID stores the caller's list itself, so a later Add with the same ID appends into that
    /// caller-owned list.
    /// </summary>
    public void Add(string ID, List<Vector3D> vectors)
    {
      if (!(insertion_models.ContainsKey(ID)))
      {
        insertion_models[ID] = vectors;
        return;
      }

      insertion_models[ID].AddRange(vectors);
    }

    public void Remove(string ID)
    {
      if (!insertion_models.ContainsKey(ID))
        return;

      insertion_models.Remove(ID);
    }

    public void Clear()
    {
      insertion_models.Clear();
    }

    private void NormalizeCollections()
    {
      foreach (var pair in insertion_models)
      {
        foreach (var pt in pair.Value)
        {
          pt.Normalize();
        }
      }
    }

    //merges the vectors of all insertion models, dropping near-duplicates
    public List<Vector3D> GetInsertion()
    {
      // When two vectors compare equal under the 1e-4 comparer, the one added first is kept. The
      // result's order is not guaranteed to follow the order of IDs or vectors.
      HashSet<Vector3D> mergeset = new HashSet<Vector3D>(new VectorEqualityComparer(1e-4));
      if (is_normalized)
        NormalizeCollections();

      foreach (var pair in insertion_models)
      {
        foreach (var v in pair.Value)
        {
          mergeset.Add(v);
        }
      }

      return new List<Vector3D>(mergeset);
    }
  }
}
