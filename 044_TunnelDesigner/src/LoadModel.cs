/*
 * Defines a three-level hierarchy of load data for a tunnel design: a collection holds load
 * sequences, and each sequence holds individual loads, all built on SequenceModel with
 * SequenceType.LOADS. At each level, DeepClone accepts only the parent type one level up, builds a
 * fresh instance under that parent and then brings the remaining state across with copyProperties.
 * The collection and sequence classes expose typed views that cast the shared Sequences list on
 * every read. ReApply does nothing at any level.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace TunnelDesigner
{
	public class LoadCollectionModel : SequenceModel
    {
        /// <summary>
        /// Builds a new list on each read; Cast throws InvalidCastException if Sequences holds
        /// anything that is not a LoadSequenceModel.
        /// </summary>
        public IList<LoadSequenceModel> LoadSequences =>
            Sequences.Cast<LoadSequenceModel>().ToList();
        public LoadCollectionModel(string name, TunnelDesignModel t)
            : base(name, SequenceType.LOADS, t)
        {
            FileLabel = "LoadCollectionModel";
        }
        public LoadCollectionModel(MaterialCollectionModel m, TunnelDesignModel t)
            : base(m, t)
        {
            copyProperties(m);
        }
        public override void copyProperties(PropertyData other)
        {
            if (!(other is LoadCollectionModel))
                return;
            base.copyProperties(other);
        }

        public override object DeepClone(object parentModel)
        {
            // Any other parent type yields null rather than an exception, so callers must check
            // the result.
            if (!(parentModel is TunnelDesignModel))
                return null;
            LoadCollectionModel datum = new LoadCollectionModel(Name, parentModel as TunnelDesignModel);
            datum.copyProperties(this);
            return datum;
        }

        public override bool ReApply(object args, out string msgs)
        {
            // Reapplying has no effect for loads: the message stays empty and false is returned.
            msgs = "";
            return false;
        }
    }
    public partial class LoadSequenceModel : SequenceModel
    {
        string _LoadID { get; set; }
        public IList<LoadModel> LoadSequence =>
            Sequences.Cast<LoadModel>().ToList();
        public LoadSequenceModel(LoadCollectionModel c, string name, string loadID,
            IList<Entity> planarSection = null,
            IList<Entity> geometry = null)
            : base(name, SequenceType.LOADS, c)
        {
            FileLabel = "LoadSequenceModel";
            _LoadID = loadID;
            Planar3D = planarSection;
            Geometry3D = geometry;
        }
        public override void copyProperties(PropertyData other)
        {
            if (!(other is LoadSequenceModel))
                return;
            LoadSequenceModel datum = other as LoadSequenceModel;
            // The ID comes from the source's LoadProperty, not from its stored _LoadID, so the
            // copy's _LoadID reflects that property.
            _LoadID = datum.LoadProperty.ID;
            base.copyProperties(other);
        }

        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is LoadCollectionModel))
                return null;
            // Only the parent, name and load ID are passed; the remaining state comes from the
            // copyProperties call below.
            LoadSequenceModel datum = new LoadSequenceModel(parentModel as LoadCollectionModel,
                Name, LoadProperty.ID);
            datum.copyProperties(this);
            return datum;
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }
    }
    public class LoadModel : SequenceModel
    {
        public Stage InStage { get; set; }
        public Stage RmStage { get; set; }
        public LoadModel(LoadSequenceModel l, string name,
            IList<Entity> planarSection = null,
            IList<Entity> geometry = null)
            : base(name, SequenceType.LOADS, l)
        {
            FileLabel = "LoadModel";
            Planar3D = planarSection;
            Geometry3D = geometry;
        }
        public LoadModel(LoadModel ld, LoadSequenceModel l)
            : base(ld, l)
        {
            // Calls the base copyProperties directly, so InStage and RmStage are not copied by
            // this constructor.
            base.copyProperties(ld);
        }
        public override void copyProperties(PropertyData other)
        {
            if (!(other is LoadModel))
                return;
            base.copyProperties(other);
            LoadModel datum = other as LoadModel;
            // The Stage values are assigned directly, without any cloning.
            InStage = datum.InStage;
            RmStage = datum.RmStage;
        }

        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is LoadSequenceModel))
                return null;
            // A clone keeps the source name; the override of copyProperties then brings over the
            // base state plus InStage and RmStage.
            LoadModel datum = new LoadModel(parentModel as LoadSequenceModel, Name);
            datum.copyProperties(this);
            return datum;
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }
    }
}
