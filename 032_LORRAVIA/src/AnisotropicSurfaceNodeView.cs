/*
 * Provides a node view for an anisotropic surface, built entirely by the grouping base class,
 * along with a static helper that warns about generalized anisotropic materials whose referenced
 * surface no longer exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA
{
    public class AnisotropicSurfaceNodeView : GroupableNodeView, IParentNodeViewBeHidden, ITaggable
    {
        public AnisotropicSurfaceNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory)
                            : base(geometry,stageContext, cadContext, labelFactory,true)
        { }

        /// <summary>
        /// Puts each material name on its own line after the heading, but shows the message only
        /// when the list is non-empty, so an empty list produces no dialog.
        /// </summary>
        public static void ShowAnisotropicSurfaceWarning(List<string> changed_funcs) 
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("The following materials are generalized anisotropic and reference an anisotropic surface that does not exist. The anisotropy definition for them will be changed to Dip Direction:");
            foreach (string mat_name in changed_funcs) 
            {
                sb.AppendFormat("{0}\n", mat_name);
            }
            if (changed_funcs.Any()) { MessageBox.Show(sb.ToString()); }
        }
    }
}
