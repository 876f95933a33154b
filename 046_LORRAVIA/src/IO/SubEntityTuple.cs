/*
 * Struct of five public maps relating points, mesh triangles, faces, contours, components and edge
 * vertex pairs.
 */
using System.Collections.Generic;
using EntityOperators.Map;

namespace LORRAVIA.IO
{
	public struct SubEntityTuple
	{
		public MtoN<(int, int), int> point2meshtriangles;
		public MtoN<int, int> meshtriangles2face;
		public KeyedHashset<int, (int, int)> face2contours;
		public Dictionary<int, int> face2component;
		public Oneto1<(int, int), int> edgeverts2edgeid;
	}
}
