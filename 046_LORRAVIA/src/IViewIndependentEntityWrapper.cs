using System;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	/// <summary>
	/// Interface for all type wrappers for node models (storage of entities with their accompanying node) that are only for single external reference (read but not owned by treeview).
	/// </summary>
	public interface IViewIndependentEntityWrapper : ISelectableEntityModel,
	IEntityContainer, IProxy<ISelectableModel>, IGeometryModel, IEquatable<IViewIndependentEntityWrapper>
	{
		/// <summary>
		/// For entity models containing Volumes, it returns the areaweighted 
		/// centroid of the Volume 
		/// </summary>
		Point3D Center { get; }
	}
}
