/*
 * Holds the parameters of one mesh refinement region as a PropertyData: distribution, absolute and
 * relative element size, offset, metric type and refinement depth. The metric, depth, size and
 * offset setters raise change notifications only when the value actually changes. The constructor
 * derives the offset from the distribution and builds a display name from the result.
 * copyProperties, Clone, fromXML and toXML move all six values between instances and XML. Reading
 * uses the document's version metadata to decide which elements are read and how the distribution
 * is decoded, so files written before the current version keep the instance's values for the newer
 * fields.
 */
using System.Windows.Media;


namespace LORRAVIA
{
    public class MeshRefinementSettings : PropertyData
    {
        public enum DistributionType
        {
            [DescriptionWithFileLabel("Uniform", "Uniform")]
            UNIFORM,
            [DescriptionWithFileLabel("Extent", "Extent")]
            OFFSET
        };

        public enum MetricType
        {
            [DescriptionWithFileLabel("Absolute", "Absolute")]
            ABSOLUTE,
            [DescriptionWithFileLabel("Relative", "Relative")]
            RELATIVE
        };

        public enum eRefinementDepth
        {
            [DescriptionWithFileLabel("All Inside", "AllInside")]
            ALL_INSIDE,
            [DescriptionWithFileLabel("Surface Only", "SurfaceOnly")]
            SURFACE_ONLY
        };

        /// <summary>
        /// Key under which the document stores its version metadata; fromXML compares the stored
        /// value with MESH_REFINEMENT_VERSION to choose which elements to read.
        /// </summary>
        public const string MESH_REFINEMENT_VERSION_LABEL = "MESH_REFINEMENT_VERSION_LABEL";
        public const double MESH_REFINEMENT_VERSION = 1.001; // Ver:4.2.0

        public DistributionType Distribution { get; set; }
        private MetricType _metricDefinition;
        private eRefinementDepth _refinementDepth;
        public MetricType MetricDefinition
        {
            get { return _metricDefinition; }
            set
            {
                // The equality check makes RaisePropertyChanged fire only on a real change, so
                // copying identical settings raises nothing; the same guard appears in each
                // notifying setter.
                if (_metricDefinition != value)
                {
                    _metricDefinition = value;
                    RaisePropertyChanged("MetricDefinition");
                }
            }
        }
        public eRefinementDepth RefinementDepth
        {
            get { return _refinementDepth; }
            set
            {
                if (_refinementDepth != value)
                {
                    _refinementDepth = value;
                    RaisePropertyChanged("RefinementDepth");
                }
            }
        }
        private double _absoluteElementSize;
        public double AbsoluteElementSize
        {
            get { return _absoluteElementSize; }

            set
            {
                if (_absoluteElementSize != value)
                {
                    _absoluteElementSize = value;
                    RaisePropertyChanged("AbsoluteElementSize");
                }
            }
        }

        private double _relativeElementSize;
        public double RelativeElementSize
        {
            get { return _relativeElementSize; }

            set
            {
                if (_relativeElementSize != value)
                {
                    _relativeElementSize = value;
                    RaisePropertyChanged("RelativeElementSize");
                }
            }
        }

        private double _offset;
        public double Offset
        {
            get
            { return _offset; }
            
            set
            { 
                if (_offset != value) 
                { 
                    _offset = value; 
                    RaisePropertyChanged("Offset"); 
                } 
            }
        }

        public MeshRefinementSettings(double absolute_size = -1, double relative_size = 2, DistributionType d = DistributionType.UNIFORM, double offset = -1,
            MetricType t = MetricType.ABSOLUTE) : base("Mesh Refinement Parameters", Color.FromRgb(255,255,255), "Mesh Refinement Parameters", null)
        {
            this.FileLabel = "MeshRefinementParameters";
            AbsoluteElementSize = absolute_size;
            RelativeElementSize = relative_size;
            Distribution = d;
            // AbsoluteElementSize is already assigned above, so it can serve as the fallback:
            // UNIFORM always gives 0, OFFSET with offset -1 and absolute size 0.5 gives 0.5, and
            // OFFSET with offset 2 gives 2.
            Offset = d == DistributionType.UNIFORM ? 0 : offset < 0 ? AbsoluteElementSize : offset;
            MetricDefinition = t;
            // The name is built last so it reflects the final distribution, size and offset.
            this.Name = getCustomName();
        }

        public override void copyProperties(PropertyData other)
        {
            // Any other PropertyData type is ignored entirely, base data included.
            if (!(other is MeshRefinementSettings))
                return;
            copyPropertyDataFrom(other);
            var o = other as MeshRefinementSettings;
            Distribution = o.Distribution;
            AbsoluteElementSize = o.AbsoluteElementSize;
            RelativeElementSize = o.RelativeElementSize;
            Offset = o.Offset;
            MetricDefinition = o.MetricDefinition;
            RefinementDepth = o.RefinementDepth;
        }

        public string getCustomName()
        {
            // Joins the distribution's description, the absolute size and, for non-uniform
            // distributions only, the offset; for example OFFSET with size 0.5 and offset 1 gives
            // the description followed by ", 0.5, 1", while UNIFORM ends after the size.
            return EnumViewConverter.GetEnumDescription(Distribution) + ", " + this.AbsoluteElementSize.ToString() + (Distribution == DistributionType.UNIFORM ? "" : (", " + this.Offset.ToString()));
        }

        public override void fromXML(XObjectElement xMeshRefineSettings, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMeshRefineSettings, xDoc);

            double version = xDoc.getVersionMetadata(MESH_REFINEMENT_VERSION_LABEL);
            // Missing metadata comes back as NaN and becomes -1, which falls below every version
            // and so is read as the oldest format.
            version = double.IsNaN(version) ? -1 : version;

            // For backwards compatibility, read back using XMLItem that reads in int if <Distribution> is int or enum if <Distribution> is enum
            if (version < MESH_REFINEMENT_VERSION)
            {
                Distribution = (DistributionType)xMeshRefineSettings.Item("Distribution", (int)this.Distribution);
            }
            else
            {
                Distribution = xMeshRefineSettings.Item<DistributionType>("Distribution", this.Distribution);
            }

            // Each read passes the current value as its default; the XML element named ElementSize
            // holds AbsoluteElementSize.
            this.AbsoluteElementSize = xMeshRefineSettings.Item("ElementSize", this.AbsoluteElementSize);
            this.Offset = xMeshRefineSettings.Item("Offset", this.Offset);


            // MetricDefinition, RelativeElementSize and RefinementDepth are read only from files
            // at the current version or later; older files leave them as the instance holds them,
            // which for a fresh instance is ABSOLUTE, 2 and ALL_INSIDE.
            if (version >= MESH_REFINEMENT_VERSION)
            {
                MetricDefinition = xMeshRefineSettings.Item<MetricType>("MetricDefinition", this.MetricDefinition);
            }
            if (version >= MESH_REFINEMENT_VERSION)
            {
                this.RelativeElementSize = xMeshRefineSettings.Item("RelativeElementSize", this.RelativeElementSize);
                this.RefinementDepth = xMeshRefineSettings.Item<eRefinementDepth>("RefinementDepth", this.RefinementDepth);
            }
        }
        
        public override XObjectElement toXML(XObjectElement xMeshRefineSettings, XDocumentWithMetadata xDoc)
        {
            base.toXML(xMeshRefineSettings, xDoc);
            // All six values are always written, with Distribution as the enum, matching the
            // current-version branch of fromXML.
            xMeshRefineSettings.Item("Distribution", this.Distribution);
            xMeshRefineSettings.Item("ElementSize", this.AbsoluteElementSize);
            xMeshRefineSettings.Item("Offset", this.Offset);
            xMeshRefineSettings.Item("MetricDefinition", this.MetricDefinition);
            xMeshRefineSettings.Item("RelativeElementSize", this.RelativeElementSize);
            xMeshRefineSettings.Item("RefinementDepth", this.RefinementDepth);
            return xMeshRefineSettings;
        }
        public override object Clone()
        {
            // copyProperties immediately overwrites the parameterless constructor's defaults.
            var ans = new MeshRefinementSettings();
            ans.copyProperties(this);
            return ans;
        }
    }
}
