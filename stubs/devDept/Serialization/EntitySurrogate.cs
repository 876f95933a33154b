// Stand-in for devDept.Serialization.EntitySurrogate (outside library not served by any registry): the stored form of an entity in the vendor's binary file format. That format is not written here; the surrogate only holds the entity it stands for.
using devDept.Eyeshot.Entities;

namespace devDept.Serialization
{

    public class EntitySurrogate
    {
        public EntitySurrogate(Entity entity)
        {
            Entity = entity;
        }

        /// <summary>The entity this surrogate stands for.</summary>
        public Entity Entity { get; }
    }
}
