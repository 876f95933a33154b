using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// The polyline is copied when the editor exits, and only after that does the exit handler run,
    /// so readers of polylinePoints in the handler see the final vertices.
    /// </summary>
    public class DrawPolylineVM : GenericViewModel.ViewModelBase
    {
        protected PolylineEditor editor_;

        /// <param name="exitHandler">Handler that gets called when the editor is exited and data is ready to be worked with.</param>
        public DrawPolylineVM(EventHandler exitHandler = null)
        {
            editorExitHandler = exitHandler;
        }

        public bool editorCanceled { get; set; }

        protected event EventHandler editorExitHandler;

        /// <summary>
        /// Method to start drawing a polyline in the viewport. Finished and all data ready on editor exit. This handler is set via the constructor parameter exitHandler.
        /// </summary>
        public void StartDrawPolyline(CAD3DProject proj,
                                      PolylineEditor editor,
                                      PolylineTypeEnum polylineTypeEnum,
                                      string role,
                                      bool enable_guides = true,
                                      bool shouldCreateGeometryNode = false)
        {
            // Saves the current operation so it can be restored once drawing ends.
            proj.PreviousOperation = proj.ActiveOperation;

            editor.OnPolylineEditorExit = OnEditorExit;
            editor.BeginEditor("Polyline", role, enable_guides, polylineTypeEnum);
        }

        /// <summary>
        /// OnEditorExit callback from <see cref="PolylineEditor"/>.
        /// Sets the points, cleans up, and emits a custom event handler.
        /// </summary>
        protected void OnEditorExit(Polyline2 polyline, GeometryNode geomNode, PolylineEditor editor)
        {
            // Copied before Cleanup, which may clear the editor's polyline.
            polylinePoints = new List<devDept.Geometry.Point3D>(editor.Polyline.Vertices);

            editor.Cleanup();
            // Listeners should check this flag before trusting polylinePoints.
            editorCanceled = editor.bWasCanceled;

            // The handler is called with null event args; all results are read from this object.
            editorExitHandler?.Invoke(this, null);
        }

        #region Properties
        public List<devDept.Geometry.Point3D> polylinePoints { get; private set; }
        #endregion
    }
}
