using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Converts screen positions into world coordinates.
    /// </summary>
    public interface IProjectionHandler
    {
        /// <summary>
        /// Converts a 2D screen point to a 3D world point. ScreenNormal gives the view direction
        /// for that projection.
        /// </summary>
        Point3D ScreenToWorld(Point2D point2);
        Vector3D ScreenNormal();
    }

    /// <summary>
    /// Interface for projects exposing the geometry graph and the property library.
    /// </summary>
    public interface ICAD3DProject
    {
        /// <summary>
        /// The geometry graph is shared by everything that works with the project.
        /// </summary>
        CAD3DGraph GeomGraph { get; }
        string Location { get; }
        string Title { get; }
        string ActiveOperation { get; }
        /// <summary>
        /// Default external expansion factor, one component per axis.
        /// </summary>
        Point3D ExternalExpansionFactorDefault { get; }
        Units Units { get; }

        /// <summary>
        /// Update, Add, Change and Remove return a bool that reports success, so callers should
        /// check it rather than assume the change was made.
        /// </summary>
        bool UpdatePropertyData(PropertyData data);
        bool AddPropertyData(PropertyData data);
        void RefreshPropertyData();
        bool ChangePropertyData(PropertyData data);
        /// <summary>
        /// Persists pending property changes, and its result reports success.
        /// </summary>
        bool FlushPropertyData();
        bool RemovePropertyData(PropertyData data);
        /// <summary>
        /// The sequence order given here sets the order in which properties are shown.
        /// </summary>
        bool UpdatePropertyDataViewOrder(IEnumerable<PropertyData> prop_data);
        List<PropertyData> GetPropertyList();

        /// <summary>
        /// Read-only and keyed views of the same library. The keyed view looks properties up by a
        /// string key.
        /// </summary>
        ReadOnlyCollection<PropertyData> PropertyLibrary { get; }
        IReadOnlyObservableKeyedCollection<string, PropertyData> KeyedPropertyLibrary { get; }
        /// <summary>
        /// View of only the properties in use, suited to WPF binding.
        /// </summary>
        ICollectionView UsedProperties { get; }

        /// <summary>
        /// Whether a property is used depends on the stage, so one material can be used in one
        /// stage and unused in another.
        /// </summary>
        bool IsMaterialUsed(PropertyData prop, Stage s);
        FunctionLibrary GetFunctionLibrary();
    }

    /// <summary>
    /// Interface for staged projects.
    /// </summary>
    public interface ICAD3DStagedProject : ICAD3DProject, IStagedProject, IProjectDependency
    {
        /// <summary>
        /// Applies changes for the given stages.
        /// </summary>
        void UpdateStages(List<Stage> update_stages);
    }

    /// <summary>
    /// Interface for projects validating their external geometries.
    /// </summary>
    public interface IExternalValidatedProject
    {
        /// <summary>
        /// Returns false when validation fails, with the reason placed in msg.
        /// </summary>
        bool ValidateExternalGeometries(out string msg);
    }
}
