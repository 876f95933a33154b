/*
 * Gives access to the workspace's active document view model, active project, properties view and
 * selection view.
 */
namespace LORRAVIA
{
    public interface ICAD3DWorkspace
    {
        CADDocumentViewModel ActiveCADDocumentViewModel { get; }
        ICAD3DProject ActiveCADProject { get; }
        PropertiesViewModel EntityPropertiesView { get; }
        SelectViewModel SelectView { get; }
    }
}
