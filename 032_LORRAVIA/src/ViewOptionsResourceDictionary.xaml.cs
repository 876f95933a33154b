/*
 * A click handler kept in a resource dictionary that edits an annotation's text. It walks from the
 * clicked element's templated parent to the ViewOptionsHelper content and takes the annotation
 * node's text parameters. It then shows Annotation_TextWindow, owned by the main window, and on OK
 * copies the text and font settings back.
 */
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class ViewOptionsResourceDictionary : ResourceDictionary
    {
        public void Annotation_EditTextClick(object sender, RoutedEventArgs e)
        {
            AnnotationNodeView av = (((sender as FrameworkElement).TemplatedParent as ContentPresenter).Content as ViewOptionsHelper).initial_node_view as AnnotationNodeView;
            // If the helper's initial node view is not an AnnotationNodeView, the click does
            // nothing.
            if (av == null)
            {
                return;
            }
            AnnotationNode an = av.GeometryNode as AnnotationNode;

            Annotation_TextWindow annotation_text_Window = new Annotation_TextWindow(System.Windows.Application.Current.MainWindow);
            AnnotationWithTextParameters annotationWithTextParameters = an.Params as AnnotationWithTextParameters;
            annotation_text_Window.text = annotationWithTextParameters.text;
            // GetValueOrDefault turns a null result into false, so a cancelled dialog leaves the
            // parameters unchanged.
            if (annotation_text_Window.ShowDialog().GetValueOrDefault())
            {
                annotationWithTextParameters.text = annotation_text_Window.text;
                annotationWithTextParameters.font_name = annotation_text_Window.font_name;
                annotationWithTextParameters.font_style = annotation_text_Window.font_style;
                annotationWithTextParameters.font_size = annotation_text_Window.font_size;
            }
        }
    }
}
