// Stand-in for DevExpress.Xpf.Charts.Diagram (outside library not served by any registry):
// the plot area of a chart and the series it shows.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Series))]
    public abstract class Diagram : FrameworkContentElement
    {
        protected Diagram()
        {
            Series = new ObservableCollection<Series>();
        }

        public ObservableCollection<Series> Series { get; }
    }
}
