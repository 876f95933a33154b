/*
 * Presents a cleaned entity as a mesh refinement region: the region is the clean entity, and the
 * settings are the first MeshRefinementSettings among the applied properties, which the
 * constructor fills by applying the given settings to all stages. It always reports itself active
 * and keeps two flags: IsUsed, which is settable and starts false, and RegionHasBeenUsed, which
 * only SetRegionUsed sets and nothing here clears.
 */
namespace LORRAVIA
{
    public class MeshRefinementNode : GeometryNode, IMeshRefinement
    {
        #region Properties

        public bool RegionHasBeenUsed { get; private set; }

        #endregion

        #region Constructors
        /// <summary>
        /// The public form has no original entity and no label, so it passes null for both.
        /// </summary>
        public MeshRefinementNode(
            string uid,
            string name,
            devDept.Eyeshot.Entities.Entity cleanEnt,
            MeshRefinementSettings settings,
            CAD3DGraph graph)
            : this(uid, name, null, cleanEnt, settings, null, graph)
        {
        }

        protected MeshRefinementNode(
            string uid,
            string name,
            devDept.Eyeshot.Entities.Entity origEnt,
            devDept.Eyeshot.Entities.Entity cleanEnt,
            MeshRefinementSettings settings,
            LabelModel label,
            CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, false)
        {
            this.FileLabel = "MeshRefinementNode";
            this.SetOnlyApplicableRole();
            IsUsed = false;
            ApplyPropertyForAllStages(settings);
        }
        #endregion

        #region IMeshRefinement Implementation
        public bool IsUsed { get; set; }
        public devDept.Eyeshot.Entities.Entity RefinementRegion { get => CleanEntity; }
        public MeshRefinementSettings RefinementSettings { get => this.AppliedProperties.GetFirstOfType<MeshRefinementSettings>(); }

        
        public bool Active { get => true; }
        public void SetRegionUsed()
        {
            RegionHasBeenUsed = true;
        }
        #endregion
    }
}
