/*
 * Builds a TextOnly from a LoadLabelModel's label and keeps the model, whose ID this view reports
 * as its own.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace LORRAVIA
{
	public class LoadTextOnly : TextOnly, ILabelView
	{
		public LoadLabelModel LabelModel;

		public LoadTextOnly(LoadLabelModel model) : base(model.Label)
		{
			LabelModel = model;
		}

		public string ID { get { return this.LabelModel.ID; } }
	}
}
