using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    /** Defines data and interface for a type capable of yielding SLIDEGraphableData. Use to implement
     *  Strategy pattern.
     */
    public abstract class GraphableBase : IGraphable, IGraphableContextResolver
    {
        #region Const Variables
        protected abstract string GRAPH_ENTITY_LABEL { get; }

        protected abstract string GRAPH_ENTITY_LABEL_PLURAL { get; }
        #endregion

        #region Protected Data
        // Maintains mapping between keys saved in graph stream and stages to load samples from.
        // AnalysisNodes will never go out of scope until the Summary itself goes, so this is safe.
        protected Dictionary<int, ulong> _localDataTypes;

        // Identifies LPPMesh, Material, etc. object responding to this interface.
        private string _parentName;

        // Monitors whether to use project or local data for analysis
        protected bool _useProjectViewContext = true;
        #endregion

        #region Construction & Teardown
        public GraphableBase(string parentNodeName)
        {
            _parentName = parentNodeName;
            _localDataTypes = new Dictionary<int, ulong>();
        }
        #endregion   

        #region IGraphable Methods
        /// <summary>
        /// Returns name of type instance describedt in this category (e.g., "Node")
        /// </summary>
        public virtual string getGraphableEntityTypeName(bool plural)
        {
            if (plural)
                return GRAPH_ENTITY_LABEL_PLURAL;
            return GRAPH_ENTITY_LABEL;
        }

        /// <summary>
        /// Returns ID of instance (e.g., "33342").
        /// </summary>
        public virtual string getGraphableID()
        {
            return _parentName;
        }

        /// <summary>
        /// Returns string likely to be used as a legend label (e.g., "Node 33342).
        /// </summary>
        public virtual string getGraphableLabel()
        {
            // E.g. label "Node" and ID "33342" give "Node 33342".
            return getGraphableEntityTypeName(false) + " " + getGraphableID();
        }

        /// <summary>
        /// Gets x tick values for series to indicate, if the SLIDEGraph is of a type that can support
        /// data across x, along with y data.
        /// </summary>
        /// <returns></returns>
        public virtual GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context)
        {
            return null;
        }

        public virtual bool getGraphableHasConstants(IGraphableEvaluationContext context)
        {
            return false;
        }

        /// <summary>
        /// Releases memory which may be held by the underlying RFC Simulation anaysis
        /// associated with this object. Should be implemented by derived classes
        /// to handle type-specific issues.
        /// </summary>
        public virtual void disposeGraphableData()
        {
            // detach runs first, then the context flag is reset, so a derived detach still sees
            // the old flag value.
            detach();
            // Relevant for the case where graph summary is reloaded from file, but project does not get loaded
            _useProjectViewContext = true;
        }

        /// <summary>
        /// Returns whether results are available for this node; true by default.
        /// </summary>
        public virtual bool AreResultsAvailableForThisNode()
        {
            return true;
        }
        #endregion

        #region IGraphable Abstract Methods
        /// <summary>
        /// Returns the material property value associated with this node.
        /// </summary>
        public abstract int NodeMaterial { get; }

        /// <summary>
        /// Detaches in-memory analysis from project and reserves the right to reanalyze later
        /// with local alleviation functions.
        /// </summary>
        protected abstract void detach();

        /// <summary>
        /// Gets a deep copy of the localized RFC Analysis Object: its distinct context defining stage, systemItem, and maybe items.
        /// </summary>
        /// <returns></returns>
        public abstract IGraphableEvaluationContext getGraphableLocalContext();

        /// <summary>
        /// Sets the RFC Analysis Object to reference in all subsequent analyses in its use as a Graphable.
        /// </summary>
        /// <param name="context"></param>
        public abstract void setGraphableLocalContext(IGraphableEvaluationContext context);

        /// <summary>
        /// Gets a deep copy of the IGraphable that does not rely on a shared RFC analysis instance.
        /// </summary>
        /// <returns></returns>
        public abstract IGraphable getGraphableCopy();

        /// <summary>
        /// Updates data dependent on state that may have changed, including cached IGraphable variables.
        /// 
        /// This potentially involves computationally expensive recalculations, and should not be called like
        /// a property change as part of ObservableCollection / immediate active updating context.
        /// </summary>
        public abstract void initializeGraphableData();

        /// <summary>
        /// Loads and caches RFC Analysis Graphable Extracted Data and sample identifiers. If previous catches
        /// are loaded, subsequent calls should unload those to preserve memory.
        /// </summary>
        public abstract bool generateGraphableSampleValues();

        /// <summary>
        /// Returns the number of distinct samples represented by this IGraphable.
        /// </summary>
        /// <returns></returns>
        public abstract int getGraphableTotalNumSamples();

        /// <summary>
        /// Should return the sample value of the specifically indexed sample in a list of all possible samples.
        /// </summary>
        /// <returns></returns>
        public abstract GraphableDataValue getGraphableSampleValue(int sampleIndex);

        /// <summary>
        /// Should return the specific sample ID of the nth sample, where n is sampleIndex.
        /// </summary>
        /// <param name="sampleIndex"></param>
        /// <returns></returns>
        public abstract IGraphableSampleIdentifier getGraphableSampleID(int sampleIndex, IGraphableSampleIdentifier previousSampleID = null);
        #endregion 

        #region IGraphableContextResolver Methods
        /// <summary>
        /// Returns data necessary for graphable and necessary for resolution from local context
        /// to project-wide system item context instance on analysis.
        /// </summary>
        /// <returns></returns>
        public abstract Stage GetContextStage();
        /// <summary>
        /// Returns stage to use in interpolation operations and reference (e.g., contact face pressure subtraction.)
        /// </summary>
        /// <returns></returns>
        public abstract Stage GetContextReferenceStage();

        /// <summary>
        /// Returns data type to extract from stage.
        /// </summary>
        /// <returns></returns>
        public abstract ulong GetContextDataType();

        /// <summary>
        /// Returns the contour range of the context.
        /// </summary>
        /// <returns></returns>
        public abstract ContourRange GetContextContourRange();
        #endregion

        /// <summary>
        /// Assigns data type to an arbitrary local key, which holds a local data type.
        /// </summary>
        protected void SetLocalDataType(int identifier, ulong dataType)
        {
            _localDataTypes[identifier] = dataType;
        }

        /// <summary>
        /// Gets the data type assigned to the given local identifier if set,
        /// otherwise returns ulong max value.
        /// </summary>
        protected ulong GetLocalDataType(int identifier)
        {
            if (_localDataTypes.TryGetValue(identifier, out ulong dataType))
            {
                return dataType;
            }
            // ulong.MaxValue stands for "not set", so callers have to test for it before using the
            // value as a data type.
            return ulong.MaxValue;
        }

        /// <summary>
        /// Whether the sample location is shown on the graph; false by default.
        /// </summary>
        public virtual bool ShowSampleLocationOnGraph => false;

        public virtual bool ShowSampleIndexOnGraph => false;
    }
}
