/*
 * Holds a collection of test sequences inside a tunnel design model, typed SUPPORTS unless another
 * type is given. AddBlank creates new children, and RemoveSelf clears each child's insertion
 * before the base removal. Property-change events are forwarded to every child. Loading from XML
 * rebuilds the child list only from elements whose value type is TestSequenceModel and ignores
 * other elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORRAVIA;

namespace TunnelDesigner
{
    public class TestCollectionModel : SequenceModel
    {
        public void AddBlank(TunnelBCApplication mode, BCSType ent_type)
        {
            TestSequenceModel add = new TestSequenceModel(this, ent_type, mode);
            AddSequence(add);
        }

        /// <summary>
        /// Children must clear their insertions before the base removal runs.
        /// </summary>
        public override void RemoveSelf()
        {
            foreach(var s in this.TestSequences)
            {
                s.ClearInsertion();
            }
            base.RemoveSelf();
        }
        public TestCollectionModel(string name, TunnelDesignModel t) : base(name, SequenceType.SUPPORTS, t)
        {
            FileLabel = "TestCollectionModel";
        }

        public TestCollectionModel(string name, TunnelDesignModel parentModel, SequenceType type) : base(name, type, parentModel)
        {
            FileLabel = "TestCollectionModel";
        }

        //コレクションに格納する
        public IList<TestSequenceModel> TestSequences
        {
            // Cast throws if any sequence is not a TestSequenceModel. A new list is returned each
            // time, so adding to it leaves the collection unchanged.
            get
            {
                return Sequences.Cast<TestSequenceModel>().ToList();
            }
        }

        public override void copyProperties(PropertyData other)
        {
            // Sources of any other type are ignored without error.
            if (!(other is TestCollectionModel))
            {
                return;
            }
            base.copyProperties(other);
        }

        public override object DeepClone(object parentModel)
        {

            // Returns null unless the parent is a TunnelDesignModel; name and type carry over, the
            // rest through copyProperties.
            if (!(parentModel is TunnelDesignModel))
            {
                return null;
            }
            var tunnelCollectionModel = new TestCollectionModel(Name, parentModel as TunnelDesignModel, Type);
            tunnelCollectionModel.copyProperties(this);            
            return tunnelCollectionModel;
        }

        /// <summary>
        /// Only PropertyChangedEventArgs are handled. msgs ends with the last child's message, or
        /// with the property name when there are no children, and the result is always false.
        /// </summary>
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            if (args is PropertyChangedEventArgs)
            {
                var eve = args as PropertyChangedEventArgs;
                msgs = eve.PropertyName;

                foreach (TestSequenceModel sequence in this.TestSequences)
                {
                    sequence.ReApply(args, out msgs);
                }

            }
            return false;
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            return xData;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            xData.Item("TunnelSequenceID", "");
            // Existing children are dropped first, so the list holds only what this XML contains.
            _Sequences.Clear();
            var sequenceListElem = xData.ObjectElement("SequenceDataTypeList");
            if (sequenceListElem != null)
            {
                foreach (var htmlExp in sequenceListElem.ObjectElements())
                {
                    SequenceModel seisan = null;
                    if (htmlExp.ValueType == "TestSequenceModel")
                    {
                        seisan = new TestSequenceModel(this); //親となるコレクションをイレギュラー的に登録するようにする
                    }
                    if (!(seisan is null))
                    {
                        seisan.fromXML(htmlExp, xDoc);
                        _Sequences.Add(seisan); // skip setting parent in this process
                    }
                }
            }
        }
       
    }
}
