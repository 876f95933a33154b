/*
 * Draws an image annotation. A bitmap is loaded from the node's file location and stretched into
 * the device box given by the polyline's first two points, and a border is drawn around it. When
 * settings enable alpha blending, the image and border are drawn at that percentage opacity. The
 * file is decoded again on every draw; if loading fails, only the border appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
	/*******************************************************************
	 * Image Entity
	 *******************************************************************/
	public class AnnotationImageEntity : AnnotationRectangularEntity
	{
		/// <summary>
		/// Always reports the entity as filled, whatever the settings say.
		/// </summary>
		protected override bool isFilled { get { return true; } }

		public AnnotationImageEntity(
		Polyline2D polyline,
		AnnotationPolylineNode node,
		CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			:base(polyline, node, context, entDisplaySettings)
		{
			this.DisplaySettingsUpdated(entDisplaySettings);
		}

		public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
		{
			base.DisplaySettingsUpdated(entDisplaySettings);
			
			if (entDisplaySettings != null)
			{
				AnnotationImageDisplaySettings s = entDisplaySettings as AnnotationImageDisplaySettings;
				if (s != null)
				{
					// The value is kept as a percentage, and 0 means no opacity layer is pushed;
					// AlphaBlend on with 40 gives 40, which is drawn at 0.4 opacity.
					this.ImageAlpha = s.AlphaBlend ? s.AlphaBlendPercentage : 0;
				}

			}
		}

		protected double ImageAlpha { get; set; }

		/// <summary>
		/// A null path gives null. With OnLoad caching the file is read in full while the decoder
		/// is created. Single() throws unless there is exactly one frame, and that exception, like
		/// any bad path or decode error, also ends in null.
		/// </summary>
		protected System.Windows.Media.Imaging.BitmapSource getImageSource(string imageFile)
		{
			if (imageFile == null)
			{
				return null;
			}
			System.Windows.Media.Imaging.BitmapSource bitmap = null;
			try
			{
				var blahFrame = System.Windows.Media.Imaging.BitmapDecoder.Create(new System.Uri(imageFile), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames.Single();
				bitmap = blahFrame;

			}
			catch (Exception)
			{
			}
			return bitmap;
		}

		public override void DrawEntity(System.Windows.Media.DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;

			if (points.Count > 1)
			{
				System.Windows.Point from = transform.to_device_point(points[0]);
				System.Windows.Point to = transform.to_device_point(points[1]);

				Pen linePen = this.GetLinePen();

				// A node that is not an image node passes a null path, so only the border is
				// drawn.
				System.Windows.Media.Imaging.BitmapSource bitmap = this.getImageSource((this.Node as AnnotationImageNode)?.fileLocation);
				if (this.ImageAlpha != 0)
				{
					// Converts the percentage to a 0–1 opacity for everything drawn until the
					// matching Pop, which is guarded by the same test so pushes and pops stay
					// balanced.
					context.PushOpacity(this.ImageAlpha / 100);
				}

				if (bitmap != null)
				{
					context.DrawImage(bitmap, new System.Windows.Rect(from, to));
				}
				// The border is drawn even when no bitmap could be loaded.
				context.DrawRectangle(null, linePen, new System.Windows.Rect(from, to));

				if (this.ImageAlpha != 0)
				{
					context.Pop();
				}
			}
		}
	}
}
