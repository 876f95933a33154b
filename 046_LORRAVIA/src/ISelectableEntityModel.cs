using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	/// <summary>
	/// Interface for all type wrappers for entity models (storage of entities with their accompanying node, particularly for <see cref="VolumeModel"/> and <see cref="SurfaceModel"/>) that are selectable.
	/// </summary>
	public interface ISelectableEntityModel : ISelectableModel, IEntityContainer, IProxy<ISelectableModel>
	{
		/// <summary>
		/// The Highest-level entity in model
		/// </summary>
		EntityLevel EntityLevel { get; }

		/// <summary>
		/// The node that has no treeview, used for holding properties such as linetype
		/// to make creating text easier.
		/// </summary>
		GeometryNode ViewIndependentNode { get; }
	}
}
