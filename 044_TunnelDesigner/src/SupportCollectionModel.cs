/*
 * Groups support sequences under a tunnel design model. AddBlank and AddOne each build a
 * SupportSequenceModel with this collection as parent and register it through AddSequence.
 * SupportSequences reads them back from the inherited Sequences list. DeepClone rebuilds the
 * collection under a new TunnelDesignModel and then copies the inherited state into it.
 */
using LORRAVIA;
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;
using System.Data.SqlTypes;
using AuxilaryAlgorithms;
using System.Collections.Generic;

namespace TunnelDesigner
{
    public class SupportCollectionModel : SequenceModel
    {
        public SupportCollectionModel(string name, TunnelDesignModel parentModel) : base(name, SequenceType.SUPPORTS, parentModel) 
        {
            FileLabel = "SupportCollectionModel";
        }

        public void AddBlank()
        {
            AddSequence(new SupportSequenceModel(this));
        }

        public string GetDefaultName()
        {
            return "Support";
        }

        /// <summary>
        /// Builds a new list on every read. Cast throws an InvalidCastException if any stored
        /// sequence is not a SupportSequenceModel.
        /// </summary>
        public IList<SupportSequenceModel> SupportSequences => Sequences.Cast<SupportSequenceModel>().ToList();

        public void AddOne(SectorBCModel model)
        {
            var m = new SupportSequenceModel(this, "one", "", null, null);
            AddSequence(m);
        }


        public override void copyProperties(PropertyData other)
        {
            if (!(other is SupportCollectionModel))
                return;
            base.copyProperties(other);
        }

        public override object DeepClone(object parentModel)
        {
            // Only a TunnelDesignModel can own a collection, so any other parent gives null
            // instead of a clone.
            if (!(parentModel is TunnelDesignModel))
                return null;
            var m = new SupportCollectionModel(Name, parentModel as TunnelDesignModel);
            m.copyProperties(this);
            return m;
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }
    }

    
}
