/*
 * Declares enums naming element kinds and coincident geometry positions for entity operations.
 */
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace EntityOperators
{
    public enum ElementType { FACE, VERTEX, EDGE, UNKNOWN };
    public enum CoincidentGeometryType { ON_FACE, ON_EDGE, ON_VERTEX, NONE }
}
