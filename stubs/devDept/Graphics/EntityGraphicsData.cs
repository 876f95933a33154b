// Stand-in for devDept.Graphics.EntityGraphicsData (outside library not served by any registry): an entity's compiled graphics buffers; none are ever compiled here, so it always needs compiling.
using System;

namespace devDept.Graphics
{

    public class EntityGraphicsData : IDisposable
    {
        /// <summary>Whether the buffers must be compiled before drawing; nothing is ever compiled here.</summary>
        public bool NeedToCompile()
        {
            return true;
        }

        /// <summary>Whether compiled buffers are held; none ever are.</summary>
        public bool IsValid()
        {
            return false;
        }

        public virtual void Dispose()
        {
        }
    }
}
