/*
 * Extends a box of stress-grid field points with a finite element mesh. For each cleaned field
 * point it records which tetrahedral elements contain it, and it holds one set of point results
 * tagged with a data type and stage. The lookup runs when a mesh is set while field points exist,
 * and again after field points are rebuilt if a mesh is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EntityOperators;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    public class RegionOfInterestNode : StressGridBoxFieldPointNode
    {
       
        /// <summary>
        /// Indexed like CleanFieldPoints; each entry holds one-based element IDs for that point,
        /// empty when none is found or no mesh is set.
        /// </summary>
        protected List<int[]> _elementIDs;
        protected IMesher3D _feMesh;
        protected Tuple<ulong, Stage, List<double>> _pointResults;

        public RegionOfInterestNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater, string role, PrimitiveBoxParameters boxParameters) :
                base(uid, name, origEnt, cleanEnt, graph, initializeLater, role, boxParameters, "RegionOfInterestNode")
        {
            _elementIDs = new List<int[]>();
            _feMesh = null;
        }
       
        /// <summary>
        /// Copies identity, entities, role and box parameters with initializeLater true, then
        /// reapplies each transformation in order.
        /// </summary>
        public RegionOfInterestNode(StressGridBoxFieldPointNode node) : this(node.UID, node.Name, node.OriginalEntity, node.CleanEntity, node.GeomGraph, true, node.Role, node.BoxParameters)
        {
            for(int i = 0; i < node.Transformations.Count; i++)
            {
                AddTransformation(node.Transformations[i]);
            }
        }

        public List<int[]> ElementIDs { get => _elementIDs; }
        public IMesher3D FEMesh { get => _feMesh; }
        public Tuple<ulong, Stage, List<double>> PointResults { get => _pointResults; }

        public void SetPointResults(List<double> results, Stage stage, ulong dataType)
        {
            _pointResults = new Tuple<ulong, Stage, List<double>>(dataType, stage, results);
        }

        /// <summary>
        /// Runs the element lookup afresh for each point rather than reading _elementIDs.
        /// </summary>
        public int checkEmptyPoints()
        {
            int emptyElementDomain = 0;
            for(int i = 0; i < CleanFieldPoints.Count; i++)
            {
                if (!getElementID(CleanFieldPoints.ElementAt(i)).Any())
                {
                    emptyElementDomain++;
                }
            }
            return emptyElementDomain;
        }

        public void SetIntersectedGeometry(IMesher3D feMesh)
        {
            _feMesh = feMesh;

            if(FEMesh != null && CleanFieldPoints != null)
            {
                IntersectWithMesh();
            }
        }

        public override void ConstructFieldPoints()
        {
            base.ConstructFieldPoints();
            if (FEMesh != null)
            {
                IntersectWithMesh();
            }
        }

        protected int[] getElementID(Point3D location)
        {
            List<int> elementIndices = new List<int>();

            if(FEMesh != null)
            {
                // Candidates are the elements connected to the mesh node at the point's location;
                // each is rebuilt as a mesh entity and tested for containment.
                var elementsConnectedToNode = FEMesh.GetElementsConnectedToNode(location);

                for(int i = 0; i < elementsConnectedToNode.Count; i++)
                {
                    Mesh ent = Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, elementsConnectedToNode[i]);
                    var containment = Geometer.InsideMesh(location, ent, -1.0);
                    // Boundary hits are collected and the search goes on; an interior hit is added
                    // and ends it. Indices become one-based, so element 0 is stored as 1.
                    if (containment == GeometricContainment.BOUNDARY)
                    {
                        elementIndices.Add(elementsConnectedToNode[i] + 1);
                    }
                    else if (containment == GeometricContainment.INTERIOR)
                    {
                        elementIndices.Add(elementsConnectedToNode[i] + 1);
                        break;
                    }
                }

                return elementIndices.ToArray();
            }
            else
            {
                return elementIndices.ToArray();
            }
        }

        public void IntersectWithMesh()
        {
            _elementIDs.Clear();
            _elementIDs = new List<int[]>(CleanFieldPoints.Count);
            for (int i = 0; i < CleanFieldPoints.Count; i++)
            {
                _elementIDs.Add(getElementID(CleanFieldPoints[i]));
            }
        }
    }
}
