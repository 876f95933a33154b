/*
 * A Mesh that can show itself as plain line segments. When its nature is NotCastShadows, drawing,
 * rendering, selection, frustum tests and the bounding box use wireVertices. These are read as
 * pairs of segment endpoints and compiled into wireGraphicsData. In this mode edges, isocurves,
 * normals, silhouettes and shadow passes are skipped. With any other nature, each override that
 * checks the nature falls back to the normal Mesh behavior. wireVertices needs an even count for
 * the frustum test, and it must be set before the grid is cloned.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
	public class AnnotationGrid : Mesh
	{
		public Point3D[] wireVertices;
		EntityGraphicsData wireGraphicsData = new EntityGraphicsData();
		public AnnotationGrid() : base() { }

		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="another"></param>
		public AnnotationGrid(AnnotationGrid another)
			: base(another)
		{
			// Each point is cloned so that transforming the copy leaves the source grid's wire
			// unchanged; another.wireVertices must not be null.
			wireVertices = new Point3D[another.wireVertices.Length];
			for (int i = 0; i < wireVertices.Length; i++)
				wireVertices[i] = another.wireVertices[i].Clone() as Point3D;
		}

		/// <summary>
		/// Sets how the entity behaves relative to cast/receive shadows and to map scene environment.
		/// </summary>
		public void ChangeNature(entityNatureType nature)
        {
			this.entityNature = nature;
        }

		public override void Compile(CompileParams data)
		{
			// Adding lines to wireGraphicsData
			data.RenderContext.Compile(wireGraphicsData, (renderContext, dummy) =>
			{
				renderContext.DrawLines(wireVertices);
			}, null);

			base.Compile(data);
		}

		public override void Regen(RegenParams data)
		{
			// Base Regen runs with CastsShadows set, and the caller's nature is put back
			// afterward, so regeneration always sees CastsShadows whatever nature is active.
			entityNatureType tmp = entityNature;
			entityNature = entityNatureType.CastsShadows;
			base.Regen(data);
			entityNature = tmp;
		}

		public override void Dispose()
		{
			// The wire graphics data is owned by this grid and is released before the mesh's own
			// resources.
			wireGraphicsData.Dispose();
			base.Dispose();
		}

		protected override void DrawForShadow(devDept.Eyeshot.RenderParams renderParams)
		{
			if (entityNature != entityNatureType.NotCastShadows)
				base.DrawForShadow(renderParams);
		}

		protected override void Draw(DrawParams data)
		{
			if (entityNature == entityNatureType.NotCastShadows)
			{
				data.RenderContext.Draw(wireGraphicsData, primitiveType.Lines);
			}
			else
				base.Draw(data);
		}
		protected override void Render(devDept.Eyeshot.RenderParams data)
		{
			if (entityNature == entityNatureType.NotCastShadows)
				data.RenderContext.Draw(wireGraphicsData, primitiveType.Lines);
			else
				base.Render(data);
		}

		protected override void DrawForSelection(devDept.Eyeshot.GfxDrawForSelectionParams data)
		{
			if (entityNature == entityNatureType.NotCastShadows)	
				data.RenderContext.Draw(wireGraphicsData, primitiveType.Lines);
			else
				base.DrawForSelection(data);
		}

		/// <summary>
		/// Draws mesh edges.
		/// </summary>
		protected override void DrawEdges(DrawParams data)
		{
			if (entityNature != entityNatureType.NotCastShadows)
				base.DrawEdges(data);
		}

		/// <summary>
		/// Draws mesh isocurves.
		/// </summary>
		protected override void DrawIsocurves(DrawParams data)
		{
			if (entityNature != entityNatureType.NotCastShadows)
				base.DrawIsocurves(data);
		}

		/// <summary>
		/// Draws mesh hidden edges.
		/// </summary>
		protected override void DrawHiddenLines(DrawParams data)
		{
			// In wire mode, hidden-line and wireframe passes both route to Draw, which draws the
			// line pairs.
			if (entityNature == entityNatureType.NotCastShadows)
				Draw(data);
			else
				base.DrawHiddenLines(data);
		}

		/// <summary>
		/// Draws vertex normals.
		/// </summary>
		protected override void DrawNormals(DrawParams data)
		{
			if (entityNature != entityNatureType.NotCastShadows)
				base.DrawNormals(data);
		}

		protected override void DrawSilhouettes(DrawSilhouettesParams drawSilhouettesParams)
		{
			if (entityNature != entityNatureType.NotCastShadows)
				base.DrawSilhouettes(drawSilhouettesParams);
		}

		protected override void DrawWireframe(DrawParams drawParams)
		{
			if (entityNature == entityNatureType.NotCastShadows)
				Draw(drawParams);
			else
				base.DrawWireframe(drawParams);
		}

		protected override void DrawSelected(DrawParams drawParams)
		{
			if (entityNature == entityNatureType.NotCastShadows)
				drawParams.RenderContext.Draw(wireGraphicsData, primitiveType.Lines);
			else
				base.DrawSelected(drawParams);
		}


		protected override void DrawVertices(DrawParams drawParams)
		{
			// Corners shared by two segments appear twice in wireVertices, so grids from
			// AnnotationAxesCreator draw each corner point twice.
			if (entityNature == entityNatureType.NotCastShadows)
				drawParams.RenderContext.DrawPoints(wireVertices);
			else
				base.DrawVertices(drawParams);
		}

		protected override bool InsideOrCrossingFrustum(FrustumParams data)
		{
			if (entityNature == entityNatureType.NotCastShadows)
			{
				// Steps by two over segment endpoints; an odd count would index past the end. Any
				// single segment inside or crossing the frustum makes the grid count as hit.
				for (int i = 0; i < wireVertices.Length; i += 2)
				{
					if (devDept.Geometry.Utility.IsSegmentInsideOrCrossing(data.Frustum, new Segment3D(wireVertices[i], wireVertices[i + 1])))
						return true;
				}
				return false;
			}
			else
			{
				return base.InsideOrCrossingFrustum(data);
			}
		}

		public override void TransformBy(Transformation xform)
		{
			// Wire points are transformed in place, and the mesh is transformed in the base call,
			// so both stay aligned.
			if (wireVertices != null)
			{
				foreach (Point3D vertex in wireVertices)
					vertex.TransformBy(xform);
			}


			base.TransformBy(xform);
		}

		public override object Clone()
		{
			return new AnnotationGrid(this);
		}

		protected override bool AllVerticesInFrustum(FrustumParams data)
		{
			if (entityNature == entityNatureType.NotCastShadows)
			{
				return devDept.Geometry.UtilityEx.AllVerticesInFrustum(data, wireVertices, wireVertices.Length);
			}
			else
			{
				return base.AllVerticesInFrustum(data);
			}
		}
		protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
		{
			// Wire-mode bounds come only from the line points under the traversal transformation;
			// the method reports a box in both modes.
			if (entityNature == entityNatureType.NotCastShadows)
				devDept.Geometry.Utility.ComputeBoundingBox(data.Transformation, wireVertices, out boxMin, out boxMax);
			else
				base.ComputeBoundingBox(data, out boxMin, out boxMax);

			return true;
		}
		
	}
}
