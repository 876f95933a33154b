/*
 * Mesher contract: the set overloads take linear paths and points, optionally with a background
 * worker, and vertices and triangles come back as double and int arrays.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using System.Collections.Generic;

namespace LORRAVIA
{
	public interface IV1BCMesher
	{
		void set(List<LinearPath> _l, List<Point3D> _p);		
		void set(List<LinearPath> _l, List<Point3D> _p, RFCBackgroundWorker bw);

		double[] GetVerts();
		int[] GetTriangles();
	}
}
