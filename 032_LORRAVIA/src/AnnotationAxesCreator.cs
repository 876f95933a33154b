/*
 * Builds flat face grids on the axis-aligned box spanned by a two-vertex polyline. For each side
 * flag set in the axis parameters, createDrawingEntity passes four corners of that face to
 * create_annotation_grid. That method meshes the corners as a region and switches the result to
 * NotCastShadows, so AnnotationGrid draws it as outline segments. The grids are returned as
 * entities, and labels is left untouched.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
	public class AnnotationAxesCreator : AnnotationCreator
	{
		private string _uid;

		public AnnotationAxesCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid) 
			: base(projectViewContext, polyline, aparams)
		{
			_uid = uid;
        }

		public static AnnotationGrid create_annotation_grid(Point3D pt1, Point3D pt2, Point3D pt3, Point3D pt4)
		{
			// Corners are stored as segment pairs (pt1-pt2, pt2-pt3, pt3-pt4, pt4-pt1), eight
			// points in all, because AnnotationGrid draws wireVertices as a line list and reads
			// them two at a time.
			List<Point3D> temp_point = new List<Point3D>();
			temp_point.Add(pt1);
			temp_point.Add(pt2);
			temp_point.Add(pt2);
			temp_point.Add(pt3);
			temp_point.Add(pt3);
			temp_point.Add(pt4);
			temp_point.Add(pt4);
			temp_point.Add(pt1);

			devDept.Eyeshot.Entities.Region region = new devDept.Eyeshot.Entities.Region(new LinearPath(temp_point));
			AnnotationGrid grid = region.ConvertToMesh<AnnotationGrid>(0.1, Mesh.natureType.Smooth) as AnnotationGrid;
			grid.ChangeNature(entityNatureType.NotCastShadows);
			grid.wireVertices = temp_point.ToArray();
			Geometer.UpdateBoundingBox(grid);
			grid.UpdateNormals();
			return grid;
		}

		public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters anparameters)
        {
			List<Entity> annotationEntities = new List<Entity>();

			if (_polyline.Vertices.Count() != 2) return annotationEntities;

			Point3D point1 = _polyline.Vertices[0];
			Point3D point2 = _polyline.Vertices[1];

			List<Point3D> pt = new List<Point3D>();
			pt.Add(point1);
			pt.Add(point2);

			// The out parameters of Utility.BoundingBox replace these starting values. p4 is bmin
			// and p8 is bmax; the other six mix their coordinates, e.g. vertices (0,0,0) and
			// (2,3,4) give p3 = (2,0,0) and p7 = (0,3,4).
			Point3D bmin = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
			Point3D bmax = new Point3D(double.MinValue, double.MinValue, double.MinValue);
			Utility.BoundingBox(new Point3D[] { point1, point2 }, out bmin, out bmax);
			Point3D p1 = new Point3D(bmin.X, bmin.Y, bmax.Z);
			Point3D p2 = new Point3D(bmin.X, bmax.Y, bmin.Z);
			Point3D p3 = new Point3D(bmax.X, bmin.Y, bmin.Z);
			Point3D p4 = bmin;
			Point3D p5 = new Point3D(bmax.X, bmax.Y, bmin.Z);
			Point3D p6 = new Point3D(bmax.X, bmin.Y, bmax.Z);
			Point3D p7 = new Point3D(bmin.X, bmax.Y, bmax.Z);
			Point3D p8 = bmax;

			AnnotationAxisParameters parameter = anparameters as AnnotationAxisParameters;

			// Faces by constant coordinate: left Y=min, bottom Z=min, front X=min, right Y=max,
			// top Z=max, back X=max. A parameter that is not AnnotationAxisParameters, or any
			// failure while building a face, reaches the catch and returns the faces added so far.
			try
			{
				if(parameter.axis_style_left == true)
                {
					annotationEntities.Add(create_annotation_grid(p4, p3, p6, p1));
				}

				if (parameter.axis_style_bottom == true)
				{
					annotationEntities.Add(create_annotation_grid(p4, p3, p5, p2));
				}

				if (parameter.axis_style_front == true)
				{
					annotationEntities.Add(create_annotation_grid(p4, p1, p7, p2));
				}

				if (parameter.axis_style_right == true)
				{
					annotationEntities.Add(create_annotation_grid(p2, p5, p8, p7));
				}

				if (parameter.axis_style_top == true)
				{
					annotationEntities.Add(create_annotation_grid(p1, p6, p8, p7));
				}

				if (parameter.axis_style_back == true)
				{
					annotationEntities.Add(create_annotation_grid(p3, p6, p8, p5));
				}
			}
			catch (Exception)
            {
				return annotationEntities;
			}

			return annotationEntities;
        }
	}
}
