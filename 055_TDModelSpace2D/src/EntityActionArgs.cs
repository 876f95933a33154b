/*
 * Immutable event data describing an entity edit: an EntityAction kind plus lists of added,
 * removed and edited entities and layer names. Every constructor chains to the parameterless one,
 * so any list it does not receive stays an empty list.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace TDModelSpace2D
{
    public class EntityActionArgs
    {
        /// <summary>
        /// Starts with Action NONE and four empty lists, so readers can enumerate any property
        /// without a null check.
        /// </summary>
        public EntityActionArgs()
        {
            Action = EntityAction.NONE;
            AddedEntities = new List<Entity>();
            RemovedEntities = new List<Entity>();
            EditedEntities = new List<System.Tuple<Entity, Entity>>();
            LayerNames = new List<string>();
        }
        public EntityActionArgs(EntityAction a) : this()
        {
            Action = a;
        }
        /// <summary>
        /// The caller's lists are stored themselves, not copied, so later changes to them show
        /// through; a null argument replaces the empty default with null.
        /// </summary>
        public EntityActionArgs(EntityAction a, IList<Entity> added, IList<Entity> removed) : this()
        {
            Action = a;
            AddedEntities = added;
            RemovedEntities = removed;
        }
        /// <summary>
        /// Each tuple pairs two Entity objects for one edited item; AddedEntities and
        /// RemovedEntities keep their empty defaults.
        /// </summary>
        public EntityActionArgs(EntityAction a, IList<System.Tuple<Entity, Entity>> edited) : this()
        {
            Action = a;
            EditedEntities = edited;
        }
        public EntityActionArgs(EntityAction a, IList<Entity> added, IList<Entity> removed, IList<System.Tuple<Entity, Entity>> edited) : this()
        {
            Action = a;
            AddedEntities = added;
            RemovedEntities = removed;
            EditedEntities = edited;
        }
        public EntityActionArgs(EntityAction a, IList<string> layer_names) : this()
        {
            Action = a;
            LayerNames = layer_names;
        }

        /// <summary>
        /// Getter-only properties can be assigned only in constructors, so an instance cannot be
        /// reassigned after creation.
        /// </summary>
        public EntityAction Action { get; }
        public IList<Entity> AddedEntities { get; }
        public IList<Entity> RemovedEntities { get; }
        public IList<System.Tuple<Entity, Entity>> EditedEntities { get; }
        public IList<string> LayerNames { get; }
    }
}
