/*
 * Models a box whose centre is Location (inherited from Origin) and whose extents along
 * caller-supplied axes i, j and k are held in Size. ScaledLocalAxes turns those axes into edge
 * vectors, and GetCorners and GetFacePoints step from the centre along them. GetTriangles returns
 * index triangles, two per face, that refer to the eight-corner order GetCorners yields. Serialize
 * and Deserialize add the three Size doubles after Origin's data, and Facing pairs a block with
 * one of its six sides.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using static BlockModel.Facing;
using EntityOperators;
using System.IO;

namespace BlockModel
{
	public class BaseBlock: Origin
	{
		/// <summary>
		/// Extents along the i, j and k axes. Size is a field rather than a property, so callers
		/// can assign single items such as Size.Item1 in place.
		/// </summary>
		public (double,double,double) Size = (0,0, 0);
		public IEnumerable<(Point3D, Option)> GetFacePoints(Point3D i, Point3D j, Point3D k)
		{
			var di = new Point3D();
			var dj = new Point3D();
			var dk = new Point3D();
			// The 0.5 scalar gives half-size edge vectors, so each point lands on the centre of a
			// face; e.g. Size (4,2,2) with i = (1,0,0) puts the PlusI point 2 units along i from
			// Location.
			ScaledLocalAxes(i, j, k, out di, out dj, out dk, 0.5);
			var rawLocation = new Point3D(Location.Item1, Location.Item2, Location.Item3);

			yield return (rawLocation + di, Option.PlusI);
			yield return (rawLocation + dj, Option.PlusJ);
			yield return (rawLocation + dk, Option.PlusK);
			yield return (rawLocation - di, Option.MinusI);
			yield return (rawLocation - dj, Option.MinusJ);
			yield return (rawLocation - dk, Option.MinusK);

		}

		/// <summary>
		/// The corner order fixes the indices used by GetTriangles(Option): 0 is the minimum
		/// corner, and 1-3 are 0 plus dk, dk+dj and dj. Corners 4-7 repeat this shifted by di (4 =
		/// +di, 5 = +di+dk, 6 = +di+dk+dj, 7 = +di+dj).
		/// </summary>
		public IEnumerable<Point3D> GetCorners(Point3D i, Point3D j, Point3D k)
		{
			var di = new Point3D();
			var dj = new Point3D();
			var dk = new Point3D();
			ScaledLocalAxes(i, j, k, out di, out dj, out dk);
			var rawLocation = new Point3D(Location.Item1, Location.Item2, Location.Item3);
			// These are full edge vectors, so half of their sum steps from the centre to the
			// corner with the lowest i, j and k.
			var orig = rawLocation - (di + dj + dk) / 2;

			yield return orig;
			var a = orig + dk;
			yield return a;
			var b = a + dj;
			yield return b;
			var c = orig + dj;
			yield return c;
			var d = orig + di;
			yield return d;
			var e = d + dk;
			yield return e;
			var f = e + dj;
			yield return f;
			var g = d + dj;
			yield return g;
		}


		/// <summary>
		/// Multiplies each axis by its matching Size item; a null axis gives a null edge vector
		/// rather than throwing.
		/// </summary>
		public void ScaledLocalAxes(Point3D i, Point3D j, Point3D k, out Point3D di, out Point3D dj, out Point3D dk)
		{
			di = i == null ? null : i * this.Size.Item1;
			dj = j == null ? null : j * this.Size.Item2;
			dk = k == null ? null : k * this.Size.Item3;
		}

		public void ScaledLocalAxes(Point3D i, Point3D j, Point3D k, out Point3D di, out Point3D dj, out Point3D dk, double scalar)
		{
			di = i == null ? null : i * this.Size.Item1 * scalar;
			dj = j == null ? null : j * this.Size.Item2 * scalar;
			dk = k == null ? null : k * this.Size.Item3 * scalar;
		}

		/// <summary>
		/// Enum.GetValues returns Option values in declaration order, so this yields twelve
		/// triangles, two each for PlusI, PlusJ, PlusK, MinusI, MinusJ and MinusK.
		/// </summary>
		public IEnumerable<IndexTriangle> GetTriangles(int offset = 0)
		{
			var options = Enum.GetValues(typeof(Option));
			foreach (var option in options)
			{
				var triangles = GetTriangles((Option) option, offset);

				foreach (var triangle in triangles)
				{
					yield return triangle;
				}
			}
		}

		public IEnumerable<IndexTriangle> GetTriangles(IEnumerable<Facing> fs, int offset = 0)
		{
			foreach (var f in fs)
			{
				var triangles = GetTriangles(f.Side, offset);
				foreach (var triangle in triangles)
				{
					yield return triangle;
				}
			}
		}

		/// <summary>
		/// Indices refer to the GetCorners order, and each face uses only the four corners on that
		/// side; for PlusI these are the four that include +di. Offset shifts the indices to where
		/// this block's corners sit in a shared vertex list; e.g. offset 8 turns the first PlusI
		/// triangle (4,7,5) into (12,15,13).
		/// </summary>
		public IEnumerable<IndexTriangle> GetTriangles(Option op, int offset = 0)
		{
			switch (op)
			{
				case Option.PlusI:
					yield return new IndexTriangle(4 + offset, 7 + offset, 5 + offset);
					yield return new IndexTriangle(6 + offset, 5 + offset, 7 + offset);
					break;
				case Option.PlusJ:
					yield return new IndexTriangle(3 + offset, 2 + offset, 7 + offset);
					yield return new IndexTriangle(6 + offset, 7 + offset, 2 + offset);
					break;
				case Option.PlusK:
					yield return new IndexTriangle(2 + offset, 1 + offset, 6 + offset);
					yield return new IndexTriangle(5 + offset, 6 + offset, 1 + offset);
					break;
				case Option.MinusI:
					yield return new IndexTriangle(0 + offset, 1 + offset, 3 + offset);
					yield return new IndexTriangle(2 + offset, 3 + offset, 1 + offset);
					break;
				case Option.MinusJ:
					yield return new IndexTriangle(5 + offset, 1 + offset, 4 + offset);
					yield return new IndexTriangle(0 + offset, 4 + offset, 1 + offset);
					break;
				case Option.MinusK:
					yield return new IndexTriangle(4 + offset, 0 + offset, 7 + offset);
					yield return new IndexTriangle(3 + offset, 7 + offset, 0 + offset);
					break;
			}
		}

		/// <summary>
		/// Writes Location (through Origin) and then Size, six doubles in all; Deserialize must
		/// read them back in this same order.
		/// </summary>
		public override void Serialize(BinaryWriter w)
		{
			base.Serialize(w);
			if (w != null)
			{
				w.Write(this.Size.Item1);
				w.Write(this.Size.Item2);
				w.Write(this.Size.Item3);
			}
		}

		public override void Deserialize(BinaryReader r)
		{
			base.Deserialize(r);
			if (r != null)
			{
				this.Size.Item1 = r.ReadDouble();
				this.Size.Item2 = r.ReadDouble();
				this.Size.Item3 = r.ReadDouble();
			}
		}


	}

	public class Facing
	{
		public readonly BaseBlock Source;
		public readonly Option Side;
		public bool IsShared;

		public Facing(BaseBlock block, Option side)
		{
			Source = block;
			Side = side;
		}

		/// <summary>
		/// Because the enum is nested here, BaseBlock can use it without qualification through its
		/// using static directive for Facing.
		/// </summary>
		public enum Option
		{
			PlusI,
			PlusJ,
			PlusK,
			MinusI,
			MinusJ,
			MinusK
		}
	}
}
