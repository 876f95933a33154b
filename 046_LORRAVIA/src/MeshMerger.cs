/*
 * Merges every Mesh in the list into the first Mesh found and skips other entities. The first mesh
 * itself receives the merges. Result is null when the list holds no Mesh.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
public class MeshMerger
{
    readonly Mesh _result;
    public Mesh Result { get { return _result; }}

    public MeshMerger(List<Entity> ent)
    {
        _result = null;
        foreach (var entity in ent)
        {
            if(!( entity is Mesh )) continue;
            Mesh other = entity as Mesh;
            if(_result == null)
            {
                _result = other;
                continue;
            }
            _result.MergeWith(other, false, false);
        }
    }
}
}
