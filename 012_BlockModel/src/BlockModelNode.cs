/*
 * Wraps a block model as a geometry node in a CAD3DGraph and holds both the material-based model
 * and the BlockModelNew. The constructor fixes the node's role and file label and marks it
 * non-deletable with a message, and its group role is always the graph's block model role. When
 * the graph's global offset changes, the node moves its geometry from the old offset to the
 * current one without rebuilding the clean entity.
 */
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.IO.Pipes;

namespace BlockModel
{
    public class BlockModelNode : PrimitiveGeomNode, ISpecialPrimitiveGeomNode, INotExportableGeometryNode, ITaggable, IUserNonDeletable
    {
        private const string BLOCK_MODEL_NON_DELETABLE_MSG = "This is material property";
        private const string BLOCK_MODEL_FILE_LABEL = "BlockModelNode";
        public BlockModelNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, BlockModelWithMaterial blockModel, BlockModelNew bmNew)
            : base(uid, name, origEnt, cleanEnt, graph, false, true)
        {
			Role = CAD3DGraph.BLOCK_MODEL;
            FileLabel = BLOCK_MODEL_FILE_LABEL;

            this.BlockModel = blockModel;
            this.bmNew = bmNew;

            //set it as a block/material node
            CAD3DGraph.SetIsNonDeletablePiece(this, true);
            CAD3DGraph.SetNonDeletableMessage(this, BLOCK_MODEL_NON_DELETABLE_MSG);
        }

		public string GroupRole
		{
			get
			{
				return CAD3DGraph.BLOCK_MODEL;
			}
		}

		public override string GetGroupRole()
		{
			return GroupRole;
		}

		public BlockModelWithMaterial BlockModel { get; private set; }
        /// <summary>
        /// Set only by the constructor; SetBlockModel replaces just the material-based model.
        /// </summary>
        public BlockModelNew bmNew { get; private set; }

        public void SetBlockModel(BlockModelWithMaterial blockModel)
        {
            if (blockModel != BlockModel)
            {
                BlockModel = blockModel;
            }
        }
        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Other property changes on the graph are ignored; OldValue is cast with `as`, so an
            // old value of another type reaches the update as null.
            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET)
            {
                updateOnGlobalOffsetChangeWithoutCleanEntity(args.OldValue as Vector3D, GeomGraph.GlobalOffset);
            }
        }
    }
}
