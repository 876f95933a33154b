// Stand-in for RS2Interop.Phase2PropertyContourMeshInterop (the 2D program's triangular mesher,
// native wrapper not in this source). The native mesher is not here, so meshing makes no nodes and
// no elements.
using System;
using System.Collections.Generic;
using System.Windows;

namespace RS2Interop
{
    public class Phase2PropertyContourMeshInterop : IDisposable
    {
        private readonly List<Point> _nodes = new List<Point>();
        private readonly List<List<int>> _elements = new List<List<int>>();

        /// <summary>
        /// Stand-in: the boundaries are taken but nothing is meshed from them.
        /// </summary>
        public void AddBoundariesToMesh(List<Point> externalBoundary, List<List<Point>> interiorBoundaries, bool closed)
        {
        }

        /// <summary>
        /// Stand-in: no mesher, so the mesh stays empty.
        /// </summary>
        public void Mesh2d(int elementType, int meshType)
        {
        }

        public int GetNumNodes()
        {
            return _nodes.Count;
        }

        public void GetNode(int index, ref double x, ref double y)
        {
            x = _nodes[index].X;
            y = _nodes[index].Y;
        }

        public void InitFastGetElement()
        {
        }

        public int FastGetNumElements()
        {
            return _elements.Count;
        }

        public void FastGetElement(int index, int start, ref int numNodes, ref List<int> nodes, bool includeLast)
        {
            nodes = new List<int>(_elements[index]);
            numNodes = nodes.Count;
        }

        public void Dispose()
        {
        }
    }
}
