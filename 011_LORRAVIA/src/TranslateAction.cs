/*
 * Moves a set of translatable objects by one offset vector as an action that touches geometry. Do
 * calls Translate on each object with the same offset and the intersected-vertices flag.
 * AffectedNodes collects the original nodes behind those objects.
 */
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    class TranslateAction : CAD2DDatabaseAction
    {
        private readonly LORRAVIA2DVector _offset;
        private readonly List<ITranslateable> _objectsToTranslate;
        private readonly bool _showingIntersectedVertices;

        public override string Name
        {
            get { return "Translated Nodes"; }
        }

        public TranslateAction(ICAD2DStagedProject project, IEnumerable<ITranslateable> objectsToTranslate, LORRAVIA2DVector offset, bool showingIntersectedVertices) : base(project)
        {
            // Copying into a list evaluates a lazy sequence once and keeps this action apart from
            // later changes to the caller's collection.
            _objectsToTranslate = new List<ITranslateable>(objectsToTranslate);
            _offset = offset;
            _showingIntersectedVertices = showingIntersectedVertices;
            _affects.Add(AffectTargets.Geometry);
        }

        public override bool Do()
        {
            foreach (ITranslateable t in _objectsToTranslate)
            {
                t.Translate(_offset, _showingIntersectedVertices);
            }
            return true;
        }

        public override IList<CADNode> AffectedNodes
        {
            get
            {
                // The object count is only a capacity hint. Each object can add several nodes, and
                // duplicates across objects are not removed.
                List<CADNode> nodesAffected = new List<CADNode>(_objectsToTranslate.Count);
                foreach (ITranslateable t in _objectsToTranslate)
                {
                    nodesAffected.AddRange(t.GetOriginalNodes());
                }

                return nodesAffected;
            }
        }
    }
}
