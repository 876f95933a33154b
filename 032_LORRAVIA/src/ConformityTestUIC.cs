using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public partial class DeveloperCommands : CommandList
    {
        /// <summary>
        /// Tests whether the selected geometries together form a conforming mesh: one that cleans,
        /// has a skin, and whose skin is one connected group. The result is shown in a message.
        /// </summary>
        public class ConformityTestUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public ConformityTestUIC(Workspace context) : base(context) { }

            public override void Execute(object parameter)
            {
                var nodes = UID2GN.Values.Cast<IGraphGeometryNode>().ToList();
                string names = string.Join(", ", UID2GN.Values.Select(gn => gn.Name));
                if (Geometer.CheckConformity(nodes, out _))
                {
                    MessageBox.Show(names + " conform.");
                }
                else
                {
                    MessageBox.Show(names + " do not conform.");
                }
            }
        }
    }
}
