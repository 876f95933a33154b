/*
 * Abstract base for a tree of sequence models: each node keeps a parent object, a list of child
 * sequences, and two entity lists, Planar3D and Geometry3D. SetTunnel walks up the parent chain to
 * the TunnelDesignModel, which supplies the project, the design ID and unique names.
 * copyProperties clones the entities and deep-clones each child with this node as its new parent.
 * toXML stores entity clones in the document's ArbitraryData under keys built from the ID and an
 * index, and writes the children as nested elements. fromXML reads the entities back by the same
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using System.Xml.Serialization;
using LORRAVIA;

namespace TunnelDesigner
{
    public abstract class SequenceModel : PropertyData
    {
        protected List<SequenceModel> _Sequences = new List<SequenceModel>();
        /// <summary>
        /// The staged project comes from the parent when the parent is a PropertyData, and is null
        /// otherwise. _ParentSequence must be set before SetTunnel, because SetTunnel starts its
        /// walk from it.
        /// </summary>
        public SequenceModel(string name, SequenceType type, object parentModel) :
            base(name, ColourManagement.ConvertColour(System.Drawing.Color.White), "", (parentModel as PropertyData)?.StagedProject)
        {
            _ParentSequence = parentModel;
            Type = type;
            Planar3D = new List<Entity>();
            Geometry3D = new List<Entity>();
            SetTunnel();
        }
        /// <summary>
        /// copyProperties is virtual, so a derived override runs here before the derived
        /// constructor's body. SetTunnel runs afterwards and resolves _Tunnel from the new parent,
        /// not from the source's parent.
        /// </summary>
        public SequenceModel(SequenceModel other,object parentModel):
            base(other, (parentModel as PropertyData)?.StagedProject,false)
        {
            _ParentSequence = parentModel;            
            copyProperties(other);
            SetTunnel();
        }

        public ICAD3DStagedProject CADStagedProject
        {
            get
            {
                return _Tunnel.CADStagedProject;
            }
        }

        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Only a changed name is registered. The tunnel's name set returns a unique name
                // for this ID, so the stored name can differ from the value assigned.
                if (Name != value)
                {
                    base.Name = _Tunnel.SequenceNames.AddOrMakeUniqueName(ID, value);
                }
            }
        }


        public string DesignID { get { return _Tunnel.ID; } }
        public SequenceType Type { get; protected set; }
        public virtual IList<Entity> Planar3D { get; protected set; }
        public virtual IList<Entity> Geometry3D { get; protected set; }
        /// <summary>
        /// A read-only view over the live list, so later AddSequence and RemoveSequence calls show
        /// through it.
        /// </summary>
        public IReadOnlyList<SequenceModel> Sequences { get { return _Sequences.AsReadOnly(); } }
        public void AddSequence(SequenceModel s) { _Sequences.Add(s); }
        public void RemoveSequence(SequenceModel s) { _Sequences.Remove(s); }
        /// <summary>
        /// A child removes itself from its parent's list; a node whose parent is not a
        /// SequenceModel asks the tunnel to drop it.
        /// </summary>
        public virtual void RemoveSelf()
        {
            if (_ParentSequence is SequenceModel)
            {
                (_ParentSequence as SequenceModel)?.RemoveSequence(this);
            }
            else
            {
                _Tunnel.RemoveSequenceModel(this);
            }
        }
        public void ClearSequence() { _Sequences.Clear(); }
        /// <summary>
        /// Returns true when there are children or when either entity list exists, even if it is
        /// empty; an empty non-null Planar3D still gives true. Entities are only taken out of the
        /// lists, not disposed as they are in CleanUp.
        /// </summary>
        public virtual bool Clear()
        {
            var hasSequencesOrLists = _Sequences.Any() || Planar3D != null || Geometry3D != null;
            if (hasSequencesOrLists)
            {
                _Sequences.Clear();
                Planar3D?.Clear();
                Geometry3D?.Clear();
            }
            return hasSequencesOrLists;
        }
        public override void copyProperties(PropertyData other)
        {
            if (other is SequenceModel is false)
            {
                return;
            }

            Name = other.Name;
            Colour = other.Colour;
            SequenceModel m = (other as SequenceModel);
            Type = m.Type;

            // New lists are made so the copy never shares a list object with the source, and each
            // entity is cloned.
            Planar3D = new List<Entity>();
            Geometry3D = new List<Entity>();

            if (m.Planar3D != null)
            {
                foreach (var P in m.Planar3D)
                {
                    Planar3D.Add(P.Clone() as Entity);
                }
            }
            if (m.Geometry3D != null)
            {
                foreach (var G in m.Geometry3D)
                {
                    Geometry3D.Add(G.Clone() as Entity);
                }
            }
            // Each child is cloned with this node as its parent, so the child's own SetTunnel
            // walks up through this copy. The clones are appended after any children already
            // present.
            foreach (var item in m._Sequences)
            {
                _Sequences.Add((item.DeepClone(this)) as SequenceModel);
            }
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            // The current Type serves as the default, so a missing entry keeps it.
            string v_str = xData.Item("Type", EnumViewConverter.GetEnumFileLabel(Type));
            Type = (SequenceType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SequenceType), v_str);
            // A count of zero leaves the current lists in place. Indexes whose key is absent from
            // ArbitraryData are skipped, so a list can end up shorter than its stored count.
            int g3dcount = xData.Item("Geometry3DCount",0);
            if (g3dcount>0)
            {
                Geometry3D = new List<Entity>(g3dcount);
                for (int ig3d = 0; ig3d < g3dcount; ig3d++)
                {
                    if(xDoc.ArbitraryData.ContainsKey("<!Tunnel>"+ID+"Geometry3D"+ig3d.ToString()))
                    {
                        var g3d = xDoc.ArbitraryData["<!Tunnel>" + ID + "Geometry3D" + ig3d.ToString()] as Entity;
                        Geometry3D.Add(g3d);
                    }
                }
            }
            int p3dcount = xData.Item("Planar3DCount", 0);
            if (p3dcount>0)
            {

                Planar3D = new List<Entity>(p3dcount);
                for (int ip3d = 0; ip3d < p3dcount; ip3d++)
                {
                    if(xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "Planar3D" + ip3d.ToString()))
                    {
                        var p3d = xDoc.ArbitraryData["<!Tunnel>" + ID + "Planar3D" + ip3d.ToString()] as Entity;
                        Planar3D.Add(p3d);
                    }
                }
            }
        }
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("Type", EnumViewConverter.GetEnumFileLabel(Type));
            xData.Item("Geometry3DCount", Geometry3D == null ? 0 : Geometry3D.Count);
            xData.Item("Planar3DCount", Planar3D == null ? 0 : Planar3D.Count);
            if (Geometry3D != null)
            {
                for (int ig3d = 0; ig3d < Geometry3D.Count; ig3d++)
                {
                    // Clones are stored, so the saved entities are separate from the live ones.
                    // The keys follow the same prefix, ID, list name and index pattern that
                    // fromXML looks up.
                    xDoc.ArbitraryData["<!Tunnel>" + ID + "Geometry3D"+ig3d.ToString()] = Geometry3D[ig3d].Clone();
                }
            }
            if (Planar3D != null)
            {
                for (int ip3d = 0; ip3d < Planar3D.Count; ip3d++)
                {
                    xDoc.ArbitraryData["<!Tunnel>" + ID + "Planar3D" + ip3d.ToString()] = Planar3D[ip3d].Clone();
                }
            }

            //TunnelID and ID shuld be the same...as we have sequence set
            xData.Item("TunnelSequenceID", ID); ;
            xData.Item("_SequencingCount", _Sequences.Count);

            XObjectElement t_xml = new XObjectElement("SequenceDataTypeList", typeof(List<SequenceModel>));

            foreach (var item in _Sequences)
            {
                var type = item.GetType();
                XObjectElement item_xml = new XObjectElement("SequenceDataChunk", type);
                // The element's value type is the FileLabel when one is set, and otherwise the
                // runtime type name.
                if (item.FileLabel == "")
                {
                    item_xml.ValueType = item.GetType().ToString();
                }
                else
                {
                    item_xml.ValueType = item.FileLabel;
                }
                t_xml.Add(item.toXML(item_xml, xDoc));
            }

            xData.Add(t_xml);

            return xData;
        }

        public abstract object DeepClone(Object parentModel);

        //ReApply this item to new excavations provided set
        //generate new results
        //overrides must be careful not to reinit parameters
        public abstract bool ReApply(object args, out string msgs);
        protected void OnPreviewStagesChange(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        { }
        protected void OnStagesChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        { }

        /// <summary>
        /// Every planar and 3D entity receives the same colour, passed through
        /// Aux.DefaultTransparency.
        /// </summary>
        protected void UpdateGeometryColour(System.Windows.Media.Color colour)
        {
            if (Planar3D != null)
            {
                foreach (var item in Planar3D)
                {
                    item.Color = Aux.DefaultTransparency(colour);
                }
            }
            if (Geometry3D != null)
            {
                foreach (var item in Geometry3D)
                {
                    item.Color = Aux.DefaultTransparency(colour);
                }
            }
        }

        protected object _ParentSequence { get; private set; }
        protected TunnelDesignModel _Tunnel { get; private set; }

        //After any FromXML, clone must be generated
        public void SetTunnel()
        {
            // _Tunnel is reset first, so it ends up null when the chain stops at a parent that is
            // neither a SequenceModel nor a TunnelDesignModel, or after 1000 steps. Example: a
            // node whose parent sequence sits directly under the tunnel needs one step up; a node
            // whose parent is the tunnel needs none.
            _Tunnel = null;
            int i = 0, maxitem = 1000;
            object m0 = _ParentSequence;
            for (; !(m0 is TunnelDesignModel) && (m0 is SequenceModel) && i < maxitem; i++)
            {
                m0 = (m0 as SequenceModel)._ParentSequence;
            }
            if (m0 is TunnelDesignModel)
            {
                _Tunnel = m0 as TunnelDesignModel;
            }
        }

        public virtual void CleanUp()
        {
            // Only the Geometry3D entities are disposed and removed; Planar3D is left as it is,
            // and null entries are skipped.
            if (Geometry3D == null)
            {
                return;
            }
            foreach (var item in Geometry3D)
            {
                item?.Dispose();
            }
            Geometry3D.Clear();
        }
    }
}
