/*
 * Collects the faces of an imprinted node that belong to component 0. Face pieces and the
 * face-to-component map are paired by index, and pieces without an entity are skipped.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA
{
    public static class ImprintedNodeSelectedFacesFinder
    {
        public static IEnumerable<EntityPiece> FindSelectedFaces(GeometryNode imprinted)
        {
            var faces = new List<EntityPiece>();
            var subset = imprinted.Sub.GetFaceEntityPieces();
            var faceToComponentMap = imprinted.Sub.FaceToComponentMap;

            for (int i = 0; i < faceToComponentMap.Count; i++)
            {
                if (faceToComponentMap[i] == 0)
                {
                    var f = subset[i];
                    if (f.Entity != null)
                        faces.Add(f);
                }
            }

            return faces;
        }
    }
}
