using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace CADModelSpace2D
{
    /// <summary>
    /// Event data for entities the 2D control has just finished drawing, to be added to the model.
    /// </summary>
    public class NewEntitiesEventArg : EventArgs
    {
        public NewEntitiesEventArg(Entity entity)
        {
            NewEntities = new List<Entity>() { entity };
        }

        public NewEntitiesEventArg(IList<Entity> entities)
        {
            NewEntities = entities;
        }

        public IList<Entity> NewEntities { get; }
    }
}
