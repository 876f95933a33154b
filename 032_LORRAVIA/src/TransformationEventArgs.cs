/*
 * Property-change event arguments that carry the entities of a transformation; the base
 * constructor gets null, and Entities keeps the list as given.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class TransformationEventArgs : PropertyChangedExtendedEventArgs
    {
        public TransformationEventArgs(IList<Entity> entities_to_translate)
            : base(null)
        {
            Entities = entities_to_translate;
        }

        public IList<Entity> Entities { get; private set; }
    }
}
