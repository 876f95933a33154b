/*
 * Builds a linear or grid array of translated clones of one parent geometry node's entity,
 * emitting each clone as its own derived geometry child of this operation. The profile occupies
 * parent slot 0, and its clean entity is cached in _entity whenever Profile is assigned. perform
 * reads both Profile and _entity, so a node made with the UID-only constructor needs Profile
 * assigned before perform runs. Every perform clears the previous children and rebuilds the whole
 * array, with index 0 (or 0,0) as the untranslated original.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using System;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Operation node whose children are the original profile plus its translated copies along one
    /// or two direction vectors.
    /// </summary>
    public class CopyNode : OperationNode
    {
        public Point3D _firstPoint;
        public Point3D _secondPoint;
        public Vector3D _firstVector;
        public Vector3D _secondVector;
        public int _firstCopies;
        public int _secondCopies;
        public double _firstSpacing;
        public double _secondSpacing;
        public bool _twoD;

        /// <summary>
        /// Clean entity of the profile, refreshed by the Profile setter; each copy is cloned from
        /// it rather than from the node.
        /// </summary>
        public Entity _entity;
        /// <summary>
        /// Graph handed to every derived child node created in perform.
        /// </summary>
        CAD3DGraph _graph;
        public string _nodeUID;

        public CopyNode(string uid, string name, GeometryNode profile, CAD3DGraph graph, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing, bool twoD)
            : base(uid, name, graph)
        {
            // Unlike the second constructor, this one sets Profile, which also caches the
            // profile's clean entity.
            FileLabel = "CopyNode";

            NodeType += "CopyNode";
            growParents(1);
            Profile = profile;
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            _firstVector = firstVector;
            _secondVector = secondVector;
            _firstCopies = firstCopies;
            _secondCopies = secondCopies;
            _firstSpacing = firstSpacing;
            _secondSpacing = secondSpacing;
            _twoD = twoD;
            _entity = profile.CleanEntity;
            _graph = graph;
            _nodeUID = profile.UID;
        }

        /// <summary>
        /// Stores only the profile UID; the parent slot and _entity stay unset until Profile is
        /// assigned.
        /// </summary>
        public CopyNode(string uid, string name, string nodeUID, CAD3DGraph graph, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing, bool twoD)
           : base(uid, name, graph)
        {
            NodeType += "CopyNode";
            FileLabel = "CopyNode";

            growParents(1);
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            _firstVector = firstVector;
            _secondVector = secondVector;
            _firstCopies = firstCopies;
            _secondCopies = secondCopies;
            _firstSpacing = firstSpacing;
            _secondSpacing = secondSpacing;
            _twoD = twoD;
            _graph = graph;
            _nodeUID = nodeUID;
        }

        public override bool perform()
        {
            bool performed = false;

            clearChildren();

            // A two-D request with zero second copies falls back to the one-direction branch and
            // its naming scheme.
            if (!_twoD || _secondCopies == 0)
            {
                // Runs _firstCopies + 1 times so the original is included; a negative count makes
                // the loop run zero times and perform returns false.
                for (int i = 0; i < _firstCopies + 1; i++)
                {
                    bool copy = i > 0;
                    var entity = (Entity)_entity.Clone();
                    // Offset is spacing times index times the vector, unnormalised: spacing 2
                    // along (1,0,0) with 3 copies puts nodes at x offsets 0, 2, 4 and 6.
                    entity.Translate(_firstSpacing * i * _firstVector.X, _firstSpacing * i * _firstVector.Y, _firstSpacing * i * _firstVector.Z);

                    // Index 0 yields "Name Original " and index 2 yields "Name Copy 2".
                    string name = Profile.Name + (copy ? " Copy " : " Original ") + (copy ? i.ToString() : "");
                    string uid = Guid.NewGuid().ToString();

                    var geomnode = new DerivedGeometryNode(uid, GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name), (Entity)null, entity, this, _graph);

                    geomnode.Role = Profile.Role;
                    // Each child inherits the profile's role and properties, so copies display and
                    // behave like the source.
                    geomnode.ApplyProperties(Profile);

                    addChild(geomnode);

                    performed = true;
                }
            }
            else
            {
                for (int i = 0; i < _firstCopies + 1; i++)
                {
                    for (int j = 0; j < _secondCopies + 1; j++)
                    {
                        bool copy = !(i == 0 && j == 0);
                        var entity = (Entity)_entity.Clone();
                        // The label puts the second index first, both one-based: i = 1, j = 0
                        // gives "Name 1-2".
                        var name = Profile.Name + (!copy ? " Original " : " " + (j + 1).ToString() + "-" + (i + 1).ToString());

                        entity.Translate(_firstSpacing * i * _firstVector.X, _firstSpacing * i * _firstVector.Y, _firstSpacing * i * _firstVector.Z);
                        entity.Translate(_secondSpacing * j * _secondVector.X, _secondSpacing * j * _secondVector.Y, _secondSpacing * j * _secondVector.Z);

                        // Here the name is used directly, without passing through
                        // GeomGraph.NodeNames as the one-direction branch does.
                        var geomnode = new DerivedGeometryNode(Guid.NewGuid().ToString(), name, (Entity)null, entity, this, _graph);
                        geomnode.Role = Profile.Role;
                        geomnode.ApplyProperties(Profile);

                        addChild(geomnode);

                        performed = true;
                    }
                }
            }

            return performed;
        }

        public GeometryNode Profile
        {
            get { return Parents[0] as GeometryNode; }
            set
            {
                // The cached entity is re-read from the new value, so value must not be null.
                setParent(0, value);

                _entity = value.CleanEntity;
            }
        }

        /// <summary>
        /// Returns null when there are no children; otherwise the children that are geometry nodes,
        /// in child order.
        /// </summary>
        public List<GeometryNode> Copied
        {
            get
            {
                List<GeometryNode> copied = null;
                if (Children != null)
                    copied = Children.Where(node => (node as GeometryNode) != null).Select(node => (node as GeometryNode)).ToList();
                return copied;
            }
        }


    }
}
