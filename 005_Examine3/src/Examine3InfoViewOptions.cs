/*
 * Builds the fixed set of info view sections for Examine3 by adding InfoViewSection entries to the
 * inherited section_visibilities collection when an instance is constructed. Each section gets a
 * display name and an int type taken from sectionTypes. The order of the Add calls sets the
 * top-level order: Title, Project Settings, Mesh Setup, Properties, Field Stress, Results.
 * Properties is the only section with children, holding Material Properties and Joint Properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// 1. Deprecate RFC.BucketFillingInfoViewControl.EditView(),
    /// and replace with this
    /// </summary>
    /// <remarks>
    /// <para>Revisions:</para>
    /// <para>2020-02-15: crafted from 
    /// RFC.BucketFillingInfoViewControl.EditView()</para>
    /// <para>2020-02-27: specific options container
    /// for Examine3</para>
    /// </remarks>
    public class Examine3InfoViewOptions: InfoViewOptions
    {
        // 2020-02-27: List all the section that we need

        /// <summary>
        /// Basic info view sections for Examine3
        /// </summary>
        public enum sectionTypes
        {
            /// <summary>
            /// Values are numbered from zero in declaration order and stored as int in each
            /// section's type, so TITLE is 0 and JOINT_PROPERTIES is 5; reordering members changes
            /// those stored numbers.
            /// </summary>
            TITLE,
            PROJECT_SETTINGS,
            MESH_SETUP,
            PROPERTIES,
            MATERIAL_PROPERTIES,
            JOINT_PROPERTIES,
            FIELD_STRESS,
            RESULTS,
        }


        /// <summary>
        /// Every new instance builds its own section objects, so changing one instance's sections
        /// leaves other instances unaffected.
        /// </summary>
        public Examine3InfoViewOptions()
            : base()
        {
            // Title, only at top level
            var sectionTitle = new InfoViewOptions.InfoViewSection()
            {
                name = "Title",
                type = (int)Examine3InfoViewOptions.sectionTypes.TITLE,
            };
            this.section_visibilities.Add(sectionTitle);

            // 2020-08-23: second
            var sectionProject = new InfoViewOptions.InfoViewSection()
            {
                name = "Project Settings",
                type = (int)Examine3InfoViewOptions.sectionTypes.PROJECT_SETTINGS,
            };
            this.section_visibilities.Add(sectionProject);

            // Mesh, only at top level
            var sectionMesh = new InfoViewOptions.InfoViewSection()
            {
                name = "Mesh Setup",
                type = (int)Examine3InfoViewOptions.sectionTypes.MESH_SETUP,
            };
            this.section_visibilities.Add(sectionMesh);



            // Properties, up to three levels
            var sectionProperties = new InfoViewOptions.InfoViewSection()
            {
                children = new ObservableCollection<InfoViewOptions.InfoViewSection>(),
            };
            // The variable is reused for both children, but a new object is created before each
            // Add, so the first child stays as it was added.
            var section_property = new InfoViewOptions.InfoViewSection()
            {
                name = "Material Properties",
                type = (int)Examine3InfoViewOptions.sectionTypes.MATERIAL_PROPERTIES,
            };
            sectionProperties.children.Add(section_property);

            section_property = new InfoViewOptions.InfoViewSection()
            {
                name = "Joint Properties",
                type = (int)Examine3InfoViewOptions.sectionTypes.JOINT_PROPERTIES,
            };
            sectionProperties.children.Add(section_property);

            // The name and type are set after the children are added, but still before the section
            // goes into section_visibilities on the next lines.
            sectionProperties.name = "Properties";
            sectionProperties.type = (int)Examine3InfoViewOptions.sectionTypes.PROPERTIES;
            // Only Properties goes into section_visibilities here; its two children are reached
            // through its children collection, not as top-level sections.
            this.section_visibilities.Add(sectionProperties);

            // 2020-08-23: third
            var sectionFieldStress = new InfoViewOptions.InfoViewSection()
            {
                name = "Field Stress",
                type = (int)Examine3InfoViewOptions.sectionTypes.FIELD_STRESS,
            };
            this.section_visibilities.Add(sectionFieldStress);

            // 2020-08-23: fourth
            var sectionResults = new InfoViewOptions.InfoViewSection()
            {
                name = "Results",
                type = (int)Examine3InfoViewOptions.sectionTypes.RESULTS,
            };
            this.section_visibilities.Add(sectionResults);
        }


    } // class

} // namespace
