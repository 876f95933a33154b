/*
 * Defines a templated control with four content slots (top, bottom, left and right) around a
 * legend layout panel. Callers set the four slot properties. When the control template is applied,
 * OnApplyTemplate binds each named ContentPresenter in the template to its matching property and
 * publishes the template's layout panel through LegendPanel. The slots are plain object properties
 * with null defaults, so they can hold any content or none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA
{
    public class LegendPanelUserControl : UserControl
    {
        // Using a DependencyProperty as the backing store for TopContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register("TopContent"
                                                                        , typeof(object)
                                                                        , typeof(LegendPanelUserControl),
                                                                        new FrameworkPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for BottomContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BottomContentProperty = DependencyProperty.Register("BottomContent"
                                                                        , typeof(object),
                                                                        typeof(LegendPanelUserControl),
                                                                        new FrameworkPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for LeftContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LeftContentProperty = DependencyProperty.Register("LeftContent"
                                                                        , typeof(object)
                                                                        ,typeof(LegendPanelUserControl),
                                                                        new FrameworkPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for RightContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RightContentProperty = DependencyProperty.Register("RightContent"
                                                                        , typeof(object),
                                                                        typeof(LegendPanelUserControl),
                                                                        new FrameworkPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for LegendPanel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LegendPanelProperty = DependencyProperty.Register("LegendPanel"
                                                                        , typeof(Panel),
                                                                        typeof(LegendPanelUserControl));

        /// <summary>
        /// Plain CLR wrappers over the dependency properties. WPF bindings and styles call
        /// GetValue/SetValue directly and skip these accessors, so any logic added here would not
        /// run for them.
        /// </summary>
        public object TopContent
        {
            get { return GetValue(TopContentProperty); }
            set { SetValue(TopContentProperty, value); }
        }

        public object BottomContent
        {
            get { return GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }

        public object LeftContent
        {
            get { return GetValue(LeftContentProperty); }
            set { SetValue(LeftContentProperty, value); }
        }

        public object RightContent
        {
            get { return GetValue(RightContentProperty); }
            set { SetValue(RightContentProperty, value); }
        }

        public Panel LegendPanel
        {
            get { return (Panel)GetValue(LegendPanelProperty); }
            set { SetValue(LegendPanelProperty, value); }
        }

        /// <summary>
        /// Runs each time a template is applied. The template must provide ContentPresenters named
        /// TopContentPresenter, BottomContentPresenter, LeftContentPresenter and
        /// RightContentPresenter, because each result of the as cast is used straight away.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var TopContentPresenter = GetTemplateChild("TopContentPresenter") as ContentPresenter;
            // Setting Source to this control, rather than relying on the DataContext, ties the
            // presenter to TopContent, so later changes to that property show without reapplying
            // the template. The other three slots follow the same pattern.
            TopContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("TopContent") { Source = this });

            var BottomContentPresenter = GetTemplateChild("BottomContentPresenter") as ContentPresenter;
            BottomContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("BottomContent") { Source = this });

            var LeftContentPresenter = GetTemplateChild("LeftContentPresenter") as ContentPresenter;
            LeftContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("LeftContent") { Source = this });

            var RightContentPresenter = GetTemplateChild("RightContentPresenter") as ContentPresenter;
            RightContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("RightContent") { Source = this });

            // A missing part, or a part that is not a Panel, yields null here, and that null is
            // then stored in LegendPanel.
            var LegendLayoutPanel = GetTemplateChild("LegendLayoutPanel") as Panel;
            this.LegendPanel = LegendLayoutPanel;
        }
    }
}
