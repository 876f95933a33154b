/*
 * Builds the default tree of info-view sections in the constructor. The top level holds Title,
 * Project Settings, Surface Options, Properties and Results, in that order. Properties holds
 * Material Properties, Bolt Properties, Loading, Seismic and Boreholes as its children. Each
 * section records its enum value as an int in type.
 */
using LORRAVIA;
using System.Collections.ObjectModel;

namespace Slide3
{
    public class SlideInfoViewOptions : InfoViewOptions
    {
        /// <summary>
        /// These values are stored as ints in each section's type. Inserting a member before
        /// existing ones shifts the numbers of all the members after it.
        /// </summary>
        public enum sectionTypes
        {
            TITLE,
            PROJECT_SETTINGS,
            MESH_SETUP,
            PROPERTIES,
            MATERIAL_PROPERTIES,
            BOLT_PROPERTIES,
            RESULTS,
            LOADING,
            SEISMIC,
            BOREHOLES,
            SURFACE_OPTIONS
        }

        public SlideInfoViewOptions() : base()
        {
            InfoViewSection sec;

            //Title
            sec = new InfoViewSection(); //Just Title
            sec.name = "Title"; sec.type = (int)sectionTypes.TITLE;
            section_visibilities.Add(sec);

            //Project Settings
            sec = new InfoViewSection(); //Just Project Settings
            sec.name = "Project Settings"; sec.type = (int)sectionTypes.PROJECT_SETTINGS;
            section_visibilities.Add(sec);

            //Surface Options
            sec = new InfoViewSection(); //Just Surface Options
            sec.name = "Surface Options"; sec.type = (int)sectionTypes.SURFACE_OPTIONS;
            section_visibilities.Add(sec);

            //Properties
            InfoViewSection propRoot = new InfoViewSection();
            // The children collection must exist before sections can be added to it.
            propRoot.children = new ObservableCollection<InfoViewSection>();

            //Properties - Material Properties
            sec = new InfoViewSection();
            sec.name = "Material Properties"; sec.type = (int)sectionTypes.MATERIAL_PROPERTIES;
            propRoot.children.Add(sec);

            //Properties - Bolt Properties
            sec = new InfoViewSection();
            sec.name = "Bolt Properties"; sec.type = (int)sectionTypes.BOLT_PROPERTIES;
            propRoot.children.Add(sec);

            //Properties - Root
            propRoot.name = "Properties"; propRoot.type = (int)sectionTypes.PROPERTIES;
            // propRoot goes into the top-level list before Loading, Seismic and Boreholes are
            // attached. Because the list holds a reference, those later children still appear
            // under Properties.
            section_visibilities.Add(propRoot); //Whole Properties Tree

            //Loading
            sec = new InfoViewSection(); //Just Loading
            sec.name = "Loading"; sec.type = (int)sectionTypes.LOADING;
            // Added to propRoot.children rather than section_visibilities, so Loading sits under
            // Properties after Bolt Properties.
            propRoot.children.Add(sec);
            
            //Seismic
            sec = new InfoViewSection(); //Just Seismic
            sec.name = "Seismic"; sec.type = (int)sectionTypes.SEISMIC;
            propRoot.children.Add(sec);

            //Borehole
            sec = new InfoViewSection(); //Just Borehole
            sec.name = "Boreholes"; sec.type = (int)sectionTypes.BOREHOLES;
            propRoot.children.Add(sec);

            //Results
            sec = new InfoViewSection(); //Just Results
            sec.name = "Results"; sec.type = (int)sectionTypes.RESULTS;
            // Results is the only top-level section added after Properties.
            section_visibilities.Add(sec);
        }
    }
}
