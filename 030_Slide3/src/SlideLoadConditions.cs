/*
 * Slide's load-condition property adds one load-action setting to the base load conditions and
 * carries it through copying, cloning and the XML round trip. toXML writes the base data, then a
 * fixed list of named items and three child load elements, and fromXML reads the same names back.
 * Load type, attachment and orientation are stored as integers, but the load action is stored as
 * its enum file label text.
 */
using System;

namespace Slide3
{
    public class SlideLoadConditions: LORRAVIA.LoadConditions
    {
        /// <summary>
        /// This is the only state the class adds. It is set through LoadAction, copied by
        /// copyProperties and Clone, and saved by name rather than by number.
        /// </summary>
        LORRAVIA.LoadConditions.eLoadAction _loadAction;

        public SlideLoadConditions( LORRAVIA.IStagedProject project, string name, LoadAttachmentType attachment) : base(project, name, attachment)
        {
        }

        public SlideLoadConditions(LORRAVIA.IStagedProject project) : base(project)
        {
        }

        public SlideLoadConditions(LORRAVIA.LoadConditions other, LORRAVIA.IStagedProject project) : base (other, project)
        {
        }

        /// <summary>
        /// The base copies the shared data first. The load action is copied only when the source is
        /// also a SlideLoadConditions; otherwise this object keeps its own. The field is written
        /// directly, so no LoadAction change notification is raised.
        /// </summary>
        public override void copyProperties(LORRAVIA.PropertyData other)
        {
            base.copyProperties(other);
            if (other != null && other is SlideLoadConditions)
            {
                SlideLoadConditions slideLoadConditions = other as SlideLoadConditions;
                _loadAction = slideLoadConditions._loadAction;
            }
        }

        public override object Clone()
        {
            // Built through the copy constructor so the clone uses this object's staged project.
            return new SlideLoadConditions(this, this.StagedProject);
        }

        public LORRAVIA.LoadConditions.eLoadAction LoadAction
        {
            get
            {
                return _loadAction;
            }
            set
            {
                _loadAction = value;
                // Raised on every set, even when the value is unchanged, because there is no
                // equality check.
                RaisePropertyChanged("LoadAction");
            }
        }

        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xLoadData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xLoadData, xDoc);
 
            // These enums are saved as their integer values, so reordering those enum members
            // would change what already saved files mean.
            xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);

            xLoadData.Add(UniformLoad.toXML(new LORRAVIA.XObjectElement("UniformLoad", UniformLoad.GetType()), xDoc));
            xLoadData.Add(NonUniformLoad.toXML(new LORRAVIA.XObjectElement("NonUniformLoad", NonUniformLoad.GetType()), xDoc));
            xLoadData.Add(ElevationLoad.toXML(new LORRAVIA.XObjectElement("ElevationLoad", ElevationLoad.GetType()), xDoc));

            xLoadData.Item("OrientationType", (int)_orientationType);
            xLoadData.Item("FlipOrientation", _flipOrientation);
            
            xLoadData.Item("VectorX", VectorX);
            xLoadData.Item("VectorY", VectorY);
            xLoadData.Item("VectorZ", VectorZ);

            xLoadData.Item("Trend", Trend);
            xLoadData.Item("Plunge", Plunge);

            xLoadData.Item("IsLoadExcessPP", IsLoadExcessPP);

            // Unlike the integer items above, the load action is written as its file label text,
            // which fromXML converts back by enum type.
            xLoadData.Item("LoadAction", LORRAVIA.EnumViewConverter.GetEnumFileLabel(LoadAction));

            return xLoadData;
        }

        public override void fromXML(LORRAVIA.XObjectElement xLoadData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);

            // Each read passes the field's current value as its fallback, so these keys must match
            // the names toXML writes.
            _loadTypeIndex = (LORRAVIA.LoadConditions.LoadType)xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
            _loadAttachment = (LORRAVIA.LoadConditions.LoadAttachmentType)xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);

            UniformLoad.fromXML(xLoadData.ObjectElement("UniformLoad"), xDoc);
            NonUniformLoad.fromXML(xLoadData.ObjectElement("NonUniformLoad"), xDoc);
            ElevationLoad.fromXML(xLoadData.ObjectElement("ElevationLoad"), xDoc);

            _orientationType = (LORRAVIA.LoadConditions.LoadOrientationType)xLoadData.Item("OrientationType", (int)_orientationType);
            _flipOrientation = xLoadData.Item("FlipOrientation", _flipOrientation);

            _vectorX = xLoadData.Item("VectorX", _vectorX);
            _vectorY = xLoadData.Item("VectorY", _vectorY);
            _vectorZ = xLoadData.Item("VectorZ", _vectorZ);

            _trend = xLoadData.Item("Trend", _trend);
            _plunge = xLoadData.Item("Plunge", _plunge);

            _isLoadExcessPP = xLoadData.Item("IsLoadExcessPP", _isLoadExcessPP);

            // Load Action
            string enumText = xLoadData.Item("LoadAction", string.Empty);
            _loadAction = (LORRAVIA.LoadConditions.eLoadAction)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(LORRAVIA.LoadConditions.eLoadAction), enumText);
        }

        /// <summary>
        /// Left empty, so load conditions do nothing when the project's stages change.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
        }
    }
}
