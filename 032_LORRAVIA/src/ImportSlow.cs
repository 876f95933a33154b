/*
 * Plain data holders: the arguments carry a project, an entity array, a target graph, and name and
 * role arrays, while the result collects the created geometry nodes in a list that starts empty.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class ImportSlowResult
    {
        public List<PrimitiveGeomNode> newNodes = new List<PrimitiveGeomNode>();
        public ImportSlowResult()
        {
        }
    }
    
    public class ImportSlowArguments
    {
        public Project proj;
        public Entity[] entitites;
        public CAD3DGraph graph;
        public string[] names;
        public string[] roles;

        public ImportSlowArguments()
        {
        }
    }
}
