/*
 * Abstract base for views of query nodes. It keeps their entities fully opaque and picks the stage
 * either from the project view context or from a locally set stage. It also turns node events into
 * calls to abstract value and colour methods that subclasses implement. The constructor forces
 * alpha to 255, invalidates values and copies geometry before subscribing to the node's
 * GeometryUpdated, ForceCompute and PropertyChangedExtended events. The graphable members supply
 * default IDs, labels and sample generation; subclasses provide the type name and the local
 * evaluation context.
 */
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System;
using devDept.Geometry;
using System.Linq;
using System.Drawing;

namespace LORRAVIA
{
    public abstract class QueryNodeView : GeometryNodeView
    {
        /// <summary>
        /// When true, the stage comes from ProjectViewContext.CurrentStage and the node's material
        /// is removed on disconnect; disposeGraphableData resets it to true.
        /// </summary>
        protected bool _useProjectViewContext = true;
        /// <summary>
        /// Indexed by material; this class never allocates it, so a subclass must do so before
        /// setLocalDataType or getLocalDataType is called.
        /// </summary>
        protected ulong[] _localDataTypes;
        private Stage _localStage;
        private SRFValue _localSRF;
        protected Stage getStageToUse()
        {
            Stage activeStage = null;
            if (_useProjectViewContext)
            {
                activeStage = ProjectViewContext.CurrentStage;
            }
            else
            {
                activeStage = LocalStage;
            }

            return activeStage;
        }

        /// <summary>
        /// Wraps the single entity in a list; a null entity becomes one null element, which the
        /// colour loop skips.
        /// </summary>
        public QueryNodeView(QueryNode geometry, CADProjectViewContext context, ILabelFactory labelFactory, Entity viewedGeometry, bool selectComponentsAsUnit = true)
            : this(geometry, context, labelFactory, new List<Entity>() { viewedGeometry }, selectComponentsAsUnit)
        {
        }

        public QueryNodeView(QueryNode geometry, CADProjectViewContext context, ILabelFactory labelFactory, IEnumerable<Entity> viewedGeometryList, bool selectComponentsAsUnit = true)
            : base(geometry, context, context, labelFactory, viewedGeometryList, selectComponentsAsUnit)
        {
            if (viewedGeometryList != null)
            {
                foreach (Entity ent in viewedGeometryList)
                {
                    if (ent != null)
                    {
                        // Keeps the entity's RGB and sets alpha to 255, so query geometry starts
                        // out opaque.
                        ent.Color = Color.FromArgb(255, ent.Color.R, ent.Color.G, ent.Color.B);
                    }
                }
            }
            // These abstract calls run from the base constructor, so subclass overrides execute
            // before the subclass constructor body has run.
            InvalidateValues();
            copyGeometryFromNode();

            geometry.GeometryUpdated += OnGeometryUpdated;
            geometry.ForceCompute += OnForceCompute;
            geometry.PropertyChangedExtended += OnQueryNodeInvalidateValues;
        }

        #region type checking

        public QueryNode QueryNode
        {
            get
            {
                // GeometryNode is set from the QueryNode passed to the constructor, so this cast
                // matches it.
                return (QueryNode)GeometryNode;
            }
        }
        #endregion // type checking

        #region transparency

        public override double Transparency
        {
            get
            {
                // Always reports 0.0. The setter ignores the assigned value and only resets the
                // entity's alpha to 255.
                return 0.0;
            }
            set
            {
                if (ViewedGeometry?.Entity != null)
                {
                    ViewedGeometry.Entity.Color = Color.FromArgb(255, ViewedGeometry.Entity.Color.R,
                        ViewedGeometry.Entity.Color.G, ViewedGeometry.Entity.Color.B);
                }
            }
        }

        #endregion // transparency

        #region project view context

        public CADProjectViewContext ProjectViewContext => (CADProjectViewContext)StageContext;

        #endregion // project view context

        #region current stage stuff

        /// <summary>
        /// Returns true only when the slot changes; if slot 0 holds 5, setting 5 returns false and
        /// setting 7 returns true.
        /// </summary>
        protected bool setLocalDataType(int mat, ulong dt)
        {
            bool updated = false;
            if (_localDataTypes[mat] != dt)
            {
                _localDataTypes[mat] = dt;
                updated = true;
            }
            return updated;
        }

        protected ulong getLocalDataType(int mat)
        {
            return _localDataTypes[mat];
        }

        protected Stage LocalStage
        {
            get
            {
                return _localStage;
            }
            set
            {
                // Raises the change notification, with old and new values, only when the value
                // actually differs.
                if (_localStage != value)
                {
                    Stage oldValue = _localStage;
                    _localStage = value;
                    RaisePropertyChanged("LocalStage", oldValue, value);
                }
            }
        }
        protected SRFValue LocalSRF
        {
            get
            {
                return _localSRF;
            }
            set
            {
                // Like LocalStage, notifies only on a real change and passes both the old and new
                // values.
                if (_localSRF != value)
                {
                    SRFValue oldValue = _localSRF;
                    _localSRF = value;
                    RaisePropertyChanged("LocalSRF", oldValue, value);
                }
            }
        }

        #endregion // current stage stuff

        #region graphable data

        // virtual methods to ignore when inherting from QueryNodeView if you don't need to change the default implementations
        public virtual string getGraphableID() => GeometryNode.Name;
        /// <summary>
        /// Joins the singular type name and the ID with a space; a type name "Query" and a node
        /// named "Q1" give "Query Q1".
        /// </summary>
        public virtual string getGraphableLabel() => getGraphableEntityTypeName(false) + " " + getGraphableID();
        public virtual bool generateGraphableSampleValues()
        {
            // Computes the values and always reports success.
            ComputeValues();
            return true;
        }

        public virtual bool getGraphableHasConstants(IGraphableEvaluationContext context)
        {
            return false;
        }

        // if you override getGraphableHasConstants to return true you must override this method as well to return valid data.
        public virtual GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context)
        {
            return null;
        }

        public virtual void disposeGraphableData()
        {
            // Detaches and then restores stage selection to the project view context.
            detach();
            _useProjectViewContext = true;
        }

        // methods to implement when inheriting from QueryNodeView
        public abstract string getGraphableEntityTypeName(bool plural);
        public abstract void setGraphableLocalContext(IGraphableEvaluationContext context);
        public abstract IGraphableEvaluationContext getGraphableLocalContext();

        #endregion // graphable data

        #region disconnecting

        /// <summary>
        /// Disconnects the view from the viewport layout by removing the node's material.
        /// </summary>
        protected override void disconnectFromViewportLayout()
        {
            // Runs only when the project view context is in use and a viewport layout exists; any
            // exception from Remove is swallowed so disconnecting continues.
            if (_useProjectViewContext && CADContext.ViewportLayout != null)
            {
                try
                {
                    CADContext.ViewportLayout.Materials.Remove(GeometryNode.UID);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion // disconnecting

        #region computing values and colours

        public abstract void InvalidateValues();
        public abstract void ComputeValues();
        public abstract void InvalidateColours();
        public abstract void ComputeColours();
        public bool ResultsComputed
        {
            get
            {
                // This class never sets the backing field; subclasses are responsible for it.
                return _resultsComputed;
            }
        }

        protected bool _resultsComputed = false;

        public void OnGeometryUpdated(object source, EventArgs args)
        {
            // Repeats the constructor's order: values are invalidated before the geometry is
            // copied again.
            InvalidateValues();
            copyGeometryFromNode();
        }

        public void OnForceCompute(object source, EventArgs args)
        {
            // Values are computed before colours.
            ComputeValues();
            ComputeColours();
        }

        public void OnQueryNodeInvalidateValues(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only the "InvalidateValues" property name has an effect; other extended property
            // changes are ignored.
            if (args.PropertyName == "InvalidateValues")
            {
                InvalidateValues();
            }
        }

        protected abstract void copyGeometryFromNode();

        #endregion // computing values and colours

        #region overriding abstract class methods

        /// <summary>
        /// Query views are always drawn opaque: returns a fully opaque version of the colour.
        /// </summary>
        public override Color getTranslucentColor(Color opaqueColour, int value = -1, bool is_icurve = false)
        {
            return Color.FromArgb(255, opaqueColour);
        }

        /// <summary>
        /// Only implemented in model nodes: create a translucent per-material
        /// version of the specified colour and add it to the local EyeShot colours.
        /// </summary>
        protected override void setMaterialForColour(Color colour, int value = -1)
        {
        }
        #endregion // overriding abstract class methods
    }
}
