/*
 * Extends the library's entity graphics data with index sets for faces, edges and vertices, plus a
 * color for each kind; GraphicsUtility.DrawFaceGraphicsData skips any GDE whose Faces set is empty
 * and draws the rest with FaceColr.
 */
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace EntityOperators{
	public class GDE: EntityGraphicsData{

		#region Parameters
		public HashSet<int> Faces { get; } = new HashSet<int>();
		public HashSet<int> Ts { get; } = new HashSet<int>();
		/// <summary>
		/// Pairs are compared in order, so (1, 2) and (2, 1) are stored as two separate edges.
		/// </summary>
		public HashSet<(int, int)> Edges { get; } = new HashSet<(int, int)>();
		public HashSet<int> Verts { get; } = new HashSet<int>();
		public Color FaceColr;
		public Color EdgeColr;
		public Color VertColr;
		#endregion // Parameters

		#region Constructor
		public GDE(Color fc, Color ec, Color vc) {
			FaceColr = fc;
			EdgeColr = ec;
			VertColr = vc;
		}
		#endregion // constructor

		#region Methods

		public bool AnyTs => Ts != null && Ts.Count > 0;
		public bool AnyEs => Edges != null && Edges.Count > 0;
		public bool AnyVs => Verts != null && Verts.Count > 0;

		/// <summary>
		/// Only the index sets are emptied; the three colors keep their values.
		/// </summary>
		public void ClearAll() {
			Faces.Clear();
			Ts.Clear();
			Edges.Clear();
			Verts.Clear();
		}
		#endregion // Methods //GDE class

	}
}
