/*
 * Extends the label-view contract with access to its backing LabelModel.
 */
namespace LORRAVIA
{
	public interface ILabelViewWithModel : ILabelView
	{
		LabelModel LabelModel {get;}
	}
}
