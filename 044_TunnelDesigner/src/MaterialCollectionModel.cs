/*
 * Keeps the material sequences of a tunnel design, one per polygonal region of the tunnel profile,
 * together with a lookup from each 2D profile section to its sequence. The lookup is rebuilt
 * whenever the sequence list is: from the profile in SetMaterialSections, from saved XML in
 * fromXML, and from the copied list in copyProperties. GetAdjacentMaterials relies on that lookup
 * to find which materials a set of curves touches, and ReApply forwards property changes to every
 * sequence.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TunnelDesigner
{
	public class MaterialCollectionModel : SequenceModel
    {
        /// <summary>
        /// Keyed by Section2D; null until fromXML, SetMaterialSections or copyProperties runs, and
        /// GetAdjacentMaterials needs it built.
        /// </summary>
        private Dictionary<ProfileSection, MaterialSequenceModel> _P2DToMSM;
        public IList<MaterialSequenceModel> MaterialSequences =>
            Sequences.Cast<MaterialSequenceModel>().ToList();
        public MaterialCollectionModel(string name, TunnelDesignModel t)
            : base(name, SequenceType.MATERIAL, t)
        {
            FileLabel = "MaterialCollectionModel";
        }
        public MaterialCollectionModel(MaterialCollectionModel m, TunnelDesignModel t)
            : base(m, t)
        {
            FileLabel = "MaterialCollectionModel";
        }
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            // These two items are read with defaults, but their values are not kept.
            xData.Item("TunnelSequenceID", "");
            xData.Item("_SequencingCount", 0);

            // Clearing first means loading replaces any existing sequences instead of appending to
            // them.
            _Sequences.Clear();
            _P2DToMSM = new Dictionary<ProfileSection, MaterialSequenceModel>();

            XObjectElement xDataElement;
            xDataElement = xData.ObjectElement("SequenceDataTypeList");
            if (xDataElement != null)
            {
                foreach (XObjectElement xSequence in xDataElement.ObjectElements())
                {
                    SequenceModel s = null;
                    // Only elements tagged MaterialSequenceModel are loaded; any other child
                    // element is skipped.
                    if (xSequence.ValueType == "MaterialSequenceModel")
                        s = new MaterialSequenceModel(this);
                    if (s == null)
                        continue;
                    s.fromXML(xSequence, xDoc);
                    _Sequences.Add(s);
                    if (s is MaterialSequenceModel)
                    {
                        MaterialSequenceModel m = s as MaterialSequenceModel;
                        // Two sequences with the same Section2D leave only the later one in the
                        // lookup, though both stay in _Sequences.
                        _P2DToMSM[m.Section2D] = m;
                    }
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Only the base data is written; the lookup itself is not stored, and fromXML rebuilds
            // it from the sequences it reads.
            base.toXML(xData, xDoc);
            return xData;
        }
        public void SetMaterialSections()
        {
            _Sequences.Clear();
            ConstructP2DToMSM();
        }

        private void ConstructP2DToMSM()
        {
            // Regions are paired by index. The loop runs over the 2D list, so PolygonalRegions
            // must have at least as many entries, and each sequence is named after its 3D region.
            _P2DToMSM = new Dictionary<ProfileSection, MaterialSequenceModel>(_Tunnel.Profile.PolygonalRegions2D.Count());
            for (int i =0; i < _Tunnel.Profile.PolygonalRegions2D.Count(); i++)
            {
                ProfileSection ps = _Tunnel.Profile.PolygonalRegions[i];
                ProfileSection ps2 = _Tunnel.Profile.PolygonalRegions2D[i];
                MaterialSequenceModel mat = new MaterialSequenceModel(this,
                    ps.Name, ps2, ps);
                _Sequences.Add(mat);
                _P2DToMSM[ps2] = mat;
            }
        }

        public IList<MaterialSequenceModel> GetAdjacentMaterials(IList<ICurve> cs)
        {
            HashSet<MaterialSequenceModel> list = new HashSet<MaterialSequenceModel>();
            if (_Tunnel.Profile.BoxMin == null)
                return list.ToList();
            // The intersection tolerance scales with the profile: a box diagonal of 50 gives a
            // delta of 0.005.
            double delta = Aux.GetBoxSize(_Tunnel.Profile.BoxMin,
                _Tunnel.Profile.BoxMax).Diagonal / 10000.0;
            foreach (ICurve g in cs)
                foreach (var item in _P2DToMSM)
                {
                    foreach (ICurve h in item.Key.Polygon.ContourList)
                    {
                        // One intersection with any contour is enough. The break stops checking
                        // that region's other contours, and the HashSet drops repeats found
                        // through other curves.
                        var plist = Curve.Intersection(g, h, delta);
                        if (plist.Any())
                        {
                            list.Add(item.Value);
                            break;
                        }
                    }
                }

            // The list order follows the HashSet and is not tied to profile order.
            return list.ToList();
        }

        public override void copyProperties(PropertyData other)
        {
            if (!(other is MaterialCollectionModel))
                return;
            base.copyProperties(other);

            // synchronize
            _P2DToMSM = new Dictionary<ProfileSection, MaterialSequenceModel>();
            // Rebuilds the lookup from whatever the base copy left in _Sequences, so a cloned
            // collection can answer GetAdjacentMaterials.
            foreach (var s in _Sequences)
            {
                if (s is MaterialSequenceModel)
                {
                    MaterialSequenceModel m = s as MaterialSequenceModel;
                    _P2DToMSM[m.Section2D] = m;
                }
            }
        }

        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is TunnelDesignModel))
                return null;
            MaterialCollectionModel datum = new MaterialCollectionModel(Name, parentModel as TunnelDesignModel);
            datum.copyProperties(this);
            return datum;
        }

        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            // Other argument types are ignored, leaving msgs empty.
            if (args is PropertyChangedEventArgs)
            {
                var pe = args as PropertyChangedEventArgs;
                msgs = pe.PropertyName;
                foreach (MaterialSequenceModel s in MaterialSequences)
                {
                    // Each call overwrites msgs, so it ends as the last sequence's message, or as
                    // the property name when there are no sequences; false is returned either way.
                    s.ReApply(args, out msgs);

                }
            }
            return false;
        }
    }
}
