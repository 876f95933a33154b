/*
 * Turns a polyline drawn over the model into section line segments. In SECTIONS_PER_SEGMENT mode,
 * get_resulting_points samples each polyline segment. At every sample, a line perpendicular to the
 * segment is stretched well past the model box and clipped to it; any clip that does not give
 * exactly one two-point piece goes to invalid_points as the unclipped line. In DEFINED_AS_DRAWN
 * mode, the polyline segments are the sections. GetListCreatedSections works in screen
 * coordinates, truncated to integers, against the box grown by 5. UpdateWorldPoints works in world
 * coordinates against the exact box and returns nothing for DEFINED_AS_DRAWN.
 */
using devDept.Eyeshot;
using LORRAVIA.CSVControls;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Xml.Linq;
using LORRAVIA;

namespace LORRAVIA
{
	#region Utility classes
	public class MultiSectionPlaneNodeViewModel : SectionPlaneNodeData
	{
		/// <summary>
		/// How get_resulting_points spaces samples on a segment: NUMBER_OF_SECTIONS splits it
		/// evenly for the requested count, and DISTANCE steps by the given spacing.
		/// </summary>
		public enum ePerSegmentMethods
		{
			NUMBER_OF_SECTIONS,
			DISTANCE
		}

		public enum eSectionDefinitionMethods
		{
			[DescriptionWithFileLabel("Sections per Segment", "SectionsPerSegment")]
			SECTIONS_PER_SEGMENT,
			[DescriptionWithFileLabel("As Drawn", "AsDrawn")]
			DEFINED_AS_DRAWN
		}
		#region Update Methods

		/// <summary>
		/// A null or single-point polyline yields no sections; input X and Y are integers, since
		/// System.Drawing.Point stores ints.
		/// </summary>
		public static List<Tuple<Point3D, Point3D>> GetListCreatedSections(
			List<System.Drawing.Point> input_points, eSectionDefinitionMethods method,
			ePerSegmentMethods segment_method, double spacing, int num_sections, bool include_endpoints,
			Point3D screen_model_min, Point3D screen_model_max,
			out List<Tuple<Point3D, Point3D>> invalid_points)
		{
			List<Tuple<Point3D, Point3D>> listOfCreatedSections = new List<Tuple<Point3D, Point3D>>();
			invalid_points = new List<Tuple<Point3D, Point3D>>();

			if (method == eSectionDefinitionMethods.SECTIONS_PER_SEGMENT)
			{
				if (input_points == null)
				{
					return listOfCreatedSections;
				}

				// The length of the model's bounding-box diagonal, the same for every section.
				double reach = Point3D.Distance(screen_model_min, screen_model_max);

				// Only segment 0 may add its start point, while every segment may add its end
				// point, so with include_endpoints each shared vertex gets one section, not two.
				for (int i = 0; i < input_points.Count - 1; i++)
				{
					Point3D current_pt = new Point3D(input_points[i].X, input_points[i].Y);
					Point3D next_pt = new Point3D(input_points[i + 1].X, input_points[i + 1].Y);

					Vector3D direction = new Vector3D(current_pt, next_pt);
					direction.Normalize();

					// Turns the unit direction a quarter turn, so (1, 0) becomes (0, 1), giving
					// the section direction.
					Vector3D vecToDrawOut = new Vector3D(-direction.Y, direction.X);

					List<Point3D> resultPoints = get_resulting_points(current_pt, next_pt, segment_method, spacing, num_sections, (i == 0 && include_endpoints), include_endpoints);

					foreach (Point3D currPt in resultPoints)
					{
						// Extends twice the model's bounding-box diagonal each way from the point,
						// so the line crosses the whole bounding box before clipping.
						Point3D new_pt_one = vecToDrawOut * reach * 2 + currPt;
						Point3D new_pt_two = -1 * vecToDrawOut * reach * 2 + currPt;

						// Both the line and the box are cast to int here, and the box is the model
						// box grown by 5 on each side.
						var clipped_segment = Geometry2DHelper.ClipPolylineInRegion(new List<System.Windows.Point>()
						{
							new System.Windows.Point((int)new_pt_one.X, (int)new_pt_one.Y),
							new System.Windows.Point((int)new_pt_two.X, (int)new_pt_two.Y)
						}, new List<System.Windows.Point>()
						{
							new System.Windows.Point((int)screen_model_min.X - 5, (int)screen_model_min.Y - 5),
							new System.Windows.Point((int)screen_model_min.X - 5, (int)screen_model_max.Y + 5),
							new System.Windows.Point((int)screen_model_max.X + 5, (int)screen_model_max.Y + 5),
							new System.Windows.Point((int)screen_model_max.X + 5, (int)screen_model_min.Y - 5),
							new System.Windows.Point((int)screen_model_min.X - 5, (int)screen_model_min.Y - 5)
						}, 0.00001);

						// A line that misses the box or is cut into several pieces is reported
						// instead of added.
						if (clipped_segment.Count == 1 && clipped_segment[0].Count == 2)
						{
							listOfCreatedSections.Add(new Tuple<Point3D, Point3D>(new Point3D(clipped_segment[0][0].X, clipped_segment[0][0].Y),
								new Point3D(clipped_segment[0][1].X, clipped_segment[0][1].Y)));
						}
						else
						{
							// The invalid entry keeps the full unclipped endpoints, Z included.
							invalid_points.Add(new Tuple<Point3D, Point3D>(new Point3D(new_pt_one.X, new_pt_one.Y, new_pt_one.Z),
								new Point3D(new_pt_two.X, new_pt_two.Y, new_pt_two.Z)));
						}
					}
				}
			}
			else if (method == eSectionDefinitionMethods.DEFINED_AS_DRAWN)
			{
				if (input_points == null)
				{
					return listOfCreatedSections;
				}

				for (int i = 0; i < input_points.Count - 1; i++)
				{
					Point3D current_pt = new Point3D(input_points[i].X, input_points[i].Y);
					Point3D next_pt = new Point3D(input_points[i + 1].X, input_points[i + 1].Y);

					// Each drawn segment becomes one section as is; spacing, counts and the model
					// box are ignored.
					listOfCreatedSections.Add(new Tuple<Point3D, Point3D>(current_pt, next_pt));
				}
			}

			return listOfCreatedSections;
		}

		/// <summary>
		/// World-space counterpart of GetListCreatedSections: the sampling and perpendicular lines
		/// are the same, but coordinates stay as doubles, inputs are flattened to X and Y, and the
		/// clip box is the exact model box.
		/// </summary>
		public static List<Tuple<Point3D, Point3D>> UpdateWorldPoints(List<Point3D> input_points, eSectionDefinitionMethods method,
													ePerSegmentMethods segment_method, double spacing, int num_sections, bool include_endpoints,
													Point3D world_model_min, Point3D world_model_max,
													out List<Tuple<Point3D, Point3D>> invalid_points)
		{
			List<Tuple<Point3D, Point3D>> listOfCreatedSections = new List<Tuple<Point3D, Point3D>>();
			invalid_points = new List<Tuple<Point3D, Point3D>>();

			if (input_points == null || method == eSectionDefinitionMethods.DEFINED_AS_DRAWN)
			{
				return listOfCreatedSections;
			}

			// The length of the model's bounding-box diagonal, the same for every section.
			double reach = Point3D.Distance(world_model_min, world_model_max);
			
			for (int i = 0; i < input_points.Count - 1; i++)
			{
				Point3D current_pt = new Point3D(input_points[i].X, input_points[i].Y);
				Point3D next_pt = new Point3D(input_points[i + 1].X, input_points[i + 1].Y);

				Vector3D direction = new Vector3D(current_pt, next_pt);
				direction.Normalize();

				Vector3D vecToDrawOut = new Vector3D(-direction.Y, direction.X);

				List<Point3D> resultPoints = get_resulting_points(current_pt, next_pt, segment_method, spacing, num_sections, (i == 0 && include_endpoints), include_endpoints);

				foreach (Point3D currPt in resultPoints)
				{
					// Extends twice the model's bounding-box diagonal each way from the point, so the line
					// crosses the whole bounding box before clipping.
					Point3D new_pt_one = vecToDrawOut * reach * 2 + currPt;
					Point3D new_pt_two = -1 * vecToDrawOut * reach * 2 + currPt;

					var clipped_segment = Geometry2DHelper.ClipPolylineInRegion(new List<System.Windows.Point>()
					{
						new System.Windows.Point(new_pt_one.X, new_pt_one.Y),
						new System.Windows.Point(new_pt_two.X, new_pt_two.Y)
					}, new List<System.Windows.Point>()
					{
						new System.Windows.Point(world_model_min.X, world_model_min.Y),
						new System.Windows.Point(world_model_min.X, world_model_max.Y),
						new System.Windows.Point(world_model_max.X, world_model_max.Y),
						new System.Windows.Point(world_model_max.X, world_model_min.Y),
						new System.Windows.Point(world_model_min.X, world_model_min.Y)
					}, 0.00001);

					if (clipped_segment.Count == 1 && clipped_segment[0].Count == 2)
					{
						listOfCreatedSections.Add(new Tuple<Point3D, Point3D>(new Point3D(clipped_segment[0][0].X, clipped_segment[0][0].Y),
							new Point3D(clipped_segment[0][1].X, clipped_segment[0][1].Y)));
					}
					else
					{
						invalid_points.Add(new Tuple<Point3D, Point3D>(new Point3D(new_pt_one.X, new_pt_one.Y, new_pt_one.Z),
							new Point3D(new_pt_two.X, new_pt_two.Y, new_pt_two.Z)));
					}
				}
			}


			return listOfCreatedSections;
		}

		public static List<Point3D> get_resulting_points(Point3D line_pt_one, Point3D line_pt_two, ePerSegmentMethods segment_method,
			double spacing, int num_sections, bool include_first_point = false, bool include_last_point = false)
		{
			// Worked case: a 10-long segment with 4 sections gives a step of 10 / 5 = 2, so
			// get_points_along_line returns 2, 4, 6, 8 and 10. Five points exceed 4, so the trim
			// below drops 10, leaving four interior points.
			double spacing_based_on_sections = Point3D.Distance(line_pt_one, line_pt_two) / (num_sections + 1);

			// In DISTANCE mode, as many points as fit at the given spacing are kept and none are
			// trimmed.
			double spacing_to_use = segment_method == ePerSegmentMethods.NUMBER_OF_SECTIONS ? spacing_based_on_sections : spacing;

			List<Point3D> points_drawn_on = get_points_along_line(line_pt_one, line_pt_two, spacing_to_use, include_first_point, include_last_point);
			// The stepped point at or near the far end, when present, is dropped, so only n interior points
			// remain. If the end point was requested, though, the dropped point is the end point
			// itself.
			if (segment_method == ePerSegmentMethods.NUMBER_OF_SECTIONS && points_drawn_on.Count > 0
				&& points_drawn_on.Count > num_sections + (include_first_point ? 1 : 0) + (include_last_point ? 1 : 0))
			{
				points_drawn_on.RemoveAt(points_drawn_on.Count - 1);
			}

			return points_drawn_on;
		}

		public static List<Point3D> get_points_along_line(Point3D line_pt_one, Point3D line_pt_two, double spacing, bool include_first_point = false, bool include_last_point = false)
		{
			List<Point3D> resulting_points = new List<Point3D>();

			if (include_first_point)
			{
				resulting_points.Add(line_pt_one);
			}

			Vector3D direction = new Vector3D(line_pt_one, line_pt_two);
			direction.Normalize();

			double distance_between_pts = Point3D.Distance(line_pt_one, line_pt_two);
			// N counts whole steps only: length 10 with spacing 3 gives N = 3 and points at 3, 6
			// and 9, so a stepped point reaches the end only when the spacing divides the length
			// exactly.
			int N = (int)(distance_between_pts / spacing);

			for (int i = 0; i < N; i++)
			{
				Point3D new_point = line_pt_one + direction * spacing * (i + 1);

				resulting_points.Add(new_point);
			}

			if (include_last_point)
			{
				resulting_points.Add(line_pt_two);
			}

			return resulting_points;
		}

		#endregion

		#region Geometry Storage Methods

		/// <summary>
		/// LineWeight is set to 2, but with both the colour and line weight methods byLayer, the
		/// layer's settings govern how the path is drawn.
		/// </summary>
		public static LinearPath GetMultiLineLinearPathFromPoints(params Point3D[] arr)
		{
				var lp = new LinearPath(arr)
				{
					LineWeight = 2,
					ColorMethod = colorMethodType.byLayer,
					LineWeightMethod = colorMethodType.byLayer
				};

				return lp;
		}
			#endregion
		}
		#endregion

}
