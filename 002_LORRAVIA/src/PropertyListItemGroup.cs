/*
 * Describes one group in a property list, with a name and an icon source. Each of the three
 * constructors fills a different source for the group's content: a ready-made tree node, a backing
 * property object with a handler that builds its tree, or a data-template resource name with
 * initialization parameters. Members that a given constructor does not set keep their defaults.
 */
namespace LORRAVIA
{
    public class PropertyListItemGroup
    {
        /// <summary>
        /// Given a staged project, the handler returns the RFCPropertyTree to show for the group.
        /// This allows the tree to be rebuilt from the current project instead of being fixed when
        /// the group is built.
        /// </summary>
        public delegate RFCPropertyTree regenerateTreeHandler(IStagedProject proj);
        public string Name { get; set; }
        public string IconSource { get; set; }
        public RFCTreeNode groupNode { get; set; }

        public IRFCProperty groupBackingClass { get; set; }
        public regenerateTreeHandler handler { get; set; }

        public bool showSearchBox { get; set; }
        public string user_control_resource { get; set; }

        public object[] intializing_parameters { get; set; }

        public PropertyListItemGroup(string _name, string _iconSource, RFCTreeNode _groupNode, bool _showSearchBox = false)
        {
            Name = _name;
            IconSource = _iconSource;
            groupNode = _groupNode;
            showSearchBox = _showSearchBox;
        }
        public PropertyListItemGroup(string _name, string _iconSource, IRFCProperty _groupBackingClass, regenerateTreeHandler _handler, bool _showSearchBox = false)
        {
            Name = _name;
            IconSource = _iconSource;
            groupBackingClass = _groupBackingClass;
            handler = _handler;
            showSearchBox = _showSearchBox;
        }

        /// <summary>
        /// A resource-based group never shows a search box; the other two constructors let the
        /// caller choose.
        /// </summary>
        public PropertyListItemGroup(string _name, string _iconSource, string userControlDataTemplateResource, object[] initParams)
        {
            Name = _name;
            IconSource = _iconSource;
            user_control_resource = userControlDataTemplateResource;
            intializing_parameters = initParams;
            showSearchBox = false;
        }

    }
}
