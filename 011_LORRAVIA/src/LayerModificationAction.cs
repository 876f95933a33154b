/*
 * Holds two reversible changes to where 2D entities sit in the viewport's layers. One moves each
 * entity forward or backward and undoes by moving the other way. The other moves entities to a
 * target layer after recording each entity's original layer and position, so Undo can put them
 * back exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.AppActions;

namespace LORRAVIA
{
    public class LayerMoveUpDownAction : CAD2DNonDatabaseAction
    {
        private readonly CAD2DProjectViewContext _context;
        private readonly IList<RFC2DEntity> _entities;
        private readonly bool _moveUp;

        public override string Name
        {
            get { return "Move Entity " + (_moveUp ? "Forward" : "Backward"); }
        }

        public LayerMoveUpDownAction(CAD2DProjectViewContext context, IList<RFC2DEntity> entities, bool moveUp)
        {
            _context = context;
            _entities = entities;
            _moveUp = moveUp;
        }

        public override bool Do()
        {
            foreach (RFC2DEntity e in _entities)
            {
                // With no viewport, nothing moves, but Do still reports success.
                _context.Viewport?.MoveEntityUpDownInLayer(e, _moveUp);
            }

            return true;
        }

        public override bool Undo()
        {
            foreach (RFC2DEntity e in _entities)
            {
                // Undo runs the opposite direction over the same entities in the same order that
                // Do used.
                _context.Viewport?.MoveEntityUpDownInLayer(e, !_moveUp);
            }

            return true;
        }
    }

    public class LayerSetLayerAction : CAD2DNonDatabaseAction
    {
        private readonly CAD2DProjectViewContext _context;
        private readonly IList<Tuple<RFC2DEntity, int, int>> _entities;
        private readonly int _layer;

        public override string Name
        {
            get { return "Set Entity Layer"; }
        }

        public LayerSetLayerAction(CAD2DProjectViewContext context, IList<RFC2DEntity> entities, int layer)
        {
            _context = context;
            // Each tuple holds the entity, its original layer and its position within that layer,
            // as read when the action is built rather than when Do runs.
            _entities = new List<Tuple<RFC2DEntity, int, int>>(entities.Count);
            // GetEntityLayer gives each entity's position within its layer through this variable.
            int currentPosition = 0;
            foreach (RFC2DEntity e in entities)
            {
                // The viewport is used here without a null check, so the context must have a
                // viewport when the action is created.
                int currentLayer = context.Viewport.GetEntityLayer(e, out currentPosition);
                _entities.Add(new Tuple<RFC2DEntity, int, int>(e, currentLayer, currentPosition));
            }

            _layer = layer;
        }

        public override bool Do()
        {
            foreach (Tuple<RFC2DEntity, int, int> e in _entities)
            {
                _context.Viewport?.SetEntityLayer(e.Item1, _layer);
            }

            return true;
        }

        public override bool Undo()
        {
            foreach (Tuple<RFC2DEntity, int, int> e in _entities)
            {
                // The three-argument call puts the entity back at its recorded position as well as
                // its original layer.
                _context.Viewport?.SetEntityLayer(e.Item1, e.Item2, e.Item3);
            }

            return true;
        }
    }
}
