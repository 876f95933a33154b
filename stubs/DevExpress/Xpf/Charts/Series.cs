// Stand-in for DevExpress.Xpf.Charts.Series (outside library not served by any registry):
// a series of points of a chart.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Xpf.Charts
{
    public abstract class Series : FrameworkContentElement
    {
        protected Series()
        {
            Points = new ObservableCollection<SeriesPoint>();
        }

        public ObservableCollection<SeriesPoint> Points { get; }
    }
}
