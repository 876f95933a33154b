/*
 * Holds the per-liner display settings edited through a property grid, and raises a change name
 * only when a value actually changes. LinerNodeView listens to these names: the expanded-view name
 * and both scale names rebuild the liner meshes, while the symbol and surface names only refresh
 * visibility.
 */
namespace LORRAVIA
{
    using System.ComponentModel;

    public class LinerViewOptions : BoundaryApplicationViewOptions
    {
        #region Statics
        /// <summary>
        /// These strings must match the case labels in LinerNodeView.updateView, or changing the
        /// option will not rebuild the liner.
        /// </summary>
        public const string EXPANDED_VIEW = "ExpandedView";
        public const string SCALE_LINER_THICKNESS = "ScaleLinerThickness";
        public const string SCALE_LINER_GAP = "ScaleLinerGap";
        #endregion Statics

        #region Fields

        protected bool _showSymbol;
        protected bool _showSurface;
        private bool _expandedView;
        /// <summary>
        /// A value of 1 means no scaling, and construct_liner skips the multiply in that case.
        /// </summary>
        private float _linerThicknessScale = 1.0f;
        /// <summary>
        /// Used only while ExpandedView is true, as the added offset between neighbouring layers.
        /// </summary>
        private float _linerGapScale = 1.0f;
        private bool _showNodeIDS;

        #endregion Fields

        /// <summary>
        /// Defaults: symbol shown, surface hidden, expanded view off, both scales 1.
        /// </summary>
        public LinerViewOptions(CADProjectViewContext context, GeometryNode node)
                : base(context, node)
        {
            _showSurface = false;
            _showSymbol = true;
        }

        #region Properties

        [Category("View Options")]
        [DisplayName("Show Symbol")]
        public bool ShowSymbol
        {
            get { return _showSymbol; }
            set
            {
                if (_showSymbol != value)
                {
                    _showSymbol = value;
                    RaisePropertyChanged(SHOW_SYMBOL);
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Show Surface")]
        public bool ShowSurface
        {
            get { return _showSurface; }
            set
            {
                if (_showSurface != value)
                {
                    _showSurface = value;
                    RaisePropertyChanged(SHOW_SURFACE);
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Expanded View")]
        public bool ExpandedView
        {
            get { return _expandedView; }
            set
            {
                if (_expandedView != value)
                {
                    _expandedView = value;
                    this.RaisePropertyChanged(EXPANDED_VIEW);
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Liner Thickness")]
        public float LinerThicknessScale
        {
            get { return _linerThicknessScale; }
            set
            {
                // Exact float comparison: any different value, however small the difference,
                // raises the change and so triggers a rebuild.
                if (_linerThicknessScale != value)
                {
                    _linerThicknessScale = value;
                    this.RaisePropertyChanged(SCALE_LINER_THICKNESS);
                }
            }
        }



        [Category("View Options")]
        [DisplayName("Gap Between Liners")]
        public float LinerGapScale
        {
            get { return _linerGapScale; }
            set
            {
                if (_linerGapScale != value)
                {
                    _linerGapScale = value;
                    this.RaisePropertyChanged(SCALE_LINER_GAP);
                }
            }
        }

        /// <summary>
        /// Raises "ShowNodeID", which LinerNodeView.updateView does not list, so toggling it
        /// neither rebuilds nor refreshes that view.
        /// </summary>
        [Category("View Options")]
        [DisplayName("Show Mesh Node IDs")]
        public virtual bool ShowNodeID
        {
            get
            {
                return _showNodeIDS;
            }
            set
            {
                if (_showNodeIDS != value)
                {
                    _showNodeIDS = value;
                    RaisePropertyChanged("ShowNodeID");
                }
            }
        }
        #endregion
    }
}
