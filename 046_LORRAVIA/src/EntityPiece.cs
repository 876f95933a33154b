/*
 * Wraps one face, edge or vertex of a geometry node as a selectable display entity, identified by
 * the node's UID, an EntityLevel and a RefID. The Eyeshot entity is either given at construction
 * or fetched lazily from Node.Sub according to the level, and either way it gets this piece as its
 * EntityData. Equality and the cached hash both rest on the same UID, level and RefID triple, so
 * pieces built separately for the same sub-element match in dictionaries and sets. Centre, normal
 * and adjacency queries also go through Node.Sub, and selection changes are reported to the node's
 * graph display control.
 */
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class EntityPiece : IViewIndependentEntityWrapper, ISelectableEntityModel, ISelectableModel,
        IEntityContainer, IProxy<ISelectableModel>, IGeometryModel, IEquatable<IViewIndependentEntityWrapper>,
        IEquatable<EntityPiece>
    {
        private IGraphGeometryNode _graphGeometryNode;
        private devDept.Eyeshot.Entities.Entity _entity;
        private List<devDept.Eyeshot.Entities.Entity> _entities;

        /// <summary>
        /// Index of the face, edge or vertex within the node's sub-geometry; it is -1 when the
        /// optional constructor argument is left out.
        /// </summary>
        public int RefID { get; private set; } = -1;

        /// <summary>
        /// Cache for GetHashCode, where -1 means not yet computed, so a hash that really is -1 (as
        /// for a node without a UID) is recomputed on every call.
        /// </summary>
        private int _hash_code = -1;

        /// <summary>
        /// Contrutor based on Face
        /// </summary>
        /// <param name="node"></param>
        /// <param name="piece"></param>
        /// <param name="level"></param>
        public EntityPiece(IGraphGeometryNode node, devDept.Eyeshot.Entities.Entity piece,
            EntityLevel level, int id = -1)
            : this(node, level, id)
        {
            // With a null piece the entity stays unset, and the Entity getter fetches it later
            // from Node.Sub.
            if (piece != null)
            {
                _entity = piece;
                _entity.Regen(0);
                // Code that holds only the Eyeshot entity can reach this piece through EntityData.
                _entity.EntityData = this;
            }
        }

        /// <summary>
        /// Node, EntityLevel and RefID have private setters and are assigned only here, so the
        /// cached hash stays consistent with the values that equality compares.
        /// </summary>
        public EntityPiece(IGraphGeometryNode node, EntityLevel level, int id)
        {
            Node = node;
            EntityLevel = level;
            RefID = id;
        }

        public EntityLevel EntityLevel { get; private set; }


        #region A hashing & equality protocol

        /// <summary>
        /// Two pieces are equal only when both node UIDs are non-empty and match and the RefID and
        /// level are the same; a level other than FACE, EDGE or VERTEX never compares equal.
        /// </summary>
        public bool Equals(EntityPiece pc)
        {
            if (pc == null)
            {
                return false;
            }

            switch (EntityLevel)
            {
                case EntityLevel.FACE:
                    return same_f(pc);
                case EntityLevel.EDGE:
                    return same_e(pc);
                case EntityLevel.VERTEX:
                    return same_v(pc);
                default:
                    return false;
            }
        }

        public bool Equals(IViewIndependentEntityWrapper input)
        {
            return Equals(input as EntityPiece);
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as EntityPiece);
        }

        /// <summary>
        /// The null tests cast to object so they do not call this operator again and recurse.
        /// </summary>
        public static bool operator ==(EntityPiece pc0, EntityPiece pc1)
        {
            if ((object)pc0 == null)
            {
                return (object)pc1 == null;
            }

            return pc0.Equals(pc1);
        }

        public static bool operator !=(EntityPiece pc0, EntityPiece pc1)
        {
            return !(pc0 == pc1);
        }

        /// <summary>
        /// Hashes the same UID, level and RefID that same() compares, so equal pieces get equal
        /// hashes; without a UID every piece hashes to -1.
        /// </summary>
        private int get_hashcode()
        {
            if (string.IsNullOrEmpty(Node?.UID))
            {
                return -1;
            }

            return new Tuple<string, EntityLevel, int>(Node.UID, EntityLevel, RefID).GetHashCode();
        }

        public override int GetHashCode()
        {
            if (_hash_code == -1)
            {
                _hash_code = get_hashcode();
            }

            return _hash_code;
        }

        #endregion

        public IGraphGeometryNode Node
        {
            get { return _graphGeometryNode; }
            private set { _graphGeometryNode = value; }
        }

        /// <summary>
        /// This is a direct cast, so it throws InvalidCastException when Node is another
        /// IGraphGeometryNode type and yields null when Node is null.
        /// </summary>
        public GeometryNode ViewIndependentNode => (GeometryNode)_graphGeometryNode;

        #region is same

        /// <summary>
        /// Used to determine if two entity representitives are identical
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        protected bool same(EntityPiece pc)
        {
            // The checks run in order: the other piece needs a UID, then this piece needs a UID,
            // then UID, RefID and level must all match; any failure falls through to false.
            if (!string.IsNullOrEmpty(pc?.Node?.UID))
            {
                if (!(string.IsNullOrEmpty(Node?.UID)))
                {
                    if (Node.UID.Equals(pc.Node.UID))
                    {
                        if (RefID == pc.RefID)
                        {
                            return (EntityLevel == pc.EntityLevel);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used Determine if Two Face Representatives are the same
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        protected bool same_f(EntityPiece pc)
        {
            return same(pc) && EntityLevel == EntityLevel.FACE;
        }

        /// <summary>
        /// Used Determine if Two Edge Representatives are the same
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        protected bool same_e(EntityPiece pc)
        {
            return same(pc) && EntityLevel == EntityLevel.EDGE;
        }

        /// <summary>
        /// Used Determine if Two Vertex Representatives are the same
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        protected bool same_v(EntityPiece pc)
        {
            return same(pc) && EntityLevel == EntityLevel.VERTEX;
        }

        #endregion


        /// <summary>
        /// Only RefID is passed to Node.Sub, whatever the level, and the call throws if Node is
        /// null.
        /// </summary>
        public Tuple<List<IndexTriangle>, IList<Point3D>> GetUnfilteredFace()
        {
            return Node.Sub.GetUnfilteredFaceEntity(RefID);
        }

        public devDept.Eyeshot.Entities.Entity Entity
        {
            get
            {
                // The entity is fetched once and cached; if Node.Sub is missing or returns null,
                // null is returned and the fetch is tried again on the next read.
                if (_entity == null)
                {
                    if (Node?.Sub != null)
                    {
                        switch (EntityLevel)
                        {
                            case EntityLevel.FACE:
                                _entity = Node.Sub.GetFaceEntity(RefID);
                                break;
                            case EntityLevel.EDGE:
                                _entity = Node.Sub.GetEdgeLinearPath(RefID);
                                break;
                            case EntityLevel.VERTEX:
                                _entity = Node.Sub.GetVertEntity(RefID);
                                break;
                        }

                        if (_entity != null)
                        {
                            _entity.EntityData = this;
                        }
                    }
                }

                return _entity;
            }
        }

        public IReadOnlyList<devDept.Eyeshot.Entities.Entity> Entities
        {
            get
            {
                // Built on first read as a one-item list holding whatever Entity returned then,
                // null included, and never rebuilt afterwards.
                if (_entities == null)
                {
                    _entities = new List<devDept.Eyeshot.Entities.Entity>(1)
                    {
                        Entity
                    };
                }

                return _entities;
            }
        }


        /// <summary>
        /// The add and remove accessors do nothing, so handlers are never stored or called; the
        /// same holds for every other event in this class.
        /// </summary>
        public event NotifyCollectionChangedEventHandler GeometryListChangedEvent
        {
            add { return; }
            remove { return; }
        }

        public event ValueChangedEventHandler<Vector3D> OffsetChangedEvent
        {
            add { return; }
            remove { return; }
        }

        /// <summary>
        /// Faces and edges give the average of their vertex positions, and vertices give the
        /// point's position; the origin is returned when no vertices are found or the level matches
        /// no case. For a face meshed to (0,0,0), (2,0,0) and (0,2,0), the sum (2,2,0) divided by 3
        /// gives (0.667, 0.667, 0). A repeated vertex is counted each time it appears.
        /// </summary>
        public Point3D Center
        {
            get
            {
                Point3D center = Point3D.Origin;
                switch (EntityLevel)
                {
                    case EntityLevel.FACE:
                    {
                        var mesh = Geometer.ConvertToMesh(Entity);
                        // A null or empty mesh is skipped so the division by the vertex count
                        // never divides by zero.
                        if (mesh != null && mesh.Vertices.Length != 0)
                        {
                            foreach (var vertex in mesh.Vertices)
                            {
                                center += vertex;
                            }

                            center /= mesh.Vertices.Length;
                        }

                        break;
                    }
                    case EntityLevel.EDGE:
                    {
                        // An edge whose entity is not a LinearPath leaves the centre at the
                        // origin.
                        var path = Entity as devDept.Eyeshot.Entities.LinearPath;
                        if (path != null && path.Vertices.Length != 0)
                        {
                            foreach (var vertex in path.Vertices)
                            {
                                center += vertex;
                            }

                            center /= path.Vertices.Length;
                        }

                        break;
                    }
                    case EntityLevel.VERTEX:
                    {
                        if (Entity is devDept.Eyeshot.Entities.Point)
                        {
                            // The position is cloned, so a caller changing the returned point does
                            // not move the entity.
                            center = ((Entity as devDept.Eyeshot.Entities.Point).Position).Clone() as Point3D;
                        }

                        break;
                    }
                }


                return center;
            }
        }

        #region Main_ISELECTION_IMPLEMENTATION

        private bool _isHighlighted;

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value != _isHighlighted)
                {
                    _isHighlighted = value;
                }
            }
        }

        public event ValueChangedEventHandler<bool> IsHighlightedChangedEvent
        {
            add { return; }
            remove { return; }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { setIsSelected(value, selectionChangedContext: this); }
        }

        /// <summary>
        /// Reports to the graph display control only when the value actually changes, passing the
        /// context on in the event args; the IsSelected setter uses this piece as the context. This
        /// needs Node to be a GeometryNode with a graph and display control.
        /// </summary>
        public void setIsSelected(bool value, object selectionChangedContext)
        {
            if (value != _isSelected)
            {
                _isSelected = value;
                ViewIndependentNode.GeomGraph.GeometryDisplayControl.reportSelectionEvent(new SelectionStateChangedEventArgs(this, selectionChangedContext));
            }
        }

        public event ValueChangedEventHandler<bool> IsSelectedChangedEvent
        {
            add { return; }
            remove { return; }
        }

        public ISelectableModel ProxiedSubject => this;

        #endregion

        /// <summary>
        /// Without a plane the centre is returned as computed; with one, it is projected with
        /// two_dimensional set to false.
        /// </summary>
        public Point3D ProjectCentreOnPlane(Plane plane = null)
        {
            var center = Center;
            if (plane != null)
            {
                center = EntityOperators.Guide.ProjectedPoint3D(plane, center, two_dimensional: false);
            }

            return center;
        }

        private const int _roundoff_decimals = 6;

        /// <summary>
        /// Returns null when Node.Sub is missing or the level matches no case; fids is passed on
        /// only for edge and vertex normals.
        /// </summary>
        public Vector3D GetNormal(Plane plane = null, HashSet<int> fids = null)
        {
            if (Node?.Sub == null)
            {
                return null;
            }

            Vector3D normal = null;
            switch (EntityLevel)
            {
                case EntityLevel.FACE:
                    normal = Node.Sub.GetFaceNormal(RefID);
                    break;
                case EntityLevel.EDGE:
                    normal = Node.Sub.GetEdgeNormal(RefID, fids);
                    break;
                case EntityLevel.VERTEX:
                    normal = Node.Sub.GetVertexNormal(RefID, fids);
                    break;
            }

            if (plane != null)
            {
                // The normal's tip and the origin are projected into the plane and subtracted, so
                // the plane's offset drops out; if the difference is zero, the normal was
                // perpendicular to the plane and is kept unchanged.
                var planarPoint = plane.PointAt(plane.Project(normal.AsPoint)) - plane.PointAt(plane.Project(Point3D.Origin));
                if (!CustomVector.AreTheSame(planarPoint, Point3D.Origin))
                {
                    normal = new Vector3D(planarPoint.X, planarPoint.Y, planarPoint.Z);
                    normal.Normalize();
                }
            }

            // Rounding builds a new vector to six decimals: (0.70710678, 0, 0.70710678) becomes
            // (0.707107, 0, 0.707107), so normals that differ only beyond the sixth decimal come
            // out equal. The result may no longer be exactly unit length.
            if (normal != null)
            {
                normal = new Vector3D(Math.Round(normal.X, _roundoff_decimals),
                    Math.Round(normal.Y, _roundoff_decimals), Math.Round(normal.Z, _roundoff_decimals));
            }

            return normal;
        }

        /// <summary>
        /// These adjacency queries pass this piece to Sub through ViewIndependentNode. They return
        /// null when Node or Sub is null and throw when Node is not a GeometryNode.
        /// </summary>
        public List<EntityPiece> GetEdgesOnFace()
        {
            return ViewIndependentNode?.Sub?.GetEdgesOnFace(this);
        }

        public List<EntityPiece> GetVerticesOnFace()
        {
            return ViewIndependentNode?.Sub?.GetVerticesOnFace(this);
        }

        public List<EntityPiece> GetVerticesOnEdge()
        {
            return ViewIndependentNode?.Sub?.GetVerticesOnEdge(this);
        }
    }
}
