/*
 * Carries event data that pairs edited entities with their unedited counterparts. Each of the four
 * constructors accepts one input shape (one-to-one, many-to-one, one-to-many or many-to-many) and
 * converts it into a single list of (edited list, unedited list) pairs. Initialize then flattens
 * that list into Edited and UnEdited. Only the one-to-one constructor sets IsOne2One and keeps its
 * original pairs in AsOne2One.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CADModelSpace
{
    public class EditedEntitiesEventArg : EventArgs
    {
        public EditedEntitiesEventArg(IList<Tuple<Entity, Entity>> es)
        {
            // Each side is wrapped in a one-item list, so a pair (a, b) becomes ([a], [b]) and the
            // four input shapes end up in the same form.
            this.Edited2Unedited = es.Select(e => Tuple.Create<IList<Entity>, IList<Entity>>(new List<Entity>() { e.Item1 }, new List<Entity>() { e.Item2 })).ToList();
            this.IsOne2One = true;
            this.AsOne2One = es.ToList().AsReadOnly();
            Initialize();
        }
        /// <summary>
        /// IsOne2One stays false and AsOne2One stays null here, even when every group holds a
        /// single entity.
        /// </summary>
        public EditedEntitiesEventArg(IList<Tuple<IList<Entity>, Entity>> es)
        {
            this.Edited2Unedited = es.Select(e => Tuple.Create<IList<Entity>, IList<Entity>>(e.Item1, new List<Entity>() { e.Item2 })).ToList();
            Initialize();
        }
        public EditedEntitiesEventArg(IList<Tuple<Entity, IList<Entity>>> es)
        {
            this.Edited2Unedited = es.Select(e => Tuple.Create<IList<Entity>, IList<Entity>>(new List<Entity>() { e.Item1 }, e.Item2)).ToList();
            Initialize();
        }
        public EditedEntitiesEventArg(IList<Tuple<IList<Entity>, IList<Entity>>> e)
        {
            this.Edited2Unedited = e.ToList().AsReadOnly();
            Initialize();
        }

        /// <summary>
        /// Returns the first group pair, or null when the list is empty.
        /// </summary>
        public Tuple<IList<Entity>, IList<Entity>> EditedEntity
        {
            get
            {
                if (Edited2Unedited != null && Edited2Unedited.Any()) return Edited2Unedited.First();
                return null;
            }
        }

        public bool IsOne2One { get; }

        public IReadOnlyList<Tuple<Entity, Entity>> AsOne2One { get; }

        public IReadOnlyList<Tuple<IList<Entity>, IList<Entity>>> Edited2Unedited { get; private set; }


        public IReadOnlyList<Entity> Edited { get; private set; }

        public IReadOnlyList<Entity> UnEdited { get; private set; }

        private void Initialize()
        {
            // On an empty list, Edited and UnEdited are left null rather than empty.
            if (this.Edited2Unedited == null || !this.Edited2Unedited.Any()) return;
            // Flattening keeps group order, so for groups ([a], [b]) and ([c, d], [e]) Edited is
            // [a, c, d] and UnEdited is [b, e].
            this.Edited = this.Edited2Unedited.SelectMany(g => g.Item1).ToList().AsReadOnly();
            this.UnEdited = this.Edited2Unedited.SelectMany(g => g.Item2).ToList().AsReadOnly();
        }
    }
}
