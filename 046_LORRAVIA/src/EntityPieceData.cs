/*
 * A plain value holder for a piece's node UID, RefID, level and Eyeshot entity, all set together
 * by the constructor.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public struct EntityPieceData
    {
        public string NodeUID;
        public int RefID;
        public EntityLevel Level;
        public Entity Entity;

        public EntityPieceData(string uid, int id, EntityLevel level, Entity ent)
        {
            NodeUID = uid;
            RefID = id;
            Level = level;
            Entity = ent;
        }
    }
}
