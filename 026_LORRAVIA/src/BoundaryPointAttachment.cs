/*
 * Abstract contract for attaching a point to a Polyline2DNode. Subclasses supply the vertex, the
 * node and an index in it, plus cloning, equality and re-linking to a project.
 */
using RFCJson;
using System;

namespace LORRAVIA
{
    [RuntimeType]
    public abstract class BoundaryPointAttachment : ICloneable
    {
        public abstract LORRAVIA2DPoint GetVertex();

        public abstract Polyline2DNode GetNodeForAttachment();

        internal abstract int getIndexForAttachment();

        public abstract object Clone();
        public abstract bool IsEqualTo(BoundaryPointAttachment attachment);

        public abstract void RelinkProject(ICAD2DStagedProject project);
    }
}
