/*
 * Per-entity flag kept in EntityData; Regen calls Regen(0) unless the flag is present and false.
 */
using devDept.Eyeshot.Entities;

namespace EntityOperators
{
    public class PreProcInformation
    {
        public bool NeedsRegen;

        public PreProcInformation()
        {
            // New entries start out needing regeneration.
            NeedsRegen = true;
        }

        public PreProcInformation(PreProcInformation other)
        {
            if (other != null)
                NeedsRegen = other.NeedsRegen;
        }

        public static void Regen(Entity ent)
        {
            if (ent == null) return;

            var di = ent.EntityData as PreProcInformation;
            if (di == null || di.NeedsRegen)
                ent.Regen(0);
        }
    }
}
