/*
 * Event data carrying Eyeshot entities, a three-number tuple D and an IsOK flag; each constructor
 * starts D at zeros and IsOK at true, and handlers may change both afterwards.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace CADModelSpace2D
{
    public class EntitiesOKEventArg : EventArgs
    {
        public EntitiesOKEventArg(Entity es)
        {
            // Wraps the single entity in a one-item list so both constructors expose Entities the
            // same way.
            IList<Entity> entities = new List<Entity>() { es };
            Entities = entities;
            D = (0.0, 0.0, 0.0);
            IsOK=true;
        }
        public EntitiesOKEventArg(IList<Entity> es)
        {
            Entities = es;
            D = (0.0, 0.0, 0.0);
            IsOK=true;
        }
        public IList<Entity> Entities { get; }
        public (double, double, double) D { get; set; }
        public bool IsOK { get; set; }
    }
}
