/*
 * Builds an angle dimension from a three-vertex polyline whose middle vertex is the apex.
 * createDrawingEntity returns the two-ray path and an arc between the rays as entities. It also
 * appends a label with the formatted angle, placed at the arc midpoint, to the caller's labels
 * list. A zero-length ray, or a failing arc, ends the call early with only the entities built so
 * far.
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
	public class AnnotationDimAngleCreator : AnnotationCreator
	{
		private string _uid;

		public AnnotationDimAngleCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid)
			: base(projectViewContext, polyline, aparams)
		{
			_uid = uid;
		}

		public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters aparams)
		{
			List<Entity> annotationEntities = new List<Entity>();

			if (_polyline.Vertices.Count() != 3) return annotationEntities;

			Point3D origin = _polyline.Vertices[0];
			Point3D second = _polyline.Vertices[1];
			Point3D third = _polyline.Vertices[2];

			// Dual rays have two endpoints and an origin
			Vector3D ray1 = new Vector3D(second, origin);
			Vector3D ray2 = new Vector3D(second, third);

			double ray1Length = ray1.Length;
			double ray2Length = ray2.Length;
			double minRayLength = ray1Length < ray2Length ? ray1Length : ray2Length;

			// A ray shorter than double.Epsilon has no direction to normalize, so nothing at all
			// is drawn.
			if (minRayLength < double.Epsilon) return annotationEntities;

			// Create a linear path of the default ray presentation
			LinearPath path = new LinearPath( new Point3D[] { origin, second, third });
			path.ColorMethod = colorMethodType.byLayer;
			annotationEntities.Add(path);

			ray1.Normalize();
			ray2.Normalize();

			Point3D textCenter = null;
			double? angleInDegrees = null;

			if (ray1Length > double.Epsilon && ray2Length > double.Epsilon)
			{
				// Both arc ends sit at 0.6 of the shorter ray's length from the apex, so the arc
				// fits on both rays: lengths 10 and 5 give radius 3.
				Point3D newPos1 = second + ray1 * minRayLength * 0.6;
				Point3D newPos2 = second + ray2 * minRayLength * 0.6;

				// Add the arc relating the rays
				try
				{
					ZoomInvariantStippleArc arc = new ZoomInvariantStippleArc(second, newPos1, newPos2);
					arc.ColorMethod = colorMethodType.byLayer;
					annotationEntities.Add(arc);

					textCenter = arc.MidPoint;
					angleInDegrees = arc.AngleInDegrees;
				}
				catch (Exception)
				{
					return annotationEntities;
				}
			}
			else
			{
				return annotationEntities;
			}

			// Add the dimension text
			AnnotationWithLineAndTextParameters parameter = aparams as AnnotationWithLineAndTextParameters;

			// Precision comes from num_decimal_places: 2 builds the format {0:F2}, so 45.678
			// prints as 45.68. The parameters must be AnnotationWithLineAndTextParameters, and
			// font_style is parsed ignoring case.
			string text = string.Format("{0:F" + parameter.num_decimal_places + "}", angleInDegrees);
			if (parameter.show_units == true)
            {
				text += "°";
            }

			OutlinedText outlinedText = new OutlinedText(textCenter, text, new Font(parameter.font_name, parameter.font_size, (FontStyle)Enum.Parse(typeof(FontStyle), parameter.font_style, true))
				, ColourManagement.ConvertColour(parameter.text_color)
				, ColourManagement.ConvertColour(parameter.text_bk_color),
				ContentAlignment.MiddleCenter);
			AnnotationLabelModel labelModel = new AnnotationLabelModel(_uid, (Point3D)textCenter, (TextOnly)outlinedText);
			labels.Add(labelModel);

			return annotationEntities;
		}
	}
}
