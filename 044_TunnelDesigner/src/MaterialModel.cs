/*
 * Describes one material assignment along a tunnel: a default material ID, distances D0 and D1, a
 * MinD to MaxD range on the tunnel path, and a list of stage number and material ID pairs. The
 * constructors, fromXML and copyProperties all pass staging through SetStaging, which filters and
 * sorts it. toXML and fromXML round-trip every field, converting IDs with ConverExcavationID on
 * write and ConverExcavationIDBack on read.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace TunnelDesigner
{
    public class MaterialModel : SequenceModel
    {
        public MaterialModel(MaterialSequenceModel s,
            string name, List<Tuple<int, string>> staging, 
            IList<Entity> planarSection = null, IList<Entity> geometry = null,
            double d0 = 0.0, double d1 = 0.0, double minD = -1.0, double maxD = -1.0) : base(name, SequenceType.MATERIAL, s)
        {
            FileLabel = "MaterialModel";

            // The default material starts as the parent sequence's own default; DeepClone and
            // copyProperties overwrite it afterwards.
            _DefaultMaterialID = s.DefaultMaterial.ID;

            Planar3D = planarSection;
            Geometry3D = geometry;

            // _Tunnel was already resolved by the base constructor through the parent chain. A
            // negative minD or maxD means no limit. Example with a path of length 100: minD -1
            // gives 0, minD 100 gives 0, maxD 150 gives 100, and maxD 80 stays 80.
            var len = _Tunnel.Path.Path.Length();
            D0 = d0;
            D1 = d1;
            MinD = (minD < 0) || (len <= minD) ? 0.0 : minD;
            MaxD = (maxD < 0) || (len < maxD) ? len : maxD;

            SetStaging(staging);
        }

        public MaterialModel(MaterialModel m, MaterialSequenceModel s) : base(m, s)
        {
            FileLabel = "MaterialModel";

            // Base copy constructor already ran this class's copyProperties (a virtual call), so
            // the material fields are set; this call copies the base fields once more.
            base.copyProperties(m);
        }

        /// <summary>
        /// Starts with an empty default material ID and empty staging, which fromXML can later
        /// overwrite; MinD and MaxD stay 0.
        /// </summary>
        public MaterialModel(object parent) : base("", SequenceType.MATERIAL, parent)
        {
            FileLabel = "MaterialModel";
            _DefaultMaterialID = "";
            SetStaging(new List<Tuple<int, string>>());
        }


        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            // Each Item call passes the current value as its default, so a missing entry leaves
            // that field unchanged.
            _DefaultMaterialID = xData.Item("DefaultMaterialID", _DefaultMaterialID);
            _DefaultMaterialID = Aux.ConverExcavationIDBack(CADStagedProject, _DefaultMaterialID);

            D0 = xData.Item("D0", D0);
            D1 = xData.Item("D1", D1);
            MinD = xData.Item("MinD", MinD);
            MaxD = xData.Item("MaxD", MaxD);

            // Each child is read as a stage (default 0) and a material ID (default empty);
            // SetStaging then drops pairs with a negative stage or an empty ID.
            var staging = new List<Tuple<int, string>>();
            var t_xml = xData.ObjectElement("Staging");

            if (t_xml != null)
            {
                foreach (var item_xml in t_xml.ObjectElements())
                {
                    var stage = item_xml.Item("item1", 0);
                    var exc = item_xml.Item("item2", "");
                    exc = Aux.ConverExcavationIDBack(CADStagedProject, exc);
                    staging.Add(new Tuple<int, string>(stage, exc));
                }
            }

            SetStaging(staging);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("DefaultMaterialID", Aux.ConverExcavationID(CADStagedProject, _DefaultMaterialID));
            xData.Item("D0", D0);
            xData.Item("D1", D1);
            xData.Item("MinD", MinD);
            xData.Item("MaxD", MaxD);

            var t_xml = new XObjectElement("Staging", Staging.GetType());

            foreach (var item in Staging)
            {
                var item_xml = new XObjectElement("OnePoint", item.GetType());
                var exc = Aux.ConverExcavationID(CADStagedProject, item.Item2);
                item_xml.Item("item1", item.Item1);
                item_xml.Item("item2", exc);
                t_xml.Add(item_xml);
            }

            xData.Add(t_xml);

            return xData;
        }

        public double D0 { get; set; }

        public double D1 { get; set; }

        public double MinD { get; set; }

        public double MaxD { get; set; }

        /// <summary>
        /// The getter looks the material up in the project from the stored ID on every read. The
        /// setter stores the new ID first, so the colour read back through the getter belongs to
        /// the new material, and it recolours the planar and 3D geometry with that colour.
        /// </summary>
        public MaterialProperty DefaultMaterial
        {
            get
            {
                Aux.GetMaterialFromID(CADStagedProject, _DefaultMaterialID, out MaterialProperty m_out);

                return m_out;
            }
            set
            {
                _DefaultMaterialID = value.ID;
                UpdateGeometryColour(DefaultMaterial.Colour);
            }
        }

        public List<Tuple<int, string>> Staging { get; set; }

        /// <summary>
        /// Keeps the given list itself rather than a copy, removes invalid pairs from it in place
        /// and sorts it by stage and then by ID, as Tuple comparison does. Example: (2,B), (-1,A),
        /// (0,empty), (1,C) becomes (1,C), (2,B); null becomes an empty list.
        /// </summary>
        public void SetStaging(List<Tuple<int, string>> staging)
        {
            Staging = staging == null ? new List<Tuple<int, string>>() : staging;
            Staging.RemoveAll(IsInvalidMaterialAssignment);
            Staging.Sort();
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialModel is false)
            {
                return;
            }

            base.copyProperties(other);

            MaterialModel m = (other as MaterialModel);
            _DefaultMaterialID = m._DefaultMaterialID;
            D0 = m.D0;
            D1 = m.D1;
            MinD = m.MinD;
            MaxD = m.MaxD;
            // A fresh list is passed so that SetStaging's in-place filtering and sorting never
            // touch the source model's list.
            SetStaging(new List<Tuple<int, string>>(m.Staging));
        }

        /// <summary>
        /// Returns null unless the new parent is a MaterialSequenceModel. copyProperties then
        /// replaces the constructor's clamped distances and the parent's default material with this
        /// model's values.
        /// </summary>
        public override object DeepClone(object parentModel)
        {
            if (parentModel is MaterialSequenceModel is false)
            {
                return null;
            }

            var clone = new MaterialModel(parentModel as MaterialSequenceModel, Name, null, null, null);
            clone.copyProperties(this);
            return clone;
        }


        //Only supported for the Top-MaterialSequenceModel
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            return false;
        }

        private string _DefaultMaterialID { get; set; }

        private bool IsInvalidMaterialAssignment(Tuple<int, string> m)
        {
            return m.Item1 < 0 || String.IsNullOrEmpty(m.Item2);
        }
    }
}
