// Stand-in for DevExpress.Xpf.LayoutControl.Tile (outside library not served by any registry):
// a square of content; while ContentSource is set the tile shows its items in turn, one every
// two seconds.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Content changes every two seconds here, a fixed interval, unlike DevExpress, where
    /// ContentChangeInterval sets it; the tile also takes the plain ContentControl look instead of
    /// a tile's own.
    /// </summary>
    public class Tile : ContentControl
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size), typeof(TileSize), typeof(Tile), new PropertyMetadata(TileSize.Large));

        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register(
            nameof(ContentSource), typeof(IEnumerable), typeof(Tile),
            new PropertyMetadata(null, (d, e) => ((Tile)d).OnContentSourceChanged()));

        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        private int _next;

        static Tile()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(typeof(ContentControl)));
        }

        public Tile()
        {
            _timer.Tick += (s, e) => ShowNext();
        }

        public TileSize Size
        {
            get { return (TileSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public IEnumerable ContentSource
        {
            get { return (IEnumerable)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        private void OnContentSourceChanged()
        {
            _next = 0;
            if (ContentSource == null)
            {
                _timer.Stop();
                return;
            }
            ShowNext();
            _timer.Start();
        }

        private void ShowNext()
        {
            var items = ContentSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0)
                return;
            Content = items[_next % items.Count];
            _next++;
        }
    }
}
