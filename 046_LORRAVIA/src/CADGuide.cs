/*
 * Snapping guides for a CAD view: builds GuideUnit lines and points from a selected entity piece,
 * keeps them in an observable collection shown read-only, and gives consumers the resulting shapes
 * mapped back to their guides. Guides attached to a piece are also kept in a side list; AddGuide
 * for a piece checks it to avoid making a second set, and the collection handler drops entries
 * from it when guides are removed. A guide plane, when locked, projects new guides onto itself and
 * aligns the axis ones. The snap threshold is scaled once, at construction, to the primary
 * screen's diagonal, and changes are announced through PropertyChangedExtended, ExtensionChanged
 * and UpdateCameraToViewPlane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System.Collections.ObjectModel;
using devDept.Eyeshot;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace LORRAVIA
{
    public class CADGuide
    {
        #region Constants
        public const double default_width = (1920);
        public const double default_height = (1080);

        /// <summary>
        /// Diagonal of the 1920×1080 reference screen, about 2202.9, against which the constructor
        /// scales the snap threshold.
        /// </summary>
        public double default_diag = Math.Sqrt(default_width * default_width + default_height * default_height);
        /// <summary>
        /// Base threshold for the reference screen; the constructor overwrites it with the scaled
        /// value.
        /// </summary>
        public double SNAP_THRESHOLD = 10;
        public double SNAP_VALUE { get => SNAP_THRESHOLD;  }

        public const double EDGE_MODIFIER = 2;
        public const double VERTEX_MODIFIER = 2.5;

        public const string GUIDE_ENABLED = "GuideEnable";
        public const string GUIDE_POINT = "GuidePoint";
        public const string GUIDE_PIECE = "GuidePiece";
        public const string GUIDE_EXTENSION = "GuideExtension";
        #endregion

        #region Fields
        /// <summary>
        /// Readonly, so GuidePoint always returns this same instance; the setter hands the new
        /// value to Custom.UpdateCoordinates instead of replacing the field.
        /// </summary>
        private readonly Point3D _gp = new Point3D();
        private GuidePlane _guide_plane = new GuidePlane(Plane.XY);
        private bool _guide_enabled = false;
        private ObservableCollection<GuideUnit> _guides = new ObservableCollection<GuideUnit>();
        private ISelectableEntityModel _piece;
        private ReadOnlyObservableCollection<GuideUnit> _ro_guides;
        /// <summary>
        /// Subset of _guides whose AttachedPiece is set; FindExistingGuidePiece searches only this
        /// list.
        /// </summary>
        private List<GuideUnit> _guides_on_entity_piece = new List<GuideUnit>();
        #endregion

        #region Properties
        /// <summary>
        /// Initializes the guide with a given ID. Default: none
        /// </summary>
        /// <param name="id"></param>
        public CADGuide(string id = "")
        {
            System.Drawing.Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
            // Scales the base threshold by screen diagonal over reference diagonal: a 2560×1440
            // screen has a diagonal of about 2937.2, giving 10 × 2937.2 / 2202.9 ≈ 13.3.
            SNAP_THRESHOLD = SNAP_THRESHOLD * Math.Sqrt(
                (screenBounds.Width * screenBounds.Width) + 
                (screenBounds.Height * screenBounds.Height )) / default_diag;
            ID = id;
            // Subscribed here so that removals from _guides also clear the side list.
            _guides.CollectionChanged += on_guide_collection_changed;
        }

        public string ID { get; private set; }

        /// <summary>
        /// Determines whether the guide is enabled
        /// </summary>
        public bool GuideEnabled
        {
            get => _guide_enabled;
            set
            {
                // Notifies on every set, even when the value is unchanged, with the previous value
                // as old.
                var old = _guide_enabled;
                _guide_enabled = value;
                PropertyChangedExtended?.Invoke(this, new PropertyChangedExtendedEventArgs(GUIDE_ENABLED, old, _guide_enabled));
            }
        }

        /// <summary>
        /// The global selected point to align to, valid for the global guide mode
        /// </summary>
        public Point3D GuidePoint
        {
            get => _gp;
            set => Custom.UpdateCoordinates(_gp, value);
        }

        /// <summary>
        /// The selected plane of the guide
        /// </summary>
        public GuidePlane GuidePlane
        {
            get => _guide_plane;
        }

        /// <summary>
        /// The extended surface piece of the guide
        /// </summary>
        public ISelectableEntityModel GuidePiece
        {
            // Notifies only when a different piece is assigned.
            get => _piece;
            set
            {
                if (_piece != value)
                {
                    var old = _piece;
                    _piece = value;
                    PropertyChangedExtended?.Invoke(this, new PropertyChangedExtendedEventArgs(GUIDE_PIECE, old, _piece));
                }
            }
        }

        /// <summary>
        /// Array property for guides
        /// </summary>
        public ReadOnlyObservableCollection<GuideUnit> Guides
        {
            get
            {
                // Created once over the live collection, so later changes show through it.
                if (_ro_guides == null)
                {
                    _ro_guides = new ReadOnlyObservableCollection<GuideUnit>(_guides);
                }
                return _ro_guides;
            }
        }

        /// <summary>
        /// Event handler for the change in extension
        /// </summary>
        public event PropertyChangedExtendedEventHandler ExtensionChanged;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Published when the extension changes
        /// </summary>
        public void HideExtension()
        {
            // Signals with null old and new values, which listeners treat as the hide request.
            ExtensionChanged?.Invoke(this, new PropertyChangedExtendedEventArgs(GUIDE_EXTENSION, null, null));
        }

        /// <summary>
        /// Adds a pre-existing guide
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public void AddGuide(GuideUnit unit)
        {
            // Null is ignored and duplicates are not checked; a guide with an attached piece is
            // also entered in the side list.
            if (unit != null)
            {
                _guides.Add(unit);
                if (unit.AttachedPiece != null)
                {
                    _guides_on_entity_piece.Add(unit);
                }
            }
        }

        /// <summary>
        /// Adds a new guide given the entity input
        /// </summary>
        /// <param name="input"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public void AddGuide(EntityPiece input, Plane plane = null)
        {
            // Nothing happens when guides are disabled, the input is null, or the piece already
            // has a guide in the side list.
            if (input != null && GuideEnabled)
            {
                if (FindExistingGuidePiece(input) == null)
                {
                    // The piece's centre is projected onto the plane, which may be null when no
                    // plane is locked.
                    Point3D p = input.ProjectCentreOnPlane(plane);
                    Vector3D n = input.GetNormal();
                    Vector3D delta = null;
                    List<GuideUnit> guides = new List<GuideUnit>();

                    switch (input.EntityLevel)
                    {
                        case EntityLevel.FACE:
                            break;

                        case EntityLevel.EDGE:
                            {
                                var lp = input.Entity as devDept.Eyeshot.Entities.LinearPath;

                                // One EDGE guide per segment, so a path of n vertices gives n−1
                                // guides; delta keeps the last segment's direction for the
                                // NORMAL|AXIS guide below.
                                for (int i = 0; i < lp.Vertices.Count() - 1; i++)
                                {
                                    delta = Vector3D.Subtract(lp.Vertices[i + 1], lp.Vertices[i]);
                                    GuideUnit guide = new GuideUnit(p, delta, GuideType.MANUAL | GuideType.EDGE, "", input);
                                    guides.Add(guide);
                                }
                            }
                            break;

                        case EntityLevel.VERTEX:
                            break;
                    }

                    // Every piece with a centre gets a vertex guide and an X/Y/Z axis triad; a
                    // normal guide is added only when the piece has a normal, and FACE and VERTEX
                    // pieces get only these centre-based guides.
                    if (p != null)
                    {
                        GuideUnit vertex = new GuideUnit(p, GuideType.MANUAL | GuideType.VERTEX, "", input);
                        guides.Add(vertex);
                        GuideUnit dc = new GuideUnit(p, Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ, GuideType.MANUAL | GuideType.ALIGN | GuideType.AXIS, "", input, null);
                        guides.Add(dc);
                        if (n != null)
                        {
                            GuideUnit norm = new GuideUnit(p, n, GuideType.MANUAL | GuideType.NORMAL, "", input);
                            guides.Add(norm);
                        }
                        if (delta != null)
                        {
                            GuideUnit dnorm = new GuideUnit(p, delta, delta, delta, GuideType.MANUAL | GuideType.NORMAL | GuideType.AXIS, "", input, null);
                            guides.Add(dnorm);
                        }
                    }

                    // Each guide is registered first, then projected onto the plane; only
                    // AXIS-flagged guides are also aligned to it.
                    foreach (var g in guides)
                    {
                        AddGuide(g);
                        g.Project(plane, false);
                        if (g.GuideType.HasFlag(GuideType.AXIS))
                        {
                            g.Align(plane);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a guide with for the representative piece
        /// </summary>
        /// <returns></returns>
        public void AddGuide()
        {
            // Uses the current GuidePiece and applies the guide plane only when it is locked; a
            // piece that is not an EntityPiece becomes null through as and adds nothing.
            if (this.GuidePiece != null)
            {
                // locked plane means to automatically align the new guides to plane
                Plane p = null;
                if (this.GuidePlane != null && this.GuidePlane.PlaneLocked == true)
                {
                    p = this.GuidePlane.Plane;
                }
                AddGuide(this.GuidePiece as EntityPiece, p);
            }
        }

        /// <summary>
        /// Removes a guide given the type with the index between visible guides
        /// </summary>
        /// <param name="type"></param>
        /// <param name="index"></param>
        public void RemoveGuideAtIndex(GuideType type, int index)
        {
            if (_guides != null)
            {
                // Keeps guides that share at least one flag with type; the index only has to be
                // below their count.
                var visible_guides = _guides.Where(v => (v.GuideType & type) > 0 ).ToList();
                if (visible_guides.Count() > index)
                {
                    string str_index = index.ToString();
                    List<GuideUnit> to_be_removed = new List<GuideUnit>();
                    foreach (var u in visible_guides)
                    {
                        // The guides removed are those for which HasID accepts the index as a
                        // string, not the one at that list position, so several guides can go at
                        // once.
                        if (u.HasID(str_index))
                        {
                            to_be_removed.Add(u);
                        }
                    }
                    foreach (var u in to_be_removed)
                    {
                        _guides.Remove(u);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all guides based on the specific type
        /// </summary>
        /// <param name="type"></param>
        public void ClearGuides(GuideType type)
        {
            if (_guides != null)
            {
                // Matches on any shared flag, unlike GetAxesFromGuides, which needs every flag of
                // the guide to be within type; each Remove also clears the guide from the side
                // list through the collection handler.
                List<GuideUnit> guides = _guides.Where(v => (v.GuideType & type) > 0).ToList(); //sub list of guides with specific type
                foreach (GuideUnit g in guides)
                {
                    _guides.Remove(g);
                }
                guides.Clear();
            }
        }

        /// <summary>
        /// A reset with clear guides
        /// </summary>
        public void ClearAndResetGuides()
        {
            // The side list is emptied first, then every guide sharing a flag with GuideType.ALL
            // is removed from the main collection.
            if (_guides_on_entity_piece != null)
            {
                _guides_on_entity_piece.Clear();
            }
            ClearGuides(GuideType.ALL);
        }

        /// <summary>
        /// Traverses the shapes of the guides collection and pulls out the axes and their references
        /// </summary>
        public Dictionary<Line, GuideUnit> GetAxesFromGuides(GuideType type = GuideType.ALL)
        {
            var axes_guide = new Dictionary<Line, GuideUnit>();
            EntityList shapes = new EntityList();
            if (_guides != null)
            {
                foreach (GuideUnit g in _guides)
                {
                    // A guide counts only when all its flags are contained in type and it is not a
                    // vertex guide.
                    if (type.HasFlag(g.GuideType) && !g.GuideType.HasFlag(GuideType.VERTEX))
                    {
                        // All guides write into one shared list, so the shapes from index
                        // shapeCount onward are the ones this guide added and are mapped back to
                        // it.
                        int shapeCount = shapes.Count;
                        g.OnList(shapes);
                        for (int i = shapeCount; i < shapes.Count; i++)
                        {
                            axes_guide.Add(shapes[i] as Line, g);
                        }
                    }
                }
            }
            return axes_guide;
        }

        /// <summary>
        /// Traverses the shapes of the guide collection and pulls out the points and their references
        /// </summary>
        public Dictionary<devDept.Eyeshot.Entities.Point, GuideUnit> GetPointsFromGuides(GuideType type = GuideType.ALL)
        {
            var axes_guide = new Dictionary<devDept.Eyeshot.Entities.Point, GuideUnit>();
            EntityList shapes = new EntityList();
            if (_guides != null)
            {
                foreach (GuideUnit g in _guides)
                {
                    // Same scheme as GetAxesFromGuides but keeps only vertex guides, mapping their
                    // Point shapes.
                    if (type.HasFlag(g.GuideType) && g.GuideType.HasFlag(GuideType.VERTEX))
                    {
                        int shapeCount = shapes.Count;
                        g.OnList(shapes);
                        for (int i = shapeCount; i < shapes.Count; i++)
                        {
                            axes_guide.Add(shapes[i] as devDept.Eyeshot.Entities.Point, g);
                        }
                    }
                }
            }
            return axes_guide;
        }

        /// <summary>
        /// Event handler for updating the view element that the guide is attached to
        /// </summary>
        public event PropertyChangedExtendedEventHandler UpdateCameraToViewPlane;

        /// <summary>
        /// Invokes a signal that the camera should be updated in the view element it is attached to
        /// </summary>
        public void UpdateCamera()
        {
            // Raised with null event arguments; listeners move the camera to the view plane.
            UpdateCameraToViewPlane?.Invoke(this, null);
        }

        /// <summary>
        /// Tries to find an existing guide given the input and given the type
        /// </summary>
        /// <param name="input"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public GuideUnit FindExistingGuidePiece(EntityPiece input, Type type = null)
        {
            GuideUnit gu = null;

            //First try to find existing guide through guides with attached pieces
            if (_guides_on_entity_piece != null && input != null)
            {
                foreach (var guide in _guides_on_entity_piece)
                {
                    // Returns the first side-list guide whose attached piece equals input under
                    // ==, or null when none matches or input is null.
                    if (guide.AttachedPiece != null && guide.AttachedPiece == input)
                    {
                        gu = guide;
                        break;
                    }
                }
            }

            return gu;
        }

      
        private void on_guide_collection_changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;

                // Only Remove prunes the side list; a Reset change leaves it as it is.
                case NotifyCollectionChangedAction.Remove:
                    foreach (GuideUnit u in e.OldItems)
                    {
                        if (u.AttachedPiece != null)
                        {
                            if (_guides_on_entity_piece.Contains(u))
                                _guides_on_entity_piece.Remove(u);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }
        }

        public event PropertyChangedExtendedEventHandler PropertyChangedExtended;
        #endregion
    }
}
