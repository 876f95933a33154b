using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// The sections of a program's information view (report), as a tree. Each program derives its
    /// own options and fills section_visibilities with its sections in display order.
    /// </summary>
    public class InfoViewOptions
    {
        /// <summary>
        /// One section of the information view: its title, its type (the program's section enum
        /// value as an int) and, for a group such as Properties, its sub-sections.
        /// </summary>
        public class InfoViewSection
        {
            public string name;
            public int type;
            public ObservableCollection<InfoViewSection> children;
        }

        /// <summary>
        /// The top-level sections, in the order the information view shows them.
        /// </summary>
        public ObservableCollection<InfoViewSection> section_visibilities = new ObservableCollection<InfoViewSection>();
    }
}
