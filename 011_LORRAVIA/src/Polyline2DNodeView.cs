/*
 * Views one polyline node as a single LORRAVIA2DPolylineEntity, which the factory builds after
 * construction, and reacts to display-setting changes. A change to a property relevant to the
 * node's type reports a geometry change, and a theme change re-applies themed colors. The
 * subscription made in the constructor is removed in disconnectListeners.
 */
using System.Collections.Generic;
using System;
namespace LORRAVIA {
    public class Polyline2DNodeView : CAD2DNodeViewModel {
        public Polyline2DNode PolylineNode {
            get {
                return (Polyline2DNode) Node;
            }
        }
        /// <summary>
        /// Computed once from the node's runtime type, so later display changes are filtered
        /// against a fixed list.
        /// </summary>
        private readonly System.Collections.Generic.List<string> relevant_display_params;
        protected Polyline2DNodeView(Polyline2DNode polylineNode, CAD2DViewContext viewContext) : base(polylineNode, viewContext, null) {
            this.relevant_display_params = CAD2DDisplaySettings.getRelevantParamsPerType(polylineNode.GetType());
            // The display-settings subscription is removed in disconnectListeners.
            viewContext.DisplaySettings.PropertyChangedExtended += DisplaySettings_PropertyChanged;

        }
        /// <summary>
        /// Temp nodes get the TempPolyline2DNodeView subclass. ConstructEntity runs only after the
        /// constructor has finished, so an override of it sees a fully built subclass.
        /// </summary>
        public static Polyline2DNodeView createPolyline2DNodeView(Polyline2DNode polylineNode, CAD2DViewContext viewContext) {
            Polyline2DNodeView retval = null;
            if (polylineNode is TempPolyline2DNode tempNode) {
                retval = new TempPolyline2DNodeView(tempNode, viewContext);
            } else {
                retval = new Polyline2DNodeView(polylineNode, viewContext);
            }
            retval.ConstructEntity();

            return retval;
        }
        protected override void disconnectListeners() {
            base.disconnectListeners();
            this.CAD2DViewContext.DisplaySettings.PropertyChangedExtended -= DisplaySettings_PropertyChanged;
        }
        /// <summary>
        /// Relevant properties are checked first, so a relevant name never reaches the theme
        /// branch; the theme branch also needs entDisplaySettings to be non-null.
        /// </summary>
        private void DisplaySettings_PropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (this.relevant_display_params.Contains(args.PropertyName)) {
                this.ViewedGeometryChanged?.Invoke(this);
            } else if (entDisplaySettings != null && args.PropertyName == "themeChanged") {
                this.CAD2DViewContext.DisplaySettings.set_themed_colors(entDisplaySettings);
            }
        }
        protected virtual void ConstructEntity() {
            this.ViewedEntities.Add(new LORRAVIA2DPolylineEntity(this.PolylineNode.Polyline, this.PolylineNode, this.CAD2DViewContext, null));

            this.ViewedEntities.ForceNotification();

        }
    }


}
