using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Containment tree of closed contours. The root may hold a null Contour, because Contains is
    /// only called on its children and on nodes being added.
    /// </summary>
    public class ContourTreeNode
    {
        public List<ContourTreeNode> InnerContourNodes = new List<ContourTreeNode>();
        public List<Point> Contour;

        /// <summary>
        /// Pushes the node down to the deepest existing contour containing it. Otherwise it becomes
        /// a child here and adopts the current children it encloses.
        /// </summary>
        public void AddContour(ContourTreeNode contourNode)
        {
            bool isParent = false;
            //Check if one of the inner contours contains contourNode
            foreach (var innerContourNode in InnerContourNodes)
            {
                if (innerContourNode.Contains(contourNode))
                {
                    innerContourNode.AddContour(contourNode);
                    isParent = true;
                    break;
                }
            }

            // Adopted children are removed in a later loop, because removing from
            // InnerContourNodes inside the foreach over it would throw.
            if (!isParent)
            {
                //The contourNode might be parent of some of the current inner contour nodes
                foreach (var innerContourNode in InnerContourNodes)
                {
                    if (contourNode.Contains(innerContourNode))
                        contourNode.AddContour(innerContourNode);
                }

                //Remove its children from the inner contour nodes
                foreach (var innerContourNode in contourNode.InnerContourNodes)
                    InnerContourNodes.Remove(innerContourNode);

                //Add the node
                this.InnerContourNodes.Add(contourNode);
            }
        }

        /// <summary>
        /// Levels alternate: children are boundaries, grandchildren their holes,
        /// great-grandchildren new boundaries. Example: A holds B holds C gives A with hole B, plus
        /// C as a separate polygon.
        /// </summary>
        public List<PolygonWithHoles> CollectOneLevelContourLoops()
        {
            var polygonWithHoles = new List<PolygonWithHoles>();
            foreach (var innerContourNode in InnerContourNodes)
            {
                //Get the first level contour
                var newContour = innerContourNode.GetOneLevelContour();
                polygonWithHoles.Add(newContour);
                //Get other contour
                foreach (var innerInnerContourNode in innerContourNode.InnerContourNodes)
                {
                    var collectedContours = innerInnerContourNode.CollectOneLevelContourLoops();
                    polygonWithHoles.AddRange(collectedContours);
                }
            }
            return polygonWithHoles;
        }

        /// <summary>
        /// Return the contour, but not its inner contour nodes (they will then be obtained from collect contour loops)
        /// </summary>
        private PolygonWithHoles GetOneLevelContour()
        {
            // Holes share the children's point lists; they are not copies.
            List<List<Point>> holes = InnerContourNodes.Select(cn => cn.Contour).ToList();
            return new PolygonWithHoles(Contour, holes);
        }

        /// <summary>
        /// The first point of the other contour not on this boundary decides: 1 means inside, -1
        /// outside. If every point is on the boundary, or the contour is empty, the result is
        /// false.
        /// </summary>
        private bool Contains(ContourTreeNode contourNode)
        {
            if (contourNode == null || contourNode.Contour == null) return false;

            foreach (var point in contourNode.Contour)
            {
                switch (BCGeometry.IsPointInRegion(point, Contour.ToArray()))
                {
                    //Point is in the Contour
                    case 1:
                        return true;
                    //Point is not in the contour
                    case -1:
                        return false;
                    //Check a next point
                    default:
                        break;
                }
            }

            //Nothing found
            return false;
        }
    }
}
