/*
 * Extracts a two-dimensional model's contour curves from a flat list of drawing entities and sorts
 * them into outer boundary, top heading, inner and path roles by layer name. The GetTD methods
 * read curves from the layer named by each LayerType description, and join outer, top heading and
 * path pieces into one curve through AuxICurve. The GetPossible methods fall back to layer-free
 * guesses when their layer reader returns nothing. AreTDContoursDefined combines the layer
 * readers, requires exactly one closed outer curve, passes all curves through ToXY and then splits
 * them again by layer name.
 */
namespace TDModelSpace2D
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Tooler;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using LORRAVIA;

    public class AuxIO
    {
        /// <summary>
        /// Prefers the curve joined from the OUTER_CURVES layer. Failing that, it takes every
        /// closed curve on any layer and returns the one closed curve AuxICurve joins them into, or
        /// an empty list if there are none or the join fails, so the result holds zero or one
        /// curve.
        /// </summary>
        public static IList<ICurve> GetPossibleOuterCurves(IList<Entity> entities)
        {
            IList<ICurve> ret_outers = GetTDOuterCurve(entities);
            if (ret_outers.Any())
                return ret_outers;

            List<Entity> oes = entities
                .Where(e => (e is ICurve) && ((e as ICurve).IsClosed)).ToList();
            List<ICurve> ret = new List<ICurve>();

            ICurve single;
            if (oes.Any() && AuxICurve.CanFormSingleClosedManifoldCurve(oes, out single))
                ret.Add(single);

            return ret;
        }

        /// <summary>
        /// Returns each curve on the INNER_CURVES layer as its own element. If that layer has none,
        /// it returns every ICurve entity on any layer except Point entities, unjoined, so outer
        /// and path curves end up in the result as well.
        /// </summary>
        public static IList<ICurve> GetPossibleInnerCurves(IList<Entity> entities)
        {
            IList<ICurve> ret_inners = GetTDInnerCurves(entities);
            if (ret_inners.Any())
                return ret_inners;
            ret_inners = entities.Where(e => (e is ICurve) && !(e is Point)).Cast<ICurve>().ToList();

            return ret_inners;
        }

        /// <summary>
        /// Follows the same pattern as GetPossibleOuterCurves, but for an open path. It reads the
        /// PATH layer first, then joins every curve on any layer, closed or not, into a single open
        /// curve, so the result holds zero or one curve.
        /// </summary>
        public static IList<ICurve> GetPossiblePathCurve(IList<Entity> entities)
        {
            IList<ICurve> path = GetTDPathCurve(entities);
            if (path.Any())
                return path;
            List<Entity> oes = entities.Where(e => (e is ICurve)).ToList();
            List<ICurve> ret = new List<ICurve>();

            ICurve single;
            if (oes.Any() && AuxICurve.CanFormSingleOpenManifoldCurve(oes, out single))
                ret.Add(single);

            return ret;
        }

        /// <summary>
        /// Collects the curves on the OUTER_CURVES layer and returns the single closed curve
        /// AuxICurve reports for them; with no such curves, or a failed join, the list is empty.
        /// </summary>
        public static IList<ICurve> GetTDOuterCurve(IList<Entity> entities)
        {
            IList<Entity> outers = new List<Entity>();
            // The Any check only guards the Where: with no match, outers stays empty and the join
            // below is skipped.
            if (entities.Any(e => e.LayerName == LayerType.OUTER_CURVES.GetDescription() && (e is ICurve)))
            {
                outers = entities.Where(e => e.LayerName == LayerType.OUTER_CURVES.GetDescription()
                                                         && (e is ICurve)).ToList();
            }

            List<ICurve> ret = new List<ICurve>();
            ICurve single;
            if (outers.Any() && AuxICurve.CanFormSingleClosedManifoldCurve(outers, out single))
                ret.Add(single);

            return ret;
        }

        /// <summary>
        /// Unlike the outer and path readers, this one neither joins the curves nor checks them for
        /// closure, so each entity on the INNER_CURVES layer becomes its own element.
        /// </summary>
        public static IList<ICurve> GetTDInnerCurves(IList<Entity> entities)
        {
            List<ICurve> ret = new List<ICurve>();
            if(entities.Any(e => e.LayerName == LayerType.INNER_CURVES.GetDescription() 
                                 && (e is ICurve)))
            {
                ret = entities.Where(e => e.LayerName == LayerType.INNER_CURVES.GetDescription()
                                                          && (e is ICurve)).Cast<ICurve>().ToList();
            }
            return ret;
        }

        /// <summary>
        /// Top heading pieces are joined as one open curve, so the list holds zero or one curve.
        /// </summary>
        public static IList<ICurve> GetTDTopHeadingCurves(IList<Entity> entities)
        {
            List<ICurve> ret = new List<ICurve>();
            if (entities.Any(e => e.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription()
                                 && (e is ICurve)))
            {
                ICurve top;
                if (AuxICurve.CanFormSingleOpenManifoldCurve(
                    entities.Where(e => e.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription()
                                                              && (e is ICurve)).ToList(), out top))
                    ret.Add(top);
            }
            return ret;
        }

        /// <summary>
        /// Mirrors GetTDOuterCurve for the PATH layer, but asks AuxICurve for an open joined curve
        /// instead of a closed one.
        /// </summary>
        public static IList<ICurve> GetTDPathCurve(IList<Entity> entities)
        {
            IList<Entity> path = new List<Entity>();
            if (entities.Any(e => e.LayerName == LayerType.PATH.GetDescription() 
                                 && (e is ICurve)))
            {
                path = entities.Where(e => e.LayerName == LayerType.PATH.GetDescription()
                                                         && (e is ICurve)).ToList();
            }

            List<ICurve> ret = new List<ICurve>();
            ICurve single;
            if (path.Any() && AuxICurve.CanFormSingleOpenManifoldCurve(path, out single))
                ret.Add(single);

            return ret;
        }

        /// <summary>
        /// Returns true only when the OUTER_CURVES layer yields exactly one curve that is an Entity
        /// and closed; the top heading and inner lists may be empty. The out lists are created
        /// empty first so they are assigned on every return path.
        /// </summary>
        public static bool AreTDContoursDefined(IList<Entity> entities, out IList<ICurve> outers, 
                                                  out IList<ICurve> topheading, out IList<ICurve> inners)
        {
            outers = new List<ICurve>();
            topheading = new List<ICurve>();
            inners = new List<ICurve>();
            try
            {
                IList<ICurve> outers_open = GetTDOuterCurve(entities);
                IList<ICurve> topheading_open = GetTDTopHeadingCurves(entities);
                IList<ICurve> inners_open = GetTDInnerCurves(entities);

                // When this check fails, all three out lists stay empty.
                if (outers_open.Count() != 1 || !(outers_open.First() is Entity) || !outers_open.First().IsClosed)
                    return false;

                // Each curve is stamped with its role's layer name, including curves produced by
                // the join helper, so the sort after ToXY can tell the roles apart.
                foreach (ICurve e in outers_open)
                    if (e != null) (e as Entity).LayerName = LayerType.OUTER_CURVES.GetDescription();
                foreach (ICurve e in topheading_open)
                    if (e != null) (e as Entity).LayerName = LayerType.TOP_HEADING_CURVES.GetDescription();
                foreach (ICurve e in inners_open)
                    if (e != null) (e as Entity).LayerName = LayerType.INNER_CURVES.GetDescription();


                List<ICurve> all = new List<ICurve>();
                all.AddRange(outers_open);
                all.AddRange(topheading_open);
                all.AddRange(inners_open);
                IList<ICurve> all_xy = all.ToXY();

                // Curves returned by ToXY are sorted back into the out lists by layer name. A
                // curve whose layer matches none of the three names is dropped.
                foreach (ICurve e in all_xy)
                {
                    if ((e as Entity)?.LayerName == LayerType.OUTER_CURVES.GetDescription())
                        outers.Add(e);
                    if ((e as Entity)?.LayerName == LayerType.TOP_HEADING_CURVES.GetDescription())
                        topheading.Add(e);
                    if ((e as Entity)?.LayerName == LayerType.INNER_CURVES.GetDescription())
                        inners.Add(e);
                }
                return true;
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed and reported as false, and lists already filled by the
            // loop keep what they hold.
            return false;
        }
    }
}
