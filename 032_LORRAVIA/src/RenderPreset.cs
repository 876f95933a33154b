namespace LORRAVIA {
    public class RenderPreset : ThemeModel {
        /// <summary>
        /// RenderParams is created here and never reassigned outside this class, so callers can
        /// rely on it being non-null.
        /// </summary>
        public RenderPreset(){
            //Create an instance of ViewportLayoutParameters just to contain Lights and DisplayStyles.
            //The view modes also containing a ViewportLayoutParameters are just here for access - their actual rendering parameters shouldn't be changed
            RenderParams = new ViewportLayoutParameters();
        }

        /// <summary>
        /// Copies the persistence parameters from another render preset 
        /// DOES NOT COPY THE NAME - do this manually
        /// </summary>
        public void CopySettings(RenderPreset that) {
            base.CopySettings(that);
            RenderParams.Copy(that.RenderParams);
        }

        /// <summary>
        /// Lights and Wireframe settings
        /// </summary>
        public ViewportLayoutParameters RenderParams { get; private set; }

        /// <summary>
        /// The XML element holds both the base theme data and the four render sections side by
        /// side, read in the same order they are written by toXML.
        /// </summary>
        public override void fromXML(XObjectElement xml_element) {
            //base
            base.fromXML(xml_element);

            //those of this class
            RenderParams.RenderPresetFromXML(xml_element);
        }

        public override void toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc) {
            //base
            base.toXML(xml_element, xDoc);

            //those of this class
            RenderParams.RenderPresetToXML(xml_element, xDoc);
        }
    }
}
