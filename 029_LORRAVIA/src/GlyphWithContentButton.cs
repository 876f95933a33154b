/*
 * A Button with a ShowContent flag, true by default, for templates that may show the glyph alone
 * or with the content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA {
	public class GlyphWithContentButton : Button{
		#region DependencyProperties

		public bool ShowContent {
			get { return (bool)GetValue(ShowContentProperty); }
			set { SetValue(ShowContentProperty, value); }
		}
		public static readonly DependencyProperty ShowContentProperty =
			 DependencyProperty.Register(nameof(ShowContent), typeof(bool), typeof(GlyphWithContentButton),
				  new PropertyMetadata(true));

		#endregion
	}
}
