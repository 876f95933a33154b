/*
 * Pairs a label's anchor point and ID with its text entity: BoltLabelModel holds the TextOnly, and
 * BoltTextOnly is built from that text and keeps the model so it can report the label's ID.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System;

namespace LORRAVIA
{
    public class BoltLabelModel : LabelModel
    {
        public BoltLabelModel()
        {
            
        }

        public BoltLabelModel(String id, Point3D p, TextOnly label)
            : base(id, p)
        {
            Label = label;
        }

        public TextOnly Label { get; set; }

    }

    public class BoltTextOnly : TextOnly , ILabelView
    {
        public BoltLabelModel LabelModel;
        public BoltTextOnly(BoltLabelModel model):base(model.Label)
        {
            this.LabelModel = model;
        }

        public string ID => this.LabelModel.ID;

    }
}
