using devDept.Eyeshot.Entities;
using EyeshotExtensions;
using LORRAVIA.StageFactors;
using System.Collections.Generic;
using LORRAVIA.DataModel;

namespace LORRAVIA
{
    public class EmbeddedImprintNode : GeometryNode, IAmRequiredImmediately
    {

        public List<int> GetMapping()
        {
            // Always returns a new list, so callers can change the result without touching the
            // stored mapping.
            if(to_host_mapping_ == null || to_host_mapping_.Count == 0)
            {
                return new List<int>();
            }
            return new List<int>(to_host_mapping_);
        }

        private GeometryNode host_ = null;
        private Entity entity_ = null;
        public List<int> to_host_mapping_; // maps from local to host.
        private string read_host_id_ = null;
        public string HostID
        {
            get
            {
                // Throws if no host has been resolved yet, for example before SetHostFromID has
                // run on a node built from a host ID.
                return host_.UID;
            }
        }

        public void SetHostFromID()
        {
            var hostnode = GeomGraph.getNodeFromID(read_host_id_);
            // An ID that is missing or that points at a non-geometry node leaves the host and the
            // name unchanged.
            if (hostnode != null && hostnode is GeometryNode)
            {
                host_ = hostnode as GeometryNode;
                // The imprint takes its name from the host, since the ID-based constructor starts
                // with an empty name.
                Name= host_.Name;
            }
        }

        public EmbeddedImprintNode(string uid, string read_host_id, Entity mesh, CAD3DGraph graph, List<int> to_host_mapping, bool initializeLater = true) : base(uid, "", null, null, graph, true, false)
        {
            FileLabel = "EmbeddedImprintNode";
            entity_ = mesh;
            to_host_mapping_ = to_host_mapping;

            // embeddedimprint might not be the top volume
            // e.g. in a reverse relationship, a node can be embedded in another node after they both have volumes.
            hide_from_visibility_tree = true;
            read_host_id_ = read_host_id;
        }

        public EmbeddedImprintNode(string uid, GeometryNode host, Entity mesh, CAD3DGraph graph, List<int> to_host_mapping, bool initializeLater = true) : base(uid, host.Name, null, null, graph, true, false)
        {
            FileLabel = "EmbeddedImprintNode";
            host_ = host;
            read_host_id_ = host.UID;
            entity_ = mesh;
            to_host_mapping_ = to_host_mapping;

            // embeddedimprint might not be the top volume
            // e.g. in a reverse relationship, a node can be embedded in another node after they both have volumes.
            hide_from_visibility_tree = true;
        }

        public sealed override Entity Entity
        {
            get
            {
                return entity_;
            }
        }

        public override void ApproximateVolume()
        {
            // Only face entities have a volume; anything else is recorded as NaN rather than zero.
            _volume = (entity_ is IFace)
                ? Geometer.ConvertToMesh(entity_).ApproximateVolume()
                : double.NaN;
        }

        /// <summary>
        /// Left empty because the imprint entity is handed in whole and has no separate clean
        /// entity to copy from.
        /// </summary>
        public override void updateOriginalEntityFromClean(bool notifyOfUpdate = false)
        {

        }

        public override void notifyCleanEntitiesChanged()
        {

        }

        /// <summary>
        /// While a host is set, the host's stage properties are returned and the node's own
        /// properties are ignored.
        /// </summary>
        public sealed override StageDictionary<PropertyData> AppliedProperties { get => host_==null? _appliedProperties:host_.AppliedProperties; }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
        }

        public override bool IsValid()
        {
            // Validity depends only on the stored host ID, which both constructors set.
            var test = GeomGraph.getNodeFromID(read_host_id_);
            if (test == null)
                return false;
            return true;
        }

    }
}
