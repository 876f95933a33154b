/*
 * Produces boundary-condition draw data from property data, geometry pieces and a point
 * discretization value.
 */
using devDept.Eyeshot;
using System.Collections.Generic;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public interface IBoundaryBC
    {
        BoundaryBCDrawData UpdateDrawData(PropertyData prop, List<EntityPiece> geom, double point_discritization);
    }
}
