/*
 * Holds one hint: a message plus lists of display entities and labels. The copy constructor clones
 * each entity and label through Clone instead of sharing the source's lists.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;

namespace TunnelDesigner
{
    public class HintModel
    {
        public HintModel()
        {
            Msg = "";
            Entities = new List<Entity>();
            Labels = new List<Label>();

        }
        public HintModel(HintModel h) : this()
        {
            Msg = h.Msg;
            foreach (var m in h.Entities) Entities.Add(m.Clone() as Entity);
            foreach (var l in h.Labels) Labels.Add(l.Clone() as Label);
        }

        public void Clear()
        {
            Msg = "";
            Entities.Clear();
            Labels.Clear();
        }
        public bool IsEmpty()
        {
            // Msg is ignored here, so a hint carrying only a message still counts as empty.
            return (!Entities.Any() && !Labels.Any());
        }
        public string Msg { get; set; }
        public IList<Entity> Entities { get; set; }
        public IList<Label> Labels { get; set; }
    }

    
}
