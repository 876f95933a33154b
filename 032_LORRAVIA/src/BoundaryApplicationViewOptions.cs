/*
 * Holds the project view context and geometry node that a boundary application's view options
 * refer to; the constructor sets both once and the properties expose them read-only, beside three
 * option key names.
 */
using System;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class BoundaryApplicationViewOptions : ViewOptionsBase
    {
        public const String SHOW_SYMBOL = "ShowSymbol";
        public const String SHOW_SURFACE = "ShowSurface";
        public const String FLIP_DIRECTION = "FlipDirection";
        private CADProjectViewContext _projectview_context;
        private GeometryNode _node;

        public BoundaryApplicationViewOptions(CADProjectViewContext context, GeometryNode node)
        {
            _projectview_context = context;
            _node = node;
        }
        public CADProjectViewContext ProjectViewContext { get { return _projectview_context; } }
        public GeometryNode Node { get { return _node; } }
    }
}
