using System.Collections.Generic;

namespace RS3 {
    /// <summary>
    /// One embankment along a rail: its name and its layers, either one symmetric set or separate
    /// left and right sets.
    /// </summary>
    public class EmbankmentInfo {
        public string Name { get; set; }

        /// <summary>
        /// True when the left and right sides have their own layers; the symmetric layers are then
        /// not used.
        /// </summary>
        public bool IsNotSymmetric { get; set; }

        public IList<EmbankmentLayer> SymmetricLayers { get; } = new List<EmbankmentLayer>();
        public IList<EmbankmentLayer> LeftLayers { get; } = new List<EmbankmentLayer>();
        public IList<EmbankmentLayer> RightLayers { get; } = new List<EmbankmentLayer>();
    }
}
