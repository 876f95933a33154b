/*
 * A ContentControl that offers four object-typed slots, MiddleCustomContent, BottomCustomContent,
 * AppliedPropertyPickerControl and NodeEditPropertyDataControl, each a dependency property. When
 * the template is applied, each slot is bound to a named ContentPresenter inside the template, so
 * whatever content is assigned, before or after that, appears in the matching presenter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA
{
	public class PropertiesPaneCustomControl : ContentControl
	{
		public PropertiesPaneCustomControl()
		{
		}

		#region Dependency Properties

		/// <summary>
		/// Registered with default metadata and no change callback; each slot starts as null and
		/// only the template bindings read it.
		/// </summary>
		public static readonly DependencyProperty MiddleCustomContentProperty =
			DependencyProperty.Register("MiddleCustomContent",
										typeof(Object),
										typeof(PropertiesPaneCustomControl),
										new FrameworkPropertyMetadata());

		public static readonly DependencyProperty BottomCustomContentProperty =
			DependencyProperty.Register("BottomCustomContent",
										typeof(Object),
										typeof(PropertiesPaneCustomControl),
										new FrameworkPropertyMetadata());

		public static readonly DependencyProperty AppliedPropertyPickerControlProperty =
			DependencyProperty.Register("AppliedPropertyPickerControl",
										typeof(Object),
										typeof(PropertiesPaneCustomControl),
										new FrameworkPropertyMetadata());

		public static readonly DependencyProperty NodeEditPropertyDataControlProperty =
			DependencyProperty.Register("NodeEditPropertyDataControl",
										typeof(Object),
										typeof(PropertiesPaneCustomControl),
										new FrameworkPropertyMetadata());

		#endregion //Dependency Properties

		#region Control Properties
		public object MiddleCustomContent
		{
			get
			{
				return GetValue(MiddleCustomContentProperty);
			}
			set
			{
				SetValue(MiddleCustomContentProperty,
						 value);
			}
		}

		public object BottomCustomContent
		{
			get
			{
				return GetValue(BottomCustomContentProperty);
			}
			set
			{
				SetValue(BottomCustomContentProperty,
						 value);
			}
		}

		public object AppliedPropertyPickerControl
		{
			get
			{
				return GetValue(AppliedPropertyPickerControlProperty);
			}
			set
			{
				SetValue(AppliedPropertyPickerControlProperty,
						 value);
			}
		}

		public object NodeEditPropertyDataControl
		{
			get
			{
				return GetValue(NodeEditPropertyDataControlProperty);
			}
			set
			{
				SetValue(NodeEditPropertyDataControlProperty,
						 value);
			}
		}

		#endregion //Control Properties

		/// <summary>
		/// The template must contain ContentPresenters named AppliedPropertyPickerPresenter,
		/// NodeEditPropertyDataPresenter, MiddleContentPresenter and BottomContentPresenter; if one
		/// is missing or of another type, the as cast yields null and SetBinding throws
		/// NullReferenceException. Each binding uses this control as Source with the property name
		/// as path, so later changes to a slot reach the presenter without re-applying the
		/// template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			(GetTemplateChild("AppliedPropertyPickerPresenter") as ContentPresenter).SetBinding(ContentPresenter.ContentProperty,
																								new Binding("AppliedPropertyPickerControl")
																								{
																									Source = this
																								});

			((GetTemplateChild("NodeEditPropertyDataPresenter") as ContentPresenter)).SetBinding(ContentPresenter.ContentProperty,
															   new Binding("NodeEditPropertyDataControl")
															   {
																   Source = this
															   });

			(GetTemplateChild("MiddleContentPresenter") as ContentPresenter).SetBinding(ContentPresenter.ContentProperty,
																						 new Binding("MiddleCustomContent")
																						 {
																							 Source = this
																						 });

			(GetTemplateChild("BottomContentPresenter") as ContentPresenter).SetBinding(ContentPresenter.ContentProperty,
																					new Binding("BottomCustomContent")
																					{
																						Source = this
																					});
		}
	}

}
