/*
 * Draws a text annotation inside the box given by the polyline's first two points. When the node's
 * autoScale is true, it draws the box background and border and picks a font size that fits the
 * text to the box width. If the text is then too tall, it shrinks it to fit the box height
 * instead, and it wraps and clips the text to the box. When autoScale is false, it hands the text
 * to DrawTextWithBackground at the configured size, anchored at the padded box corner. When the
 * node is not a text box node, autoScale is null and no text is drawn. Brushes come from the text
 * box settings, or from the view's shared text box settings if those were never applied.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace LORRAVIA
{
	/*******************************************************************
	 * Text Box Entity
	 *******************************************************************/
	public class AnnotationTextBoxEntity : AnnotationRectangularEntity
	{

		protected override bool isFilled { get { return true; } }

		private Typeface typeFace = new Typeface("Arial");
		private double text_padding = 3.0;

		public AnnotationTextBoxEntity(
		Polyline2D polyline,
		AnnotationPolylineNode node,
		CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
			: base(polyline, node, context, entDisplaySettings)
		{
			this.DisplaySettingsUpdated(entDisplaySettings);
		}

		/// <summary>
		/// Does not call the base update; font, padding, brushes and pen are set here, and only
		/// when the settings are text box settings.
		/// </summary>
		public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
		{
			if (entDisplaySettings != null)
			{
				AnnotationTextBoxDisplaySettings s = entDisplaySettings as AnnotationTextBoxDisplaySettings;
				if (s != null)
				{
					this.typeFace = new Typeface(s.TextBoxFont);
					this.text_padding = s.TextBoxPadding;

					this.fontBrush = new SolidColorBrush(s.TextBoxFontColor);
					this.fontBrush.Freeze();
					this.fontSize = s.TextBoxFontSize;

					//base implementation uses this
					this.backgroundBrush = new SolidColorBrush(s.TextBoxBackgroundColor);
					this.backgroundBrush.Freeze();
					this.set_drawingPen(s.TextBoxBorder, s.TextBoxBorderThickness);

				}
			}
		}
		private SolidColorBrush fontBrush;
		/// <summary>
		/// Set only from text box display settings.
		/// </summary>
		private double fontSize;
		

		public override void DrawEntity(System.Windows.Media.DrawingContext context, DBTransform transform)
		{
			IList<LORRAVIA2DPoint> points = _polyline.PointsForDrawing;

			if (points.Count > 1)
			{
				// Fills in missing brushes from the view's shared text box settings when the
				// entity never received settings of that type.
				if (this.fontBrush == null)
				{
					this.fontBrush = new SolidColorBrush(base._viewContext.DisplaySettings.annotationTextBoxDisplaySettings.TextBoxFontColor);
					this.fontBrush.Freeze();
				}

				if (this.backgroundBrush == null)
				{
					this.backgroundBrush = new SolidColorBrush(base._viewContext.DisplaySettings.annotationTextBoxDisplaySettings.TextBoxBackgroundColor);
					this.backgroundBrush.Freeze();
				}

				bool? autoScale = (this.Node as AnnotationTextBoxNode)?.autoScale;

				System.Windows.Point from = transform.to_device_point(points[0]);
				System.Windows.Point to = transform.to_device_point(points[1]);

				System.Windows.Point textPoint = new System.Windows.Point();
				Pen linePen = this.GetLinePen();

				// The anchor is the box's top-left corner whatever the point order, with padding
				// applied on the X side only.
				textPoint.X = from.X < to.X ? from.X : to.X;
				textPoint.Y = from.Y < to.Y ? from.Y : to.Y;

				textPoint.X = textPoint.X + this.text_padding;



				if (autoScale == true)
				{
					context.DrawRectangle(backgroundBrush, linePen, new System.Windows.Rect(from, to));
				}

				var text = (this.Node as AnnotationTextBoxNode)?.input_text;
				if (text != null)
				{
					FormattedText formattedText = new FormattedText(
						text,
						System.Globalization.CultureInfo.CurrentCulture,
						System.Windows.FlowDirection.LeftToRight,
						typeFace,
						fontSize,
						fontBrush,
						transform.GetDPI());

					double scaledWidth = formattedText.Width;
					// scaledWidth equals the measured width, so this branch needs autoScale true
					// and non-empty text.
					if (autoScale == true && formattedText.Width > 0 && scaledWidth > 0)
					{
						double scaledHeight = formattedText.Height;

						// The fit width excludes padding on both sides and is never less than 1; a
						// box 100 wide with padding 3 gives 94.
						double scaledRectWidth = System.Math.Max(1, System.Math.Abs(to.X - from.X) - (this.text_padding * 2));
						double scaledRectHeight = System.Math.Max(1, System.Math.Abs(to.Y - from.Y));

						// The new size is chosen so that the measured width fits the available
						// width.
						double scaledSizeW = AnnotationPolyEntity.getScaledFontSize(text, scaledWidth, scaledRectWidth, fontSize, typeFace, transform);

						formattedText = new FormattedText(
						text,
						System.Globalization.CultureInfo.CurrentCulture,
						System.Windows.FlowDirection.LeftToRight,
						typeFace,
						scaledSizeW,
						fontBrush,
						transform.GetDPI());

						double scaledHeightNow = formattedText.Height;

						// The height correction runs only for a real box height and overflowing
						// text. It starts again from the unscaled height and the base font size,
						// so it replaces the width-fitted size rather than refining it.
						if (scaledRectHeight > 1 && scaledHeightNow > scaledRectHeight)
						{
							double scaledSizeH = AnnotationPolyEntity.getScaledFontSizeHeight(text, scaledHeight, scaledRectHeight, fontSize, typeFace, transform);

							formattedText = new FormattedText(
							text,
							System.Globalization.CultureInfo.CurrentCulture,
							System.Windows.FlowDirection.LeftToRight,
							typeFace,
							scaledSizeH,
							fontBrush,
							transform.GetDPI());
						}
						// The text then wraps at the box width and is cut off at the box height.
						formattedText.MaxTextWidth = System.Math.Max(1, scaledRectWidth);
						formattedText.MaxTextHeight = System.Math.Max(1, scaledRectHeight);

						// Subtracting the leading overhang makes the first glyph start exactly at
						// the padded edge.
						textPoint.X = textPoint.X - formattedText.OverhangLeading;

						context.DrawText(formattedText, textPoint);
					}

					if (autoScale == false)
					{
						// Without auto-scaling, the helper draws the text with its own background
						// at the configured font size.
						DrawTextWithBackground(text, textPoint, linePen, this.fontBrush, this.backgroundBrush, typeFace, this.fontSize, context, transform, this.text_padding);
					}

				}
			}

		}
	}
}
