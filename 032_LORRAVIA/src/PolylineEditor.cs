/*
 * Runs one polyline editing session over a polyline collection and its commands. BeginEditor
 * switches the side panels, creates an operation through the collection, looks up its interaction,
 * enables its events, sets up the polyline and suspends viewport geometry updates. A change
 * handler then reacts to Cancel, Set Origin and Done, leaving through OnPolylineEditorExit and
 * forwarding any other change through OnPolylineChanged. Cleanup clears the collection's session
 * data and re-enables geometry updates, undoing what BeginEditor set.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class PolylineEditor : IGeometryUpdateSuppressable
    {
        protected Workspace _workspace;
        protected ICAD3DProject _project;
        protected PolylineCommands _commands;
        protected CADViewContext _cadViewContext;

        /// <summary>
        /// Null until BeginEditor creates an operation; Polyline and Options both read through it.
        /// </summary>
        public PolyOperation Operation { get; private set; }

        public Polyline2 Polyline
        {
            get
            {
                return Operation?.Poly;
            }
        }

        public DrawPolylineOptions Options
        {
            get
            {
                return Operation?.Op;
            }
        }

        public Polyline2Interaction Interaction { get; private set; }

        public PolylineCollection PolylineCollection
        {
            get
            {
                return _commands?.Polylines;
            }
        }

        protected virtual void AdjustViews()
        {
            var workspace = _workspace as CAD3DWorkspace;
            workspace.EntityPropertiesView.IsVisible = false;

            workspace.LineDrawView.IsVisible = true;
        }

        /// <summary>
        /// Called when Cancel or Done ends the session, with the polyline, the resulting geometry
        /// node or null, and this editor.
        /// </summary>
        public PolylineEditorExit OnPolylineEditorExit;
        public PolylineEditorPolylineChange OnPolylineChanged;

        public PolylineEditor(Workspace workspace, PolylineCommands polyCommands, CADViewContext cad_view_context)
        {
            _workspace = workspace;
            _project = workspace.ActiveProject as ICAD3DProject;
            _commands = polyCommands;
            _cadViewContext = cad_view_context;
        }
        
        public void BeginEditor(string newPolyName, string newPolyRole, bool enableGuides, PolylineTypeEnum polylineType, bool shouldCreateGeomNode)
        {
            // Runs before the null checks, so the panels switch even when no operation gets
            // created.
            AdjustViews();

            if (_commands.Polylines == null)
                return;

            Operation = this.PolylineCollection.CreatePolylineOperation(newPolyName, newPolyRole, polylineType, shouldCreateGeomNode);
            if (Operation == null)
                return;
            // Looks up the interaction the collection holds for this polyline and casts it to
            // Polyline2Interaction.
            Interaction = (Polyline2Interaction)this.PolylineCollection.PolylineInteractionMap[Operation.Poly];

            _commands.EnableEvents(Interaction, true);

            if (Polyline == null)
                return;

            // Geometry updates are suppressed only if setup reaches the end of this method.
            Polyline.MinNumVertices = 1;
            Polyline.PropertyChangedExtended += OnPolylineChangedHandler;
            Polyline.IsEnabled = enableGuides;

            Options.PolylineType = polylineType;

            SuppressGeometryUpdate();
        }
        public void UpdateOptionsWindow()
        {
            this.PolylineCollection.RaiseUpdateOptionsWindowProperty();
        }
        public bool bWasCanceled { get; set; }

        private void OnPolylineChangedHandler(object sender, PropertyChangedExtendedEventArgs args)
        {
            Polyline2 poly = (Polyline2)sender;
            if (args.PropertyName == "Cancel") 
            {
                // Unsubscribes before calling the exit delegate so no later event reaches this
                // handler, and exits with a null node.
                bWasCanceled = true;
                poly.PropertyChangedExtended -= OnPolylineChangedHandler;
                OnPolylineEditorExit(poly, null, this);
                return;
            }
            else if (args.PropertyName == "Set Origin")
            {
                // Uses a clone of the current guide point; when there is no guide or guide point,
                // the previous origin stays.
                Options.PlaneOrigin = _project.GeomGraph.GeometryDisplayControl.Guide?.GuidePoint?.Clone() as Point3D ?? Options.PlaneOrigin;
                OnPolylineChanged?.Invoke(poly, args.PropertyName, this);
                return;
            }
            //update the polyline when "Done" is invoked
            else if (args.PropertyName == "Done") 
            {
                GeometryNode updatedGeomNode = null;
                //  When a geometry node is created, hand over the 
                //  last polyline geometry
                if (this.PolylineCollection.GetCurrentPolylineOperation().ShouldCreateGeomNode)
                {
                    updatedGeomNode = this.PolylineCollection.GetPolylineGeometries()?.Last();
                }
                else // Normal polyline, without creation of a geometry node
                {
                    var newPoints = this.PolylineCollection.GetUserData("polyline_verts_key") as List<Point3D>;
                    if (newPoints != null)
                    {
                        poly.Vertices = newPoints;
                    }
                }

                //clean up events
                poly.PropertyChangedExtended -= OnPolylineChangedHandler;
                OnPolylineEditorExit(poly, updatedGeomNode, this);
                return;
            }
            
            // Names other than Cancel, Set Origin and Done are forwarded unchanged.
            OnPolylineChanged?.Invoke(poly, args.PropertyName, this);
        }

        public virtual void Cleanup()
        {
            //remove the polyline geometries
            this.PolylineCollection.ClearPolylineGeometries();
            // Clears the user data that Done reads, so Done must run before Cleanup for those
            // vertices to be applied.
            this.PolylineCollection.ClearUserData();
            _cadViewContext?.RestoreViewSettings();
            RecoverGeometryUpdate();
        }

        #region Suppression of Geometry Update
        /// <summary>
        /// A plain flag on the viewport: one call to RecoverGeometryUpdate re-enables updates
        /// regardless of how many times this was called.
        /// </summary>
        public void SuppressGeometryUpdate()
        {
            _cadViewContext.ViewportLayout.EnableGeometryUpdate = false;
        }
        public void RecoverGeometryUpdate()
        {
            _cadViewContext.ViewportLayout.EnableGeometryUpdate = true;
        }
        #endregion
    }
}
