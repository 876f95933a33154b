using System;
using System.Windows;
using System.Windows.Media;

namespace CADModelSpace
{
    /// <summary>
    /// Visual helpers of the model-space controls and tools: the locations of the icons they show,
    /// and a search of the visual tree.
    /// </summary>
    public static class AuxVisualElements
    {
        /// <summary>
        /// The pack URI of an SVG icon, <paramref name="folder"/>/<paramref name="fileName"/>, among
        /// the resources of <paramref name="assemblyName"/>. The suite builds as one assembly, so the
        /// icons of every former assembly are looked up in this one.
        /// </summary>
        public static string GetSVGRelativeURI(string assemblyName, string folder, string fileName)
        {
            string component = typeof(AuxVisualElements).Assembly.GetName().Name;
            return "pack://application:,,,/" + component + ";component/" + folder.Trim('/') + "/" + fileName;
        }

        /// <summary>
        /// The pack URI of an image resource of this assembly, given by its file name.
        /// </summary>
        public static Uri GetUriFromResource(string fileName)
        {
            string component = typeof(AuxVisualElements).Assembly.GetName().Name;
            return new Uri("pack://application:,,,/" + component + ";component/" + fileName);
        }

        /// <summary>
        /// The first element of type <typeparamref name="T"/> below <paramref name="parent"/> in the
        /// visual tree (depth first), or null when there is none. The WinForms control a
        /// WindowsFormsHost hosts (as the CAD controls are) counts as that host's child.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : class
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                if (child is System.Windows.Forms.Integration.WindowsFormsHost host && host.Child is T hosted)
                    return hosted;

                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }

            return null;
        }
    }
}
