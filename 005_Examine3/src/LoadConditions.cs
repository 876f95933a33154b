/*
 * Describes a load whose magnitude, orientation and per-stage factors are saved to and loaded from
 * XML, and a graph operation node that applies such a load to geometry. Every constructor
 * subscribes the load to the project's stage-collection preview event, so each stage-list change
 * produces an undoable action that keeps the stage factors in step. The operation node stores the
 * load's greatest magnitude in the graph under its UID, adds one child node for each piece of
 * applied geometry, and then recomputes the graph's scale factors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace Examine3
{
    public class Examine3LoadConditions : LoadConditions, IStageFactorContainer<LoadStageFactors>
    {
        #region overrides

        /// <summary>
        /// Only a uniform load type gets stage factoring, through getConstantMagnitude; every other
        /// type returns the plain uniform magnitude, so location and ref_location are not used
        /// here.
        /// </summary>
        public override double Magnitude(Stage s = null, Point3D location = null, Point3D ref_location = null)
        {
            if (LoadTypeIndex == LoadType.UNIFORM)
                return getConstantMagnitude(s);
            else
                return UniformLoad.Magnitude;
        }

        public Examine3LoadConditions(
            IStagedProject project,
            string name,
            LoadAttachmentType attachment)
            : base(project, name, attachment)
        {
            // The subscription is made in every constructor, so each instance answers stage-list
            // changes for its own stage factors.
            StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
        }

        public Examine3LoadConditions(IStagedProject project) : base(project)
        {
            StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
        }

        public Examine3LoadConditions(LoadConditions other, IStagedProject project) : base(other, project)
        {
            // A copy gets its own stage-change subscription, also within the same project, as
            // the source's subscription only keeps the source's stage factors in step.
            if (other != null)
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
        }

        /// <summary>
        /// Reads the backing field directly, while writes go through the base setter, which may do
        /// more than store the value.
        /// </summary>
        public override bool FlipOrientation
        {
            get => _flipOrientation;
            set => base.FlipOrientation = value;
        }

        #endregion

        /// <summary>
        /// Multiplies the uniform magnitude by the stage's magnitude factor only when
        /// ApplyStageFactors is set; for example, a magnitude of 10 with a factor of 0.5 gives 5,
        /// and with factors switched off it stays 10.
        /// </summary>
        public double getConstantMagnitude(Stage s)
        {
            double mag = UniformLoad.Magnitude;

            if (ApplyStageFactors)
                mag *= StageFactors[s].MagnitudeFactor;

            return mag;
        }

        public override double greatestMagnitude(bool stagefactors = true)
        {
            return base.greatestMagnitude(stagefactors);
        }

        /// <summary>
        /// Has no body and does not call the base, so the base handling of this event is not run
        /// for this type.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            
        }

        /// <summary>
        /// Handler for the preview event subscribed in the constructors; the returned action
        /// carries this load and the change arguments.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<LoadStageFactors>(this, args);
        }

        #region xml

        public override XObjectElement toXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            // The base writes its part first, and the fields below are added to the same element.
            base.toXML(xLoadData, xDoc);

            xLoadData.Item("LoadTypeIndex", _loadTypeIndex);
            xLoadData.Item("LoadAttachmentType", _loadAttachment);

            xLoadData.Add(UniformLoad.toXML(new XObjectElement("UniformLoad", UniformLoad.GetType()), xDoc));
            xLoadData.Add(NonUniformLoad.toXML(new XObjectElement("NonUniformLoad", NonUniformLoad.GetType()), xDoc));
            xLoadData.Add(ElevationLoad.toXML(new XObjectElement("ElevationLoad", ElevationLoad.GetType()), xDoc));

            xLoadData.Item("OrientationType", _orientationType);
            xLoadData.Item("FlipOrientation", _flipOrientation);
            xLoadData.Item("VectorX", VectorX);
            xLoadData.Item("VectorY", VectorY);
            xLoadData.Item("VectorZ", VectorZ);
            xLoadData.Item("Trend", Trend);
            xLoadData.Item("Plunge", Plunge);

            xLoadData.Item("ApplyStageFactors", ApplyStageFactors);

            // The count is written as its own item, apart from the LoadStageFactor children that
            // hold the factors.
            xLoadData.Item("LoadStageFactorsCount", StageFactors.Count);

            var xStageFactors = new XObjectElement("LoadStageFactors", typeof(Dictionary<Stage, LoadStageFactors>));

            // The factors are written without their dictionary keys; each LoadStageFactors is
            // expected to carry its own Stage, which fromXML uses as the key.
            foreach (var factors in StageFactors.Values)
            {
                xStageFactors.Add(factors.toXML(new XObjectElement("LoadStageFactor", factors.GetType()), xDoc));
            }

            xLoadData.Add(xStageFactors);

            return xLoadData;
        }

        public override void fromXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);

            // Every read passes the field's current value as its second argument, the same pattern
            // toXML's keys follow.
            _loadTypeIndex = xLoadData.Item("LoadTypeIndex", _loadTypeIndex);
            _loadAttachment = xLoadData.Item("LoadAttachmentType", _loadAttachment);

            UniformLoad.fromXML(xLoadData.ObjectElement("UniformLoad"), xDoc);
            NonUniformLoad.fromXML(xLoadData.ObjectElement("NonUniformLoad"), xDoc);
            ElevationLoad.fromXML(xLoadData.ObjectElement("ElevationLoad"), xDoc);

            _orientationType = xLoadData.Item("OrientationType", _orientationType);
            _flipOrientation = xLoadData.Item("FlipOrientation", _flipOrientation);
            _vectorX = xLoadData.Item("VectorX", _vectorX);
            _vectorY = xLoadData.Item("VectorY", _vectorY);
            _vectorZ = xLoadData.Item("VectorZ", _vectorZ);
            _trend = xLoadData.Item("Trend", _trend);
            _plunge = xLoadData.Item("Plunge", _plunge);

            _applyStageFactors = xLoadData.Item("ApplyStageFactors", _applyStageFactors);

            // The dictionary is emptied before reading, so factors for stages missing from the XML
            // do not survive a load.
            StageFactors.Clear();

            xLoadData.Item("LoadStageFactorsCount", 0);

            var xStageFactors = xLoadData.ObjectElement("LoadStageFactors");

            if (xStageFactors != null)
            {
                foreach (var element in xStageFactors.ObjectElements())
                {
                    var factor = new LoadStageFactors();

                    factor.fromXML(element, xDoc);

                    // Keyed by the Stage that the factor read from its own element.
                    StageFactors.Add(factor.Stage, factor);
                }
            }
        }
        #endregion
        /// <summary>
        /// Explicit interface member that hands out the same StageFactors dictionary the class
        /// uses.
        /// </summary>
        StageDictionary<LoadStageFactors> IStageFactorContainer<LoadStageFactors>.StageFactors => StageFactors;

    }
    public class Examine3LoadOperationNode : LoadOperationNode
    {
        /// <summary>
        /// Imprint data and wizard parameters are stored as given, may be null, and are not used in
        /// perform.
        /// </summary>
        public GeometryNode imprint_operand;

        public List<GeometryNode> imprint_nodes;

        public BCApplicationWizardParameters bc_application_parameters;

        public Examine3LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            Examine3LoadConditions appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            this.imprint_operand = imprint_operand_;
            this.imprint_nodes = imprint_nodes_;
            this.bc_application_parameters = params_;
            // Holds the load with its derived type, next to the base's AppliedProperty.
            this.AppliedLoadProperty = appliedProperty;
        }

        public Examine3LoadConditions AppliedLoadProperty
        {
            get;
            protected set;
        }

        public override bool perform()
        {
            // Clearing first means repeated calls do not pile up children from earlier runs.
            clearChildren();
            Examine3LoadConditions load = AppliedLoadProperty;

            // The magnitude is stored under this node's UID before computeScaleFactors runs, and
            // it includes stage factors because the default argument is true.
            GeomGraph.Magnitudes[UID] = load.greatestMagnitude();

            foreach(var tup_ in this.AppliedGeometry)
            {
                // Each child gets a fresh GUID as its id and the applied property's name, and it
                // is linked back to this node and to the load.
                LoadGeometryNode geom_node = new LoadGeometryNode(Guid.NewGuid().ToString(), this.AppliedProperty.Name, this, tup_, load, true);
                addChild(geom_node);
            }
            
            GeomGraph.computeScaleFactors(true);
            return true;
        }
    }
}
