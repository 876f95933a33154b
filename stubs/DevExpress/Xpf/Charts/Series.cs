// Stand-in for DevExpress.Xpf.Charts.Series (outside library not served by any registry):
// a named series of points of a chart; with LabelsVisibility each point shows its value.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Xpf.Charts
{
    public abstract class Series : FrameworkContentElement
    {
        public static readonly DependencyProperty LabelsVisibilityProperty = DependencyProperty.Register(
            nameof(LabelsVisibility), typeof(bool), typeof(Series), new PropertyMetadata(false));

        protected Series()
        {
            Points = new ObservableCollection<SeriesPoint>();
        }

        public ObservableCollection<SeriesPoint> Points { get; }

        /// <summary>The name the legend shows for the series.</summary>
        public string DisplayName { get; set; }

        public bool LabelsVisibility
        {
            get { return (bool)GetValue(LabelsVisibilityProperty); }
            set { SetValue(LabelsVisibilityProperty, value); }
        }
    }
}
