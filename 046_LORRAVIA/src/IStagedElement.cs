/*
 * Extends IElement with read-only install_stage and remove_stage Stage properties.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
	public interface IStagedElement : IElement //formerly IStagedReinforcement
	{
		Stage install_stage { get; }
		Stage remove_stage { get; }
	}
}
