/*
 * Wraps one terrain model node's display settings and file metadata as one object that a property
 * grid can expand. Draw mode and point size are kept in this object, and so are the two projection
 * flags. Title, map type and the two dates are read from and written straight to the wrapped node,
 * so editing them here changes the node itself. Every setter reports its change through the base
 * class's RaisePropertyChanged so that listeners can redraw or save.
 */
using System.ComponentModel;
using System;

namespace LORRAVIA
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class DTMNNodeViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// The drawing mode that the entity can be drawn in. Backed by <see cref="DTMDrawMode"/>.
        /// </summary>
        private DTMDrawMode _drawMode = DTMDrawMode.POINTS;
        /// <summary>
        /// The point size to draw the entity as. Defaulted to 3, which is somewhat small.
        /// </summary>
        private float _lineWeight = 3;
        private bool _projectExternal;
        private bool _viewOuter;

        /// <summary>
        /// Stored without a null check; the metadata properties dereference it on every get and
        /// set, so a null node makes them throw NullReferenceException.
        /// </summary>
        private DigitalTerrainModelNode _ogNode;

        public DTMNNodeViewOptions(DigitalTerrainModelNode ogNode)
        {
            _ogNode = ogNode;
        }

        /// <summary>
        /// The draw mode to use for this entity. Maps to a <see cref="DTMDrawMode"/>.
        /// </summary>
        [Category("View Options"), DisplayName("View Mesh")]
        public DTMDrawMode DrawMode
        {
            get => _drawMode;
            // Notifies on every assignment, even when the value is unchanged, unlike the boolean
            // and metadata setters below.
            set
            {
                _drawMode = value;
                RaisePropertyChanged(nameof(DrawMode));
            }
        }

        /// <summary>
        /// The point size to use when drawing this entity. Maps to <see cref="devDept.Graphics.Rendering.BufferEntity.LineWeight"/>.
        /// </summary>
        [Category("View Options"), DisplayName("Point Size")]
        public float LineWeight
        {
            get => _lineWeight;
            set
            {
                // No range check: zero or negative sizes are stored and reported as given.
                _lineWeight = value;
                RaisePropertyChanged(nameof(LineWeight));
            }
        }

        [Category("View Options"), DisplayName("Project Onto External")]
        public bool ProjectExternal
        {
            get => _projectExternal;
            set
            {
                // Comparing first means a repeated assignment of the same value raises no change
                // event.
                if (_projectExternal != value)
                {
                    _projectExternal = value;
                    RaisePropertyChanged(nameof(ProjectExternal));
                }
            }
        }

        [Category("View Options"), DisplayName("View Projected Extremities")]
        public bool ViewOuter
        {
            get => _viewOuter;
            set
            {
                if (_viewOuter != value)
                {
                    _viewOuter = value;
                    RaisePropertyChanged(nameof(ViewOuter));
                }
            }
        }

        private DigitalTerrainModelNode OrigNode => _ogNode;

        #region DTM file metadata

        [Category("View Options"), DisplayName("Title")]
        public string FileTitle
        {
            get { return OrigNode.FileTitle; }
            set
            {
                // Compares against the node's current value rather than a local copy, because the
                // node is the only place this value is stored.
                if (OrigNode.FileTitle != value)
                {
                    OrigNode.FileTitle = value;
                    RaisePropertyChanged(nameof(FileTitle));
                }
            }
        }

        [Category("View Options"), DisplayName("Map Type")]
        public string MapType
        {
            get { return OrigNode.MapType; }
            set
            {
                if (OrigNode.MapType != value)
                {
                    OrigNode.MapType = value;
                    RaisePropertyChanged(nameof(MapType));
                }
            }
        }

        [Category("View Options"), DisplayName("Start Date")]
        public DateTime? StartDate
        {
            get { return OrigNode.StartDate; }
            set
            {
                // Nullable comparison: null equals null, and null differs from any date, so
                // clearing a set date raises a change while setting null twice does not.
                if (OrigNode.StartDate != value)
                {
                    OrigNode.StartDate = value;
                    RaisePropertyChanged(nameof(StartDate));
                }
            }
        }

        [Category("View Options"), DisplayName("End Date")]
        public DateTime? EndDate
        {
            get { return OrigNode.EndDate; }
            set
            {
                // MetadataSet counts as complete only once both this date and the start date are
                // non-null.
                if (OrigNode.EndDate != value)
                {
                    OrigNode.EndDate = value;
                    RaisePropertyChanged(nameof(EndDate));
                }
            }
        }

        /// <summary>
        /// Check if all metadata fields are set.
        /// </summary>
        public bool MetadataSet => FileTitle != "" && MapType != "" && StartDate != null && EndDate != null;

        #endregion
    }
}
