/*
 * A templated content control that shows a legend with a Title and an observable LegendItems
 * collection. When LegendItems is replaced, the CollectionChanged subscription moves from the old
 * collection to the new one, though the handler currently does nothing. When the template is
 * applied, the control looks up the template part named GenericLegendGrid and exposes it as
 * LegendPanel.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Custom control for showing a legend panel.
    /// </summary>
    public class GenericLegendPanelCustomControl : ContentControl
    {
        public GenericLegendPanelCustomControl()
        {
        }

        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register(nameof(Title), typeof(string), typeof(GenericLegendPanelCustomControl),
               new FrameworkPropertyMetadata());
        public string Title
        {
            // The as-cast returns null when Title is unset.
            get => GetValue(TitleProperty) as string;
            set => SetValue(TitleProperty, value);
        }

        public static readonly DependencyProperty LegendItemsProperty =
           DependencyProperty.Register(nameof(LegendItems), typeof(ObservableCollection<GenericLegendItem>), typeof(GenericLegendPanelCustomControl),
               new FrameworkPropertyMetadata(OnLegendItemsChanged));
        public ObservableCollection<GenericLegendItem> LegendItems
        {
            get => GetValue(LegendItemsProperty) as ObservableCollection<GenericLegendItem>;
            set => SetValue(LegendItemsProperty, value);
        }

        static void OnLegendItemsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            GenericLegendPanelCustomControl uc = (GenericLegendPanelCustomControl)dependencyObject;
            // Unsubscribing from the old collection stops it from keeping a reference to this
            // control through its event. A null old or new value skips that side.
            if (args.OldValue != null) { ((INotifyCollectionChanged)args.OldValue).CollectionChanged -= uc.OnLegendItemsCollectionChanged; }
            if (args.NewValue != null) { ((INotifyCollectionChanged)args.NewValue).CollectionChanged += uc.OnLegendItemsCollectionChanged; }
        }

        public void OnLegendItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty LegendPanelProperty = DependencyProperty.Register(
            "LegendPanel", typeof(Panel), typeof(GenericLegendPanelCustomControl));
        public Panel LegendPanel
        {
            get => (Panel)GetValue(LegendPanelProperty);
            set => SetValue(LegendPanelProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast leaves LegendPanel null when the template has no part named
            // GenericLegendGrid or that part is not a Panel.
            this.LegendPanel = this.GetTemplateChild("GenericLegendGrid") as Panel;
        }

    }
}
