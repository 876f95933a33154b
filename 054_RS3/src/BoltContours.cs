/*
 * Builds a result query line that follows one bolt of a bolt pattern through its result sections.
 * The static getSectionsSegments turns the bolt's section elements into an ordered point list,
 * which the constructor passes to LineQueryBase as the path. The constructor then replaces the
 * inherited labels with one BoltContourLabelModel per path vertex. A bolt is identified by its
 * geometry node UID and its index in the pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    public class BoltContourGeometryNode : LineQueryBase
    {
        public BoltContourGeometryNode(string uid, string name, CAD3DGraph graph, BoltContourOperationNode parentOperation, int indexIntoPattern, bool initializeLater)
            : this(uid, name, null, graph, parentOperation, indexIntoPattern, initializeLater)
        {
        }

        /// <summary>
        /// The base call computes the path from the parent operation's bolt results metadata before
        /// this body runs.
        /// </summary>
        public BoltContourGeometryNode(string uid, string name, LabelModel label, CAD3DGraph graph, BoltContourOperationNode parentOperation, int indexIntoPattern, bool initializeLater)
            : base(uid, name, getSectionsSegments(parentOperation.BoltsResultsMetaData, parentOperation.BoltNode.UID, indexIntoPattern), label, graph, 3, false, initializeLater)
        {
            FileLabel = "BoltContourGeometryNode";

            if (parentOperation != null)
            {
                growParents(1);
                ParentOperation = parentOperation;
            }

            BoltID = new ResultsBoltsMetaData.BoltIdentifier(parentOperation.BoltNode.UID, indexIntoPattern);

            // Clear out LabelModels and re add
            Labels.Clear();
            // One label per vertex, indexed by its position, so label i sits at Path.Vertices[i].
            for (int i = 0; i < Path.Vertices.Count(); i++)
            {
                BoltContourLabelModel label_i = new BoltContourLabelModel(Guid.NewGuid().ToString(), Path.Vertices[i], this, i);
                Labels.Add(label_i);
            }
        }

        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            // Requests the same single solid data type, 47, as DeformationRelatedNode.
            requiredSolidDataTypes.Add(47ul);
        }

        /// <summary>
        /// ID that contains the bolt geometry node ID and index to indicate the specific bolt
        /// </summary>
        public ResultsBoltsMetaData.BoltIdentifier BoltID { get; private set; }        

        /// <summary>
        /// Each element contributes its Item1 node and, when present, its Item3 node. Only the last
        /// element of the last section also contributes Item2, which closes the line. Example: two
        /// sections of one element each, with no Item3, give three points: first Item1, second
        /// Item1, second Item2.
        /// </summary>
        public static List<Point3D> getSectionsSegments(ResultsBoltsMetaData boltsResultsMetaData, string boltGeometryNodeID, int indexIntoPattern)
        {
            List<Point3D> pts = new List<Point3D>();
            ResultsBoltsMetaData.BoltIdentifier boltID = new ResultsBoltsMetaData.BoltIdentifier(boltGeometryNodeID, indexIntoPattern);
            int numSections = boltsResultsMetaData.getBoltNumSections(boltID);
            List<ResultsBoltsMetaData.BoltSection> boltSections = new List<ResultsBoltsMetaData.BoltSection>();

            // Capture all the bolt sections visualized (should be numSections)
            for (int i = 0; i < numSections; i++)
            {
                ResultsBoltsMetaData.BoltSection boltSection = boltsResultsMetaData.getBoltSection(boltID, i);
                boltSections.Add(boltSection);
            }

            Point3D lastNode = null;
            for (int i = 0; i < numSections; i++)
            {
                for (int elementIndex = 0; elementIndex < boltSections[i].elements.Count; elementIndex++)
                {
                    pts.Add(boltSections[i].elements[elementIndex].nodeLocations.Item1);
                    if (boltSections[i].elements[elementIndex].nodeLocations.Item3 != null)
                    {
                        pts.Add(boltSections[i].elements[elementIndex].nodeLocations.Item3);
                    }

                    if (i == numSections - 1 && elementIndex == boltSections[i].elements.Count - 1)
                        lastNode = boltSections[i].elements[elementIndex].nodeLocations.Item2;
                }
            }            
            pts.Add(lastNode);
            return pts;            
        }

        /// <summary>
        /// Joins the pattern index and the bolt UID with a hyphen; index 2 and UID "abc" give
        /// "2-abc".
        /// </summary>
        public static string getBoltContourGeometryNodeID(BoltGeometryNode boltNode, int indexIntoPattern)
        {
            return indexIntoPattern.ToString() + "-" + boltNode.UID;
        }

        public override void IntersectWithMesh()
        {            
            // Intersection uses the bounding volume rather than the FE mesh.
            IntersectWithBoundingVolume();
        }
    }

    public class BoltContourLabelModel : LineQueryLabelModel
    {
        public BoltContourLabelModel(string id, Point3D target, LineQueryBase boltNode, int index) : base(id, target, boltNode, index)
        {
        }
    }

}
