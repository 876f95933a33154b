/*
 * A primitive geometry node in the section role that owns a SectionPlaneNodeData and re-raises
 * that data's changes as "SectionData". It pushes the data to every stage both at construction and
 * whenever the section_data property is replaced. When the graph's global offset changes, it moves
 * its primitive parameters and its entity from the old offset to the new one.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using System.ComponentModel;

namespace LORRAVIA
{
    public class SectionPlaneNode : PrimitiveGeomNode, ISpecialPrimitiveGeomNode
    {
        SectionPlaneNodeData _section_data;
        public SectionPlaneNodeData section_data
        {
            get => _section_data;
            // Unsubscribing before subscribing leaves exactly one handler, even when the same
            // object is assigned again.
            set
            {
                if (_section_data != null)
                    _section_data.PropertyChanged -= SectionData_PropertyChanged;

                this._set_field_and_notify_if_changed(ref _section_data, value, nameof(section_data));

                value.PropertyChanged += SectionData_PropertyChanged;
            }
        }

        private void SectionData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => this.RaisePropertyChanged("SectionData");
        public SectionPlaneNode(string uid, string name, CAD3DGraph graph, SectionPlaneNodeData section_data) : base(uid, name, null, null, graph, false, false, null)
        {
            FileLabel = $"{nameof(SectionPlaneNode)}";

            EntityType = "Section";
            Role = CAD3DGraph.SECTION_ROLE;

            this.section_data = section_data;
            // Reacts only to notifications for section_data itself, so assigning new data later
            // reapplies it to every stage.
            PropertyChanged += (_, args) =>
            {
                if (args.PropertyName != nameof(section_data))
                    return;

                ApplyPropertyForAllStages(this.section_data);
            };
            // The listener is attached after the first assignment, so the initial data is applied
            // here explicitly.
            ApplyPropertyForAllStages(section_data);
        }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {

            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET)
            {
#nullable enable
                // The old offset comes from the event arguments, while the new one is read from
                // the graph, which has already been updated.
                var oldGlobalOffset = args.OldValue as Vector3D;
                var newGlobalOffset = this.GeomGraph!.GlobalOffset;
#nullable disable
                // Primitive parameters are shifted first and the entity second, both from the same
                // old and new offsets.
                this.updatePrimitiveParametersWithGlobalOffset(oldGlobalOffset, newGlobalOffset);
                this.updateOnGlobalOffsetChangeWithoutCleanEntity(oldGlobalOffset, newGlobalOffset);
            }
        }
    }
}
