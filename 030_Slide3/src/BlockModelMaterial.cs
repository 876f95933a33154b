using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Class that contains material data for the Block Model tab of the Geomaterial Properties window.
    /// This class has only one data field: a material property.
    /// The material property in this class is created based on information in the Block Model.
    /// It creates a tree so that the Material properties in the Block Model tab of Geomaterial Properties
    /// can be displayed and be editable.
    /// </summary>
    public class BlockModelMaterial : IRFCProperty
    {
        /// <summary>
        /// One of material properties in the GeoMaterial catalogue,
        /// which is defined in the Material tab of the GeoMaterial Properties.
        /// </summary>
        [DisplayProperty("Material", "Mat")]
        [DisplayName("Material")]
        [PropertyDataProperty]
        public PropertyData Mat { get; set; }

        /// <summary>
        /// Constructor of the class. MaterialData needs to be passed in.
        /// </summary>
        /// <param name="mat">material property</param>
        public BlockModelMaterial(PropertyData mat)
        {
            Mat = mat;
        }

        /// <summary>
        /// Builds a property tree (RFCPropertyTree) using material property (MAterialData)
        /// </summary>
        /// <param name="proj">project file</param>
        /// <returns></returns>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            // This tree gets accessed from the Properties class, so the convenience methods in this class take this project as a (more general) argument
            // The conversion between these two formats is not too difficult
            SlideProject project = proj as SlideProject;

            // Create this property's tree. This is a covariant tree.
            var tree = new RFCPropertyTree(this);

            if (project != null)
            {
                // With no SlideProject, the tree has no Mat node.
                tree.AddNodeToRoot("Mat");
            }

            // Return the tree
            return tree;
        }
    }
}
