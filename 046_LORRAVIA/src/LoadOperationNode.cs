/*
 * Graph node that applies a load condition to geometry. perform rebuilds its children, one
 * LoadGeometryNode for each applied geometry piece. It also stores the load's largest magnitude in
 * the graph's Magnitudes table under this node's UID and then asks the graph to recompute scale
 * factors. The constructor keeps the optional imprint operand, imprint nodes and wizard parameters
 * as public state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    public class LoadOperationNode : PropertyApplicatorNode, IBCApplicationProvider
    {
        public const string NodeFileLabel = "LoadOperationNode";

        #region overrides

        public BCApplicationWizardParameters bc_application_parameters
        { get; set; }

        //Feature imprint fields
        public GeometryNode imprint_operand;
        public List<GeometryNode> imprint_nodes;

        public LoadOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph,
            GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            // Every instance is tagged with the same NodeFileLabel constant.
            this.FileLabel = NodeFileLabel;
            this.imprint_operand = imprint_operand_;
            this.imprint_nodes = imprint_nodes_;
            this.bc_application_parameters = params_;
        }

        public override bool perform()
        {
            // Children are cleared first, so a repeated perform leaves one child per current
            // geometry piece instead of adding to the old ones.
            this.clearChildren();

            // Expects AppliedProperty to be a LoadConditions; ponded water records a magnitude of
            // 0, every other type its greatestMagnitude(true).
            LoadConditions loadCondition = this.AppliedProperty as LoadConditions;

            //Record Information In App
            double highestMagnitude = loadCondition.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER ? 
                 0 : loadCondition.greatestMagnitude(true);

            this.GeomGraph.Magnitudes[this.UID] = highestMagnitude;

            foreach (Tuple<Entity, EntityLevel, List<int>> piece in this.AppliedGeometry)
            {
                // Each child gets a fresh GUID as its UID but shares the property's name, so names
                // repeat across children.
                string uid = System.Guid.NewGuid().ToString();
                string loadName = AppliedProperty.Name;

                LoadGeometryNode loadNode = new LoadGeometryNode(uid, loadName, this, piece, loadCondition, true);

                this.addChild(loadNode);
            }

            // Runs after every child exists and this node's magnitude entry is stored; perform
            // returns true on every path that reaches the end.
            GeomGraph.computeScaleFactors(true);

            return true;
        }

        #endregion

    }
}
