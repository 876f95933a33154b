/*
 * Tiles that each stand for one usage category. During initialization a subclass sets Usage and
 * hands a fixed content list to ContentSource. EndInit then keeps that list as DynamicContent,
 * sizes the text by tile size and hooks the mouse events. While the pointer is over the tile,
 * ContentSource holds the whole list. When the pointer leaves, ContentSource is cleared and
 * Content falls back to the first non-null item of the list. The static classes hold one shared
 * list of TileContent per category, and TileContent turns a relative image path into an image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.LayoutControl;

namespace LORRAVIA
{
    public abstract class UsageTile : Tile
    {
        #region Initialization

        /// <summary>
        /// The two subclass hooks run here, set_usage first and then set_content_source, so
        /// ContentSource is already filled by the time EndInit reads it.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            set_usage();
            set_content_source();
        }

        public override void EndInit()
        {
            // base.EndInit comes first because in WPF it raises the initialization that runs
            // OnInitialized, and so the subclass hooks, before ContentSource is read below.
            base.EndInit();
            // The size is read once here, so a later change to Size does not resize the content
            // text.
            FontSize = ContentTextFontSize;
            // This copies the list set by set_content_source, and the DynamicContent setter
            // records its first non-null item as the default content.
            DynamicContent = ContentSource;
            // Starting in the non-dynamic state clears ContentSource and shows only the default
            // item. If the list was null or held only nulls, Content becomes null.
            IsDynamicContent = false;

            MouseEnter += mouse_enter;
            MouseLeave += mouse_leave;
        }

        #endregion

        #region Props

        /// <summary>
        /// Only the subclasses set this, in set_usage, and UsageWindow reads it when a tile is
        /// clicked.
        /// </summary>
        public UsageEnum Usage { get; protected set; }

        #endregion
        #region Mouse Events

        /// <summary>
        /// Leaving the tile drops the list and shows the single default item again.
        /// </summary>
        private void mouse_leave(object sender, MouseEventArgs e)
        {
            IsDynamicContent = false;
        }

        /// <summary>
        /// Entering the tile gives the whole content list back to ContentSource.
        /// </summary>
        private void mouse_enter(object sender, MouseEventArgs e)
        {
            IsDynamicContent = true;
        }

        #endregion

        #region Dynamic Content Props

        private bool _is_dynamic_content;

        public bool IsDynamicContent
        {
            get { return _is_dynamic_content; }
            // When true, the kept list goes back into ContentSource. When false, ContentSource is
            // cleared and Content is reset to the default item, which ContentSource alone would
            // not restore.
            private set
            {
                _is_dynamic_content = value;
                ContentSource = value ? DynamicContent : null;
                if (!value)
                {
                    Content = _default_content;
                }
            }
        }

        /// <summary>
        /// This holds the first non-null item of DynamicContent and is shown whenever the tile is
        /// not dynamic.
        /// </summary>
        private object _default_content;
        private IEnumerable _dynamic_content;

        public IEnumerable DynamicContent
        {
            get { return _dynamic_content; }
            // The setter keeps the enumerable and stops at its first non-null item. For
            // EnumerableGeoSurfContent that is the "Geology"/"Surface" entry. A null value keeps
            // the earlier default unchanged.
            private set
            {
                _dynamic_content = value;
                if (value == null) return;
                foreach (var item in value)
                {
                    if (item == null) continue;
                    _default_content = item;
                    break;
                }
            }
        }

        #endregion

        // GUI

        #region Helpers

        private TextBlock get_txt_block(DataTemplate dt)
        {
            // This returns the first TextBlock that is a direct child of the Grid built from the
            // template. It gives null when the template is null, its root is not a Grid, or the
            // Grid has no TextBlock child.
            TextBlock tb = null;
            var grid = dt?.LoadContent() as Grid;
            var cldrn = grid?.Children;
            if (cldrn == null) return tb;
            foreach (var child in cldrn)
            {
                if (!(child is TextBlock)) continue;
                tb = child as TextBlock;
                break;
            }
            return tb;
        }

        #endregion

        #region FontHandling

        /// <summary>
        /// The content font is 48 divided by a per-size divider: ExtraLarge 48, Large 40, Small 24,
        /// ExtraSmall 6. Any size not listed keeps the divider at 1.
        /// </summary>
        private const double _xl_content_text_font_size = 48;
        public double ContentTextFontSize
        {
            get
            {
                double divider = 1;
                switch (Size)
                {
                    case TileSize.ExtraLarge:
                        divider = 1;
                        break;
                    case TileSize.ExtraSmall:
                        divider = 8;
                        break;
                    case TileSize.Large:
                        divider = 1.2;
                        break;
                    case TileSize.Small:
                        divider = 2;
                        break;
                }

                return _xl_content_text_font_size / divider;
            }
        }

        /// <summary>
        /// The header font is 24 divided by a per-size divider: ExtraLarge 24, Large 16, Small 12,
        /// ExtraSmall 3.
        /// </summary>
        private const double _xl_header_text_font_size = 24;
        public double HeaderTextFontSize
        {
            get
            {
                double divider = 1;
                switch (Size)
                {
                    case TileSize.ExtraLarge:
                        divider = 1;
                        break;
                    case TileSize.ExtraSmall:
                        divider = 8;
                        break;
                    case TileSize.Large:
                        divider = 1.5;
                        break;
                    case TileSize.Small:
                        divider = 2;
                        break;
                }

                return _xl_header_text_font_size / divider;
            }
        }

        #endregion

        #region Abstract Methods
        /// <summary>
        /// Called from OnInitialized before set_content_source. It must set Usage.
        /// </summary>
        protected abstract void set_usage();

        /// <summary>
        /// This must put the category's content list into ContentSource, which EndInit then keeps
        /// as DynamicContent.
        /// </summary>
        protected abstract void set_content_source();

        #endregion

    }

    /// <summary>
    /// Each concrete tile pairs one UsageEnum value with one static content list. Every tile of a
    /// kind shares that same list instance.
    /// </summary>
    public class ExcaSurfUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.EXCAVATION_SURFACE;
        }

        protected override void set_content_source()
        {
            this.ContentSource = EnumerableExcaSurfContent.DataSource;
        }

    }

    public class ExcaVolUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.EXCAVATION_VOLUME;
        }

        protected override void set_content_source()
        {
            this.ContentSource = EnumerableExcaVolContent.DataSource;
        }
    }

    public class GeoSurfUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.GEOLOGY_SURFACE;
        }

        protected override void set_content_source()
        {

            this.ContentSource = EnumerableGeoSurfContent.DataSource;
        }

    }

    public class GeoVolUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.GEOLOGY_VOLUME;
        }

        protected override void set_content_source()
        {
            this.ContentSource = EnumerableGeoVolContent.DataSource;
        }
    }

    /// <summary>
    /// The usage is OTHER, while the list is the surface list from EnumerableOtherSurfContent.
    /// </summary>
    public class OtherSurfUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.OTHER;
        }

        protected override void set_content_source()
        {
            this.ContentSource = EnumerableOtherSurfContent.DataSource;
        }
    }

    /// <summary>
    /// Pairs UNASSIGNED with the mixed-header unassigned list.
    /// </summary>
    public class UnassignedUsageTile : UsageTile
    {
        protected override void set_usage()
        {
            this.Usage = UsageEnum.UNASSIGNED;
        }

        protected override void set_content_source()
        {
            this.ContentSource = EnumerableUnassignedContent.DataSource;
        }
    }

    /// <summary>
    /// The first entry reuses the class's Name and Header, so it becomes a tile's default content.
    /// The "\n     " inside a name breaks the label onto an indented second line.
    /// </summary>
    public static class EnumerableGeoSurfContent
    {
        public static readonly string Name = "Geology";
        public static readonly string Header = "Surface";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
            new TileContent { Name = "Terrain", Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
            new TileContent { Name = "Pit Shell",Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
            new TileContent { Name = "Borehole\n     Surface", Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
            new TileContent { Name = "Slope", Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
            new TileContent { Name = "Material\n     Surface", Header = Header, ImgFile = "/ScientificComputing;component/Images/open_pit.png" },
        };
    }

    /// <summary>
    /// These entries have an empty ImgFile, so their ImgSource is null.
    /// </summary>
    public static class EnumerableGeoVolContent
    {
        public static readonly string Name = "Geology";
        public static readonly string Header = "Volume";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "" },
            new TileContent { Name = "Dam", Header = Header, ImgFile = "" },
            new TileContent { Name = "Pit", Header = Header, ImgFile = "" },
            new TileContent { Name = "Orebody", Header = Header, ImgFile = "" },
        };
    }

    public static class EnumerableExcaSurfContent
    {
        public static readonly string Name = "Excavation";
        public static readonly string Header = "Surface";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "" },
            new TileContent { Name = "Terrain", Header = Header, ImgFile = "" },
            new TileContent { Name = "Pit Shell", Header = Header, ImgFile = "" },
        };
    }

    public static class EnumerableExcaVolContent
    {
        public static readonly string Name = "Excavation";
        public static readonly string Header = "Volume";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "/ScientificComputing;component/Images/cross_tunnel.png" },
            new TileContent { Name = "Tunnel", Header = Header, ImgFile = "/ScientificComputing;component/Images/cross_tunnel.png"  },
            new TileContent { Name = "Orebody",  Header = Header, ImgFile = "/ScientificComputing;component/Images/cross_tunnel.png"  },
            new TileContent { Name = "Stope",  Header = Header, ImgFile = "/ScientificComputing;component/Images/cross_tunnel.png"  },
        };
    }

    /// <summary>
    /// Unlike the other lists, each entry here carries its own Header, "Surface" or "Volume", under
    /// a "Mixed" leading entry.
    /// </summary>
    public static class EnumerableExternalContent
    {
        public static readonly string Name = "External";
        public static readonly string Header = "Mixed";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent {Name = Name, Header = Header, ImgFile = "" },
            new TileContent {Name = "Terrain", Header = "Surface", ImgFile = "" },
            new TileContent {Name = "Embankment", Header = "Volume", ImgFile = "" },
            new TileContent {Name = "Dam", Header = "Volume", ImgFile = "" },
        };
    }

    public static class EnumerableOtherSurfContent
    {
        public static readonly string Name = "Other";
        public static readonly string Header = "Surface";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "" },
            new TileContent { Name = "Water", Header = Header, ImgFile = "" },
            new TileContent { Name = "Iso-surface", Header = Header, ImgFile = "" },
            new TileContent { Name = "Aniso-surface", Header = Header, ImgFile = "" },
            new TileContent { Name = "Weak Layer", Header = Header, ImgFile = "" },
        };
    }

    /// <summary>
    /// Every entry shares the name "Unassigned" and differs only by Header.
    /// </summary>
    public static class EnumerableUnassignedContent
    {
        public static readonly string Name = "Unassigned";
        public static readonly string Header = "Mixed";
        public static readonly List<TileContent> DataSource = new List<TileContent>
        {
            new TileContent { Name = Name, Header = Header, ImgFile = "" },
            new TileContent { Name = Name, Header = "Surface", ImgFile = "" },
            new TileContent { Name = Name, Header = "Curve", ImgFile = "" },
            new TileContent { Name = Name, Header = "Points", ImgFile = "" },
        };
    }

    /// <summary>
    /// One display item for a tile: its name, its header and an optional image path.
    /// </summary>
    public class TileContent
    {
        public string Name { get; set; }
        public string Header { get; set; }
        public string ImgFile { get; set; }
        /// <summary>
        /// Each read builds a new BitmapImage from the relative pack path. A null or empty ImgFile
        /// gives null.
        /// </summary>
        public System.Windows.Media.ImageSource ImgSource
        {
            get
            {
                if (!string.IsNullOrEmpty(ImgFile))
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(ImgFile, UriKind.Relative));
                }
                return null;
            }
        }
    }
}
