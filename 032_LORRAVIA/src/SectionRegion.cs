/*
 * Collects a geometry node's section profile lines and region mesh into one list of viewed
 * entities, applying the given transformation to each while constructing; a null profile list or
 * mesh is left out of that list.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA;

public class SectionRegion
{
    public GeometryNode Source { get; private set; }

    public IList<LinearPath>? ProfileLines { get; private set; }
    public List<Entity> ViewedEntities { get; private set; } = new();
    public Mesh? RegioneMesh { get; private set; }

    public SectionRegion(GeometryNode source, IList<LinearPath>? profileLines, Mesh? regionMesh, Transformation transformation)
    {
        Source = source;
        ProfileLines = profileLines;
        RegioneMesh = regionMesh;
        if (ProfileLines is not null) ViewedEntities.AddRange(ProfileLines);

        if (regionMesh is not null) ViewedEntities.Add(regionMesh);

        foreach (var entity in ViewedEntities)
        {
            // TransformBy changes the entity itself, so the caller's profile lines and mesh
            // objects are moved too, not copies.
            entity.TransformBy(transformation);
        }
    }
}
