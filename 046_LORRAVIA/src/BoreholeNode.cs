/*
 * Graph node for a single borehole. The constructor wraps the borehole data in a BoreholeEntity
 * and takes its name from that data. The node keeps the data so it can move the borehole's top
 * point when the graph's global offset changes.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System.Collections.Specialized;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class BoreholeNode : PrimitiveGeomNode, IUnusableGeometryNode, ITaggable, ISpecialPrimitiveGeomNode
    {
        public BoreholeNode(string uid, BoreholeData data, BoreholeContainer container, bool initializeLater)
            : base(uid, data.Name, null, new BoreholeEntity(data), null, container.Graph, false, initializeLater, null, null, null)
        {
            this.BoreholeData = data;
            this.Name = data.Name;
            this.Role = CAD3DGraph.BOREHOLE_ROLE;
            FileLabel = "BoreholeNode";
        }

        public override bool getShouldUseViewForExport()
        {
            return true;
        }

        public BoreholeData BoreholeData { get; private set; }

        /// <summary>
        /// Empty override: stage preview changes do nothing for a borehole.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) { }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only the global offset property is handled. The old offset comes from the event
            // arguments and the new one is read from the graph itself.
            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET && this.BoreholeData != null)
            {
                Vector3D old_valueV3 = args.OldValue as Vector3D;
                Vector3D new_valueV3 = this.GeomGraph.GlobalOffset;
                this.BoreholeData.updateTopLocationWithGlobalOffset(old_valueV3, new_valueV3);
            }
            // Base handling runs only after the borehole data has been shifted.
            base.OnGraphGlobalOffsetChanged(sender, args);
        }
    }
}
