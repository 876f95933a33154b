/*
 * Shared base for repair operation nodes in the geometry graph. The constructor stores the
 * settings, the entities to fix and an optional background worker, and can link each entity's node
 * as a parent. perform first clears existing children through RunOnGUIIfPossible, then calls the
 * subclass's doFix and stores its result on the worker. Through the same helper it then adds a
 * derived child for each entity with new fixed geometry, or unlinks the original node otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public abstract class GeometryRepairOperationNodeBase : OperationNode
    {
        public GeometryRepairOperationNodeBase(string uid, string name,
            GeometrySettings geomSettings, IList<EntityToFix> toFix, bool addParents,
            CAD3DGraph graph, RFCBackgroundWorker bw) : base(uid, name, graph)
        {
            GeomSettings = geomSettings;
            _bw = bw;

            // An empty list is treated like null, so ToFix stays null and the parent loop below
            // and the child loop in perform see nothing.
            if (toFix != null && toFix.Any()) ToFix = toFix;

            if (addParents && ToFix != null)
                foreach (var ent in ToFix)
                {
                    // The cast expects each entity's ID to resolve to a GeometryNode already
                    // present in GeomGraph.
                    var node = (GeometryNode)GeomGraph.getNodeFromID(ent.ID);
                    addParent(node);
                }
        }

        #region members

        public GeometrySettings GeomSettings { get; private set; }
        public IList<EntityToFix> ToFix { get; private set; }

        #endregion

        protected RFCBackgroundWorker _bw;

        #region OperationNode implementation

        public override bool perform()
        {
            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                // removing existing children
                clearChildren();
            }, _bw);

            // doFix runs between the two GUI-side graph updates, so old children are gone before
            // repair starts and new ones appear only after it returns.
            var fixSuccess = doFix();

            // Without a worker the success flag is only returned, not stored.
            if (_bw != null)
                _bw.Result = fixSuccess;

            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                // ToFix may be null when nothing was given to fix, in which case no children are added.
                foreach (var rep in ToFix ?? Enumerable.Empty<EntityToFix>())
                {
                    var node = (GeometryNode)GeomGraph.getNodeFromID(rep.ID);
                    if (isNewFixedGeometryAvailable(rep))
                    {
                        // The derived node takes its ID, name and entity from the repair result
                        // and this operation as its parent, then copies role and properties from
                        // the original node.
                        GeometryNode newGeom = new DerivedGeometryNode(rep.FixedID, rep.FixedName, null, rep.FixedEntity,
                            this, GeomGraph);
                        newGeom.Role = node.Role;
                        newGeom.ApplyProperties(node);
                        addChild(newGeom);
                    }
                    else
                    {
                        // With no new geometry, the link between this operation and the original
                        // node is removed in both directions.
                        removeParent(node);
                        node.removeChild(this);
                    }
                }
            }, _bw);

            return fixSuccess;
        }

        #endregion

        /// <summary>
        /// Fixed geometry counts as new only when FixedID and FixedName are both set and no node
        /// with FixedID is already in the graph; a null entity gives false.
        /// </summary>
        public bool isNewFixedGeometryAvailable(EntityToFix ent)
        {
            var hasGeom = false;
            if (ent != null)
                hasGeom = ent.FixedID != null && ent.FixedName != null && !GeomGraph.hasNode(ent.FixedID);

            return hasGeom;
        }

        /// <summary>
        /// Subclasses run the actual repair on ToFix and report success; perform calls this once
        /// per run.
        /// </summary>
        protected abstract bool doFix();
    }
}
