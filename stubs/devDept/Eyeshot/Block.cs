// Stand-in for devDept.Eyeshot.Block (outside library not served by any registry): a named block: the entities that block references insert, kept as plain state.
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class Block
    {
        public Block(string name)
        {
            Name = name;
            Entities = new EntityList();
        }

        public string Name { get; set; }

        public EntityList Entities { get; }

        public linearUnitsType Units { get; set; }

    /// <summary>Puts the selected entities in a new group (the next free group index).</summary>
    public void GroupSelection()
    {
        int group = Entities.Count == 0 ? 0 : Entities.Max(e => e.GroupIndex) + 1;
        foreach (Entity entity in Entities.Where(e => e.Selected))
            entity.GroupIndex = group;
    }

    /// <summary>Takes the entities of the group out of it.</summary>
    public void Ungroup(int groupIndex)
    {
        foreach (Entity entity in Entities.Where(e => e.GroupIndex == groupIndex))
            entity.GroupIndex = -1;
    }

    /// <summary>Compiles the entities' graphics; there is no graphics device, so nothing is compiled.</summary>
    public void Compile(CompileParams data)
    {
    }
    }
}
