/*
 * A sequence model whose clone and reapply behaviour is fixed: DeepClone builds a new instance
 * with the same name and type under the given parent and copies its properties. ReApply does
 * nothing and reports false with an empty message.
 */
using System;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace TunnelDesigner
{
    public class SequenceCollectionModel : SequenceModel
    {
        public SequenceCollectionModel(String name, SequenceType type, object parentModel) : base(name, type, parentModel)
        {
            // Sets the saved label; the other constructor leaves the label to the base class.
            FileLabel = "StubCollectionModel";
        }

        public SequenceCollectionModel(MaterialCollectionModel m, object t) : base(m,t)
        {
        }

       
        public override object DeepClone(object t)
        {
            var newM = new SequenceCollectionModel(this.Name, Type, t);
            newM.copyProperties(this);
            return newM;
        }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }


    }
}
