/*
 * Imports an OBJ or STL file as one DFN mesh. The Eyeshot reader loads the file, every Mesh is
 * turned into a plain mesh and other entities are kept as they are. All of them are then merged by
 * ToUnWeldMesh into a single smooth mesh whose layer name is the file name. A file with no
 * entities, or one whose merged mesh is null or has no triangles, gives false and an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using devDept.Geometry;
using devDept.Graphics;

using System.IO;

namespace DFN3DModel
{
    public partial class DFNImport
    {
        /// <summary>
        /// dfns is set to a new empty list first, so callers get a list even on failure; on success
        /// it holds exactly one mesh.
        /// </summary>
        public static bool ImportOBJ(string filename, out IList<Entity> dfns)
        {
            dfns = new List<Entity>();

            ReadOBJ readFile = new ReadOBJ(filename);
            readFile.DoWork();

            if (!readFile.Entities.Any()) return false;

            List<Entity> converted_to_meshes = new List<Entity>(readFile.Entities.Count());
            foreach (Entity entity in readFile.Entities)
            {
                if (entity is Mesh mesh)
                {
                    Mesh unwelded = mesh.ToPlainMesh();
                    converted_to_meshes.Add(unwelded);
                }
                else
                {
                    converted_to_meshes.Add(entity);
                }
            }



            // E.g. three meshes read from "set1.obj" become one mesh on layer "set1.obj".
            Mesh dfn = converted_to_meshes.ToUnWeldMesh(Mesh.natureType.Smooth);
            if (dfn == null || !dfn.Triangles.Any()) return false;
            dfn.LayerName = Path.GetFileName(filename);
            dfns.Add(dfn);

            return dfns.Any();

        }

        /// <summary>
        /// Same steps as ImportOBJ, with ReadSTL as the reader.
        /// </summary>
        public static bool ImportSTL(string filename, out IList<Entity> dfns)
        {
            dfns = new List<Entity>();

            ReadSTL readFile = new ReadSTL(filename);
            readFile.DoWork();

            if (!readFile.Entities.Any()) return false;

            List<Entity> converted_to_meshes = new List<Entity>(readFile.Entities.Count());
            foreach (Entity entity in readFile.Entities)
            {
                if (entity is Mesh mesh)
                {
                    Mesh unwelded = mesh.ToPlainMesh();
                    converted_to_meshes.Add(unwelded);
                }
                else
                {
                    converted_to_meshes.Add(entity);
                }
            }

            Mesh dfn = converted_to_meshes.ToUnWeldMesh(Mesh.natureType.Smooth);
            if (dfn == null || !dfn.Triangles.Any()) return false;
            dfn.LayerName = Path.GetFileName(filename);
            dfns.Add(dfn);

            return dfns.Any();
        }
      

    
    }
}
