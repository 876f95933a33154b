using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// 
    /// Notes: We don't actually perform any operations here, simply composing operations in the subnodes.
    /// </summary>
    /// <seealso cref="RFC.PropertyApplicatorNode" />
    public class LinerBCOperationNode : PropertyApplicatorNode
    {
        private bool raisingType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinerBCOperationNode"/> class.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="name">The name.</param>
        /// <param name="geometryNodes">The geometry nodes.</param>
        /// <param name="subEntities">The sub-entities.</param>
        /// <param name="appliedProperty">The applied property.</param>
        /// <param name="duration">The boundary application duration.</param>
        /// <param name="graph">The graph.</param>
        public LinerBCOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration,
            CAD3DGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "LinerBCOperationNode";
            // The applied property is subscribed to once, at construction; a property assigned
            // later is not subscribed to here.
            this.AppliedProperty.PropertyChanged += AppliedProperty_PropertyChanged;
            this.PropertyChanged += LinerBCOperationNode_PropertyChanged;
        }

        /// <summary>
        /// Gets the RS3  graph.
        /// </summary>
        public CAD3DGraph RS3Graph
        {
            get
            {
                return this.GeomGraph;
            }
        }

        /// <summary>
        /// Linear BCs operation propert changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void LinerBCOperationNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;
            if (propName == "type" && !raisingType)
            {
                // A "type" change on this node is raised again so bindings listening for "type"
                // pick it up.
                raisingType = true;
                try
                {
                    RaisePropertyChanged("type");
                }
                finally
                {
                    raisingType = false;
                }
            }
            if (e.PropertyName == "AppliedProperties")
            {
                ValidateDuration();
            }
            if (e.PropertyName == "AppliedProperty")
            {
                ValidateDuration();
            }
        }

        /// <summary>
        /// Applieds the property applied property.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void AppliedProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Validates the duration.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateDuration()
        {
            bool validForBase = base.ValidateDuration();
            if (!validForBase)
            {
                return false;
            }

            BoundaryApplicationDuration propDuration = new BoundaryApplicationDuration(Duration);
            // The duration is replaced with a new copy, so listeners see a new object assigned,
            // not one changed in place.
            Duration = propDuration;

            return true;
        }

        /// <summary>
        /// Performs this instance.
        /// </summary>
        /// <returns></returns>
        public override bool perform()
        {
            // Child nodes are rebuilt from scratch on each perform, so nodes from earlier runs are
            // removed.
            clearChildren();
            foreach (var applied in AppliedGeometry)
            {
                string uid = Guid.NewGuid().ToString();
                string unspacedType = AppliedProperty.Name + " " + EntityLevelNamer.getName(applied.Item2);
                // Names are made unique across the graph, keyed by the new uid.
                string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, unspacedType);
                LinerBCGeometryNode node = new LinerBCGeometryNode(uid, name, this, applied, false);
                addChild(node);
            }

            return ValidateDuration();
        }
    }
}
