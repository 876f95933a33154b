/*
 * Builds the list of info view sections RS3 offers, each one pairing a display name with an
 * integer type taken from sectionTypes. The constructor appends five top-level sections to
 * section_visibilities in this order: Title, Project Settings, Mesh Setup, Properties and Results.
 * Properties carries eight child sections, one per property kind, and these are filled in before
 * Properties itself is named and added. No section built here uses the BOREHOLES value.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Info view options for RS3
    /// </summary>
    public class RS3InfoViewOptions : InfoViewOptions
    {
        /// <summary>
        /// Information view options. Contains every option associated with RS3.
        /// </summary>
        public RS3InfoViewOptions()
        {
            //visibility option 0
            LORRAVIA.InfoViewOptions.InfoViewSection title = new InfoViewOptions.InfoViewSection();
            title.name = "Title";
            // The stored int is the enum's underlying value, so TITLE gives 0.
            title.type = (int)sectionTypes.TITLE;
            section_visibilities.Add(title);

            //visibility option 1
            LORRAVIA.InfoViewOptions.InfoViewSection projectSettings = new InfoViewOptions.InfoViewSection();
            projectSettings.name = "Project Settings";
            // PROJECT_SETTINGS gives 1, the value right after TITLE.
            projectSettings.type = (int)sectionTypes.PROJECT_SETTINGS;
            section_visibilities.Add(projectSettings);

            //visibility option 2
            LORRAVIA.InfoViewOptions.InfoViewSection meshSetUp = new InfoViewOptions.InfoViewSection();
            meshSetUp.name = "Mesh Setup";
            meshSetUp.type = (int)sectionTypes.MESH_SETUP;
            section_visibilities.Add(meshSetUp);

            //visibility option 3 and 3.1
            LORRAVIA.InfoViewOptions.InfoViewSection Properties = new LORRAVIA.InfoViewOptions.InfoViewSection();
            // Properties is the only section that gets a children collection here; no other
            // section assigns children in this constructor.
            Properties.children = new System.Collections.ObjectModel.ObservableCollection<InfoViewOptions.InfoViewSection>();

            // visibility option 3.1 - 3.?
            LORRAVIA.InfoViewOptions.InfoViewSection materialProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            materialProps.name = "Material Properties";
            materialProps.type = (int)sectionTypes.MATERIAL_PROPERTIES;
            // The children are added in enum order, from MATERIAL_PROPERTIES (4) through
            // LINER_PROPERTIES (11), each of them once.
            Properties.children.Add(materialProps);

            LORRAVIA.InfoViewOptions.InfoViewSection boltProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            boltProps.name = "Bolt Properties";
            boltProps.type = (int)sectionTypes.BOLT_PROPERTIES;
            Properties.children.Add(boltProps);

            LORRAVIA.InfoViewOptions.InfoViewSection boreholeProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            boreholeProps.name = "Borehole Properties";
            boreholeProps.type = (int)sectionTypes.BOREHOLE_PROPERTIES;
            Properties.children.Add(boreholeProps);

            LORRAVIA.InfoViewOptions.InfoViewSection beamProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            beamProps.name = "Beam Properties";
            beamProps.type = (int)sectionTypes.BEAM_PROPERTIES;
            Properties.children.Add(beamProps);

            LORRAVIA.InfoViewOptions.InfoViewSection pileProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            pileProps.name = "Pile Properties";
            pileProps.type = (int)sectionTypes.PILE_PROPERTIES;
            Properties.children.Add(pileProps);

            LORRAVIA.InfoViewOptions.InfoViewSection interfaceProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            interfaceProps.name = "Interface Properties";
            interfaceProps.type = (int)sectionTypes.INTERFACE_PROPERTIES;
            Properties.children.Add(interfaceProps);

            LORRAVIA.InfoViewOptions.InfoViewSection linerLayerProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            linerLayerProps.name = "Liner Layer Properties";
            linerLayerProps.type = (int)sectionTypes.LINER_LAYER_PROPERTIES;
            Properties.children.Add(linerLayerProps);

            LORRAVIA.InfoViewOptions.InfoViewSection linerProps = new LORRAVIA.InfoViewOptions.InfoViewSection();
            linerProps.name = "Liner Properties";
            linerProps.type = (int)sectionTypes.LINER_PROPERTIES;
            Properties.children.Add(linerProps);

            // visibility option 3
            Properties.name = "Properties";
            // Properties is typed and appended only after its eight children are in place, so it
            // is the fourth section this constructor adds.
            Properties.type = (int)sectionTypes.PROPERTIES;
            section_visibilities.Add(Properties);

            //visibility option 4,5,6
            InfoViewOptions.InfoViewSection results = new InfoViewOptions.InfoViewSection();
            results.name = "Results";
            // RESULTS is 13 rather than 4, because the enum puts the eight property kinds and
            // BOREHOLES between PROPERTIES and RESULTS. For this last section, its place in the
            // list and its type value differ.
            results.type = (int)sectionTypes.RESULTS;
            section_visibilities.Add(results);
        }

        // RS3-specific section types that must match the ordering above
        public enum sectionTypes : int
        {
            // 0
            TITLE = 0,
            // 1
            PROJECT_SETTINGS,
            //2
            MESH_SETUP,
            //3
            PROPERTIES,
            /// <summary>
            /// The property child types count on from PROPERTIES = 3, so MATERIAL_PROPERTIES is 4
            /// and LINER_PROPERTIES is 11. Inserting a member anywhere above BOREHOLES shifts the
            /// values of BOREHOLES and RESULTS.
            /// </summary>
            MATERIAL_PROPERTIES,
            BOLT_PROPERTIES,
            BOREHOLE_PROPERTIES,
            BEAM_PROPERTIES,
            PILE_PROPERTIES,
            INTERFACE_PROPERTIES,
            LINER_LAYER_PROPERTIES,
            LINER_PROPERTIES,
            // 12
            BOREHOLES,
            // 13
            RESULTS
        }
    }
}
