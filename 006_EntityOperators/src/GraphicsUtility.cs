using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using OpenGL;

namespace EntityOperators {
	/// <summary>
	/// Graphics data drawing utility class.
	/// </summary>
	public static class GraphicsUtility {
		#region Parameters
		const int NORMAL_POINT_SIZE = 3;
		#endregion // Parameters

		#region Methods for Immediate Drawing
		/// <summary>
		/// Draw graphics entity data.
		/// </summary>
		/// <param name="rc">Render context</param>
		/// <param name="egd">Entity graphics data to draw</param>
		/// <param name="colr">drawing color</param>
		[HandleProcessCorruptedStateExceptions]
		public static void DrawGraphicsData(RenderContextBase rc, EntityGraphicsData egd, Color colr) {
			// Nothing is drawn or changed when the data still needs compiling, so the render state
			// stays as the caller left it.
			if (rc == null || egd == null || egd.NeedToCompile()) {
				return;
			}

			// The alpha of the current material decides transparency and is also given to the
			// highlight colour, so the colour argument's own alpha is ignored.
			var alpha = rc.CurrentMaterial.Diffuse.A;
			bool transparent = alpha != 255;

			// Depth state is pushed only for opaque drawing, and the pop at the end uses the same
			// flag so push and pop stay paired.
			if (!transparent) {
				rc.PushDepthStencilState();
				rc.SetState(depthStencilStateType.defaultFor3D);
			}

			// Wire, front and back colours are saved here and put back after drawing, because the
			// highlight colour below replaces both front and back diffuse.
			Color old_wire_color = rc.CurrentWireColor;
			Color old_diffuse_color = rc.CurrentMaterial.Diffuse;
			Color old_teddy_color = rc.CurrentBackMaterial.Diffuse;

			rc.SetMaterialFrontAndBackDiffuse(sel_colr(alpha, colr), true);

            // Draw failures, including access violations (which the attribute on this method lets
            // a catch see), are swallowed so that the colour restore and the stencil pop below
            // still run.
            try {
                rc.Draw(egd, primitiveType.DynamicSolid);
            } catch (AccessViolationException) {

            } catch (Exception) {
                
            }

			rc.SetColorWireframe(old_wire_color);
			rc.SetMaterialFrontDiffuse(old_diffuse_color);
			rc.SetMaterialBackDiffuse(old_teddy_color);

			if (!transparent) {
				rc.PopDepthStencilState();
			}
		}

		/// <summary>
		/// Draw graphics entity data.
		/// </summary>
		/// <param name="rc">Render context</param>
		/// <param name="gdes">Graphics data entities to draw</param>
		/// <param name="alpha">alpha value (0-255)</param>
		[HandleProcessCorruptedStateExceptions]
		public static void DrawFaceGraphicsData(RenderContextBase rc, GDE[] gdes, int alpha = 255) {
			// A null or empty array returns before any state is pushed, so there is nothing to
			// restore.
			if (rc == null || gdes == null || gdes.Length == 0) {
				return;
			}

			// Transparency comes from the current material, while the alpha parameter, 255 by
			// default, sets the alpha of each face colour.
			var alpha2 = rc.CurrentMaterial.Diffuse.A;
			bool transparent = alpha2 != 255;

			if (!transparent) {
				rc.PushDepthStencilState();
				rc.SetState(depthStencilStateType.defaultFor3D);
			}

			var old_wire_color = rc.CurrentWireColor;
			var old_diffuse_color = rc.CurrentMaterial.Diffuse;
			var old_teddy_color = rc.CurrentBackMaterial.Diffuse;

			for (int i = 0; i < gdes.Length; ++i) {
				var gde = gdes[i];
				// Null entries, entries with no faces and entries still needing compiling are
				// skipped, and the rest of the array is still drawn.
				if (gde == null || gde.Faces.Count == 0 || gde.NeedToCompile()) {
					continue;
				}
				// Each entry draws in its own face colour combined with the shared alpha argument.
				rc.SetMaterialFrontAndBackDiffuse(sel_colr(alpha, gde.FaceColr));
				try {
					rc.Draw(gde, primitiveType.DynamicSolid);
				} catch (AccessViolationException) {

				} catch (Exception) {

				}
			}

			rc.SetColorWireframe(old_wire_color);
			rc.SetMaterialFrontDiffuse(old_diffuse_color);
			rc.SetMaterialBackDiffuse(old_teddy_color);

			if (!transparent) {
				rc.PopDepthStencilState();
			}
		}

		/// <summary>
		/// Draw material graphics entity data.
		/// </summary>
		/// <param name="rc">Render context</param>
		/// <param name="egd">entity graphics data</param>
		/// <param name="mat">material</param>
		/// <param name="use_stecil">use depth stencil state</param>
		[HandleProcessCorruptedStateExceptions]
		public static void DrawMaterialGraphicsData(RenderContextBase rc, EntityGraphicsData egd, Material mat, bool use_stecil = true) {
            if (rc == null) {
				return;
			}

			// Passing false for use_stecil treats the draw as transparent, so no depth state is
			// pushed or popped.
			var transparent = !(rc.CurrentMaterial.Diffuse.A == 255 && use_stecil);
			if (!transparent) {
				rc.PushDepthStencilState();
				rc.SetState(depthStencilStateType.defaultFor3D);
			}

			var old_diffuse_color = rc.CurrentMaterial.Diffuse;
			var old_ambient_color = rc.CurrentMaterial.Ambient;
			var old_specular_color = rc.CurrentMaterial.Specular;
			var old_shine_value = rc.CurrentMaterial.Shininess;

			// This check comes after the push, so the early return has to pop the stencil state
			// itself to keep push and pop balanced.
			if (egd == null || egd.NeedToCompile()) {
				if (!transparent) {
					rc.PopDepthStencilState();
				}
				return;
			}
			// The material's diffuse colour is used for both the front and back faces.
			rc.SetMaterial(mat.Diffuse, mat.Diffuse, mat.Ambient, mat.Specular, mat.Shininess);
			try {
				rc.Draw(egd, primitiveType.DynamicSolid);
			} catch (AccessViolationException) {

			} catch (Exception) {

			}
			// The previous diffuse colour is restored to both the front and back faces.
			rc.SetMaterial(old_diffuse_color, old_diffuse_color, old_ambient_color, old_specular_color, old_shine_value,true);
			if (!transparent) {
				rc.PopDepthStencilState();
			}
		}
		#endregion // Methods for Immediate Drawing

		#region Method for Graphics Entity Data (VBO Parameters)
		/// <summary>
		/// Create graphics entity data.
		/// </summary>
		/// <param name="mtids">specified indices of mts array</param>
		/// <param name="mts">mesh triangles</param>
		/// <param name="pts">mesh points</param>
		/// <param name="norms">mesh normals</param>
		/// <returns></returns>
		public static VBOParams CreateVBOForTriangles(IEnumerable<int> mtids, IList<IndexTriangle> mts, IList<Point3D> pts, IList<Vector3D> norms) {
			// Each listed triangle gets its own three vertices and normals, so the buffer needs no
			// index array.
			ShaderVertsAndNormalsForVBO(mtids, mts, pts, norms, out Point3D[] vs, out Vector3D[] ns);

			// Both are null only when an input was null, and then no VBO is built.
			if (vs == null || ns == null) {
				return null;
			}

			var vbo_param = new VBOParams();
			vbo_param.vertices = convert_float_to_array(vs);
			vbo_param.normals = convert_float_to_array(ns);
			vbo_param.primitiveMode = primitiveType.Triangles;

			return vbo_param;
		}

        /// <summary>
        /// For creating textured triangles
        /// </summary>
        /// <param name="triangles">Mesh triangles</param>
        /// <param name="vertices">Mesh points</param>
        /// <param name="normals">Mesh normals</param>
        /// <param name="texture_coordinates">Texture coordinates</param>
        /// <returns></returns>
        public static VBOParamsTexture CreateVBOForTexturedTriangles(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> normals, IList<PointF> texture_coordinates)
        {
            // This method throws on bad input, while the other builders return null instead.
            if(triangles == null || vertices == null || normals == null || texture_coordinates == null)
            {
                throw new System.ArgumentNullException("Null arguments to create VBO.");
            }

            var num_vertices = vertices.Count;
            // Vertices, normals and texture coordinates are parallel per-vertex arrays, so all
            // three counts must match, and at least one triangle is needed.
            if(!triangles.Any() || num_vertices != normals.Count || num_vertices!= texture_coordinates.Count)
            {
                throw new ArgumentException("Incorrect arguments to create VBO.");
            }

            var vbo_parameters = new VBOParamsTexture();
            // The triangle indices are checked but not copied, so the buffer holds the vertex list
            // in its given order.
            vbo_parameters.vertices = convert_float_to_array(vertices.ToArray());
            vbo_parameters.normals = convert_float_to_array(normals.ToArray());
            vbo_parameters.TextureCoordinates = ConvertPointFToFloatArray(texture_coordinates);
            vbo_parameters.primitiveMode = primitiveType.Triangles;
          
            return vbo_parameters;
        }

        /// <summary>
        /// Create graphics entity data.
        /// </summary>
        /// <param name="vs">edge points</param>
        /// <returns></returns>
        public static VBOParams CreateVBOForEdges(Point3D[] vs) {
			// The points are read in pairs, so n points make n/2 separate segments.
			if (vs == null) {
				return null;
			}
			var vbo_param = new VBOParams();
			vbo_param.vertices = convert_float_to_array(vs);
			vbo_param.primitiveMode = primitiveType.Lines;
			return vbo_param;
		}

		/// <summary>
		/// Shader vertics and normals.
		/// </summary>
		/// <param name="mtids">Mesh hreads indices</param>
		/// <param name="mts">Mesh treads</param>
		/// <param name="pts">Mesh points</param>
		/// <param name="norms">Mesh normals</param>
		/// <param name="vs">out vertics</param>
		/// <param name="ns">out normals</param>
		/// <remarks>
		/// Memory consumption is 3 times.
		/// </remarks>
		public static void ShaderVertsAndNormalsForVBO(IEnumerable<int> mtids, IList<IndexTriangle> mts, IList<Point3D> pts, IList<Vector3D> norms, out Point3D[] vs, out Vector3D[] ns) {
			vs = null;
			ns = null;

			if (mtids == null || mts == null || pts == null || norms == null) {
				return;
			}
			// There are three slots for each triangle id, for example 10 ids give 30 vertices and
			// 30 normals. A repeated id is copied twice.
			vs = new Point3D[mtids.Count() * 3];
			ns = new Vector3D[vs.Length];

			int pos = 0;

			// Only the first triangle is checked for the type, so every triangle in mts must be
			// the same kind, or the cast below throws.
			if (mts.Count() > 0 && (mts.First() is ITriangleSupportsNormals)) {
				foreach (var i in mtids) {
					var t = mts[i]; // IndexTriangle

					vs[pos + 0] = pts[t.V1];
					vs[pos + 1] = pts[t.V2];
					vs[pos + 2] = pts[t.V3];

					var ttn = (ITriangleSupportsNormals)t;

					// Per-vertex normals are indexed through the triangle's N1, N2 and N3.
					ns[pos + 0] = norms[ttn.N1];
					ns[pos + 1] = norms[ttn.N2];
					ns[pos + 2] = norms[ttn.N3];
					pos += 3;
				}
			} else {
				foreach (var i in mtids) {
					var t = mts[i]; // IndexTriangle
					vs[pos + 0] = pts[t.V1];
					vs[pos + 1] = pts[t.V2];
					vs[pos + 2] = pts[t.V3];

					// Without normal indices, norms is indexed by triangle id, so it must hold one
					// normal per triangle, and that normal is repeated on all three corners.
					ns[pos + 0] = norms[i];
					ns[pos + 1] = norms[i];
					ns[pos + 2] = norms[i];
					pos += 3;
				}
			}
		}
		#endregion // Method for Graphics Entity Data (VBO Parameters)

		#region Methods for Drawing from OpenGL
		/// <summary>
		/// Draw faces callback function.
		/// </summary>
		/// <param name="renderContext">Render context</param>
		/// <param name="myParams">pointer of parameter</param>
		public static void DrawFacesCallback(RenderContextBase renderContext, object myParams) {
			if (renderContext == null) {
				return;
			}

			var vbo_param = myParams as VBOParams;
			if (vbo_param == null) {
				return;
			}
			// A null or malformed float array turns into null here, and then nothing is drawn.
			var ns = float_array_to_vector3d(vbo_param.normals);
			var vs = float_array_to_point3d(vbo_param.vertices);

			if (ns == null || vs == null) {
				return;
			}
			renderContext.DrawTriangles(vs, ns);
		}

		/// <summary>
		/// Draw edges callback function.
		/// </summary>
		/// <param name="renderContext">Render context</param>
		/// <param name="myParams">pointer of parameter</param>
		public static void DrawEdgesCallback(RenderContextBase renderContext, object myParams) {
			if (renderContext == null) {
				return;
			}

			var vbo_param = myParams as VBOParams;
			if (vbo_param == null) {
				return;
			}

			var vs = float_array_to_point3d(vbo_param.vertices);
			if (vs == null) {
				return;
			}
			renderContext.DrawLines(vs);
		}

		#region Entity VBO update functions
		/// <summary>
		/// Update method to draw triangle.
		/// </summary>
		/// <param name="renderContext">render context</param>
		/// <param name="myParams">my parameters</param>
		public static void DrawTrianglesWithTextureCoordinates(RenderContextBase renderContext, object myParams)
        {
			if (renderContext == null || myParams == null) {
                Console.WriteLine("Null inputs");
				return;
            }
            // Only VBOParamsTexture is accepted. The plain VBOParams used by the other callbacks
            // is rejected.
            if(!(myParams is VBOParamsTexture))
            {
                Console.WriteLine("myParams must be VBOParamsTexture");
                return;
            }

            var texturedParams = myParams as VBOParamsTexture;
            var vertices = float_array_to_point3d(texturedParams.vertices);
            var normals = float_array_to_vector3d(texturedParams.normals);
            var textureCoordinates = FloatArrayToPointF(texturedParams.TextureCoordinates);

            if (vertices == null ||normals == null || textureCoordinates == null)
            {
                Console.WriteLine("Invalid parameters to draw triangle");
                return;
            }
            renderContext.DrawTriangles(vertices, normals, textureCoordinates);
        }
        #endregion // Entity VBO update functions
        #endregion // Methods for Drawing from OpenGL

        #region Immediate Drawing Method
        /// <summary>
        /// Draw triangles.
        /// </summary>
        /// <param name="mtids">specified indices of mts array</param>
        /// <param name="mts">mesh triangles</param>
        /// <param name="pts">mesh points</param>
        /// <param name="colr">drawing color</param>
        /// <remarks>
        /// If entity color is different, it does not working.
        /// But entity color is always same.
        /// </remarks>
        public static void DrawTriangles(IEnumerable<int> mtids, IList<IndexTriangle> mts, IList<Point3D> pts, Color colr) {
			if (mtids == null || mts == null || pts == null) {
				return;
			}

			// Fill mode is forced only inside this push and pop, so the caller's polygon mode
			// comes back afterwards.
			gl.PushAttrib(gl.GL_POLYGON_BIT);
			gl.PolygonMode(gl.GL_FRONT_AND_BACK, gl.GL_FILL);
			// The colour is set once for all triangles, so every triangle is drawn in a single
			// colour.
			gl.Color4ub(colr.R, colr.G, colr.B, colr.A);
			foreach (var tid in mtids) {
				var mti = mts[tid];
				// Begin and End run once per triangle. Only vertex calls may appear between them.
				gl.Begin(gl.GL_TRIANGLES);
				gl.Vertex3d(pts[mti.V1].X, pts[mti.V1].Y, pts[mti.V1].Z);
				gl.Vertex3d(pts[mti.V2].X, pts[mti.V2].Y, pts[mti.V2].Z);
				gl.Vertex3d(pts[mti.V3].X, pts[mti.V3].Y, pts[mti.V3].Z);
				gl.End();
			}
			gl.PopAttrib();
		}

		/// <summary>
		/// Draw lines.
		/// </summary>
		/// <param name="vvs">edge indices</param>
		/// <param name="pts">points of Mesh</param>
		/// <param name="colr">drawing color</param>
		/// <remarks>
		/// If entity color is different, it does not working.
		/// But entity color is always same.
		/// </remarks>
		public static void DrawLines(IEnumerable<(int, int)> vvs, IList<Point3D> pts, Color colr) {
			if (vvs == null || pts == null) {
				return;
			}

			// Colour and line width are saved and restored, so the fixed width of 4 does not leak
			// out.
			gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_LINE_BIT);
			gl.LineWidth(4f);
			gl.Color4ub(colr.R, colr.G, colr.B, colr.A);
			gl.Begin(gl.GL_LINES);
			// Each tuple is a pair of indices into pts. Both must be in range, or indexing throws
			// partway through the Begin/End pair.
			foreach (var (V1, V2) in vvs) {
				gl.Vertex3d(pts[V1].X, pts[V1].Y, pts[V1].Z);
				gl.Vertex3d(pts[V2].X, pts[V2].Y, pts[V2].Z);
			}
			gl.End();
			gl.PopAttrib();
		}

		/// <summary>
		/// Draw points.
		/// </summary>
		/// <param name="vids">specified indices of pts</param>
		/// <param name="pts">mesh points</param>
		/// <param name="colr">drawing color</param>
		/// <remarks>
		/// If entity color is different, it does not working.
		/// But entity color is always same.
		/// </remarks>
		public static void DrawPoints(IEnumerable<int> vids, IList<Point3D> pts, Color colr) {
			if (vids == null || pts == null) {
				return;
			}

			// The point size is fixed at 8, and the constant NORMAL_POINT_SIZE is not used here.
			gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_POINT_BIT);
			gl.PointSize(8f);
			gl.Color4ub(colr.R, colr.G, colr.B, colr.A);
			gl.Begin(gl.GL_POINTS);
			foreach (var vid in vids) {
				gl.Vertex3d(pts[vid].X, pts[vid].Y, pts[vid].Z);
			}
			gl.End();
			gl.PopAttrib();
		}
		#endregion // Immediate Drawing Method

		#region Single use method
		/// <summary>
		/// Alpha and color convert to .NET Color
		/// </summary>
		/// <param name="alpha">alpha value (0-255)</param>
		/// <param name="colr">system color</param>
		/// <returns></returns>
		static Color sel_colr(int alpha, Color colr){
			// Only R, G and B are taken from colr, and alpha must be within 0 to 255 or FromArgb
			// throws.
			return Color.FromArgb(alpha, colr);
		}

		/// <summary>
		/// Simply convert Point3D class array to float array.
		/// </summary>
		/// <param name="pts">3D points</param>
		/// <returns></returns>
		static float[] convert_float_to_array(Point3D[] pts) {
			if (pts == null) {
				return null;
			}

			// The result is packed as x, y, z, so n points give 3n floats, and double precision is
			// narrowed to float.
			var f = new float[pts.Length * 3];
			int j = 0;
			for (int i = 0; i < pts.Length; ++i) {
				f[j++] = (float)pts[i].X;
				f[j++] = (float)pts[i].Y;
				f[j++] = (float)pts[i].Z;
			}
			return f;
		}

		/// <summary>
		/// Simply convert Vectro3D class array to float array.
		/// </summary>
		/// <param name="normals">3D vecrors</param>
		/// <returns></returns>
		static float[] convert_float_to_array(Vector3D[] normals) {
			if (normals == null) {
				return null;
			}

			var f = new float[normals.Length * 3];
			int j = 0;
			for (int i = 0; i < normals.Length; ++i) {
				f[j++] = (float)normals[i].X;
				f[j++] = (float)normals[i].Y;
				f[j++] = (float)normals[i].Z;
			}
			return f;
		}

		/// <summary>
		/// Convert from float array to Vector3D array.
		/// </summary>
		/// <param name="f">float array</param>
		/// <returns></returns>
		static Vector3D[] float_array_to_vector3d(float[] f) {
			if (f == null) {
				return null;
			}
			// Empty arrays and lengths that are not multiples of three give null, for example 7
			// floats give null, not two vectors.
			if (f.Length == 0 || f.Length % 3 != 0) {
				return null;
			}
			var v = new Vector3D[f.Length / 3];
			int i = 0;
			int j = 0;
			while (i < f.Length) {
				v[j] = new Vector3D(f[i], f[i + 1], f[i + 2]);
				i += 3;
				++j;
			}
			return v;
		}
		
		/// <summary>
		/// Convert from float array to Point3D array.
		/// </summary>
		/// <param name="f">float array</param>
		/// <returns></returns>
		static Point3D[] float_array_to_point3d(float[] f) {
			if (f == null) {
				return null;
			}
			if (f.Length == 0 || f.Length % 3 != 0) {
				return null;
			}
			var p = new Point3D[f.Length / 3];
			int i = 0;
			int j = 0;
			while (i < f.Length) {
				p[j] = new Point3D(f[i], f[i + 1], f[i + 2]);
				i += 3;
				++j;
			}
			return p;
		}

        /// <summary>
        /// Convert from PointF collection to float array
        /// </summary>
        /// <param name="PoinFList"></param>
        /// <returns></returns>
        static float[] ConvertPointFToFloatArray(IList<PointF> PoinFList)
        {
            // The result is packed as x, y, so n points give 2n floats. This must match the
            // per-vertex count checked by the caller.
            var f = new float[PoinFList.Count * 2];
            int j = 0;
            for (int i = 0; i < PoinFList.Count; ++i)
            {
                f[j++] = PoinFList[i].X;
                f[j++] = PoinFList[i].Y;
            }
            return f;
        }

        /// <summary>
        /// Convert from float array to PointF array
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        static PointF[] FloatArrayToPointF(float[] f)
        {
            // An odd or empty length gives null. A null array is not checked and throws here.
            if (f.Length == 0 || f.Length % 2 != 0)
            {
                return null;
            }
            var p = new PointF[f.Length / 2];
            int i = 0;
            int j = 0;
            while (i < f.Length)
            {
                p[j] = new PointF(f[i], f[i + 1]);
                i += 2;
                ++j;
            }
            return p;
        }
        #endregion
    }
}//namespace
