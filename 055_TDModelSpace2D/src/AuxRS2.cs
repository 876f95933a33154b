/*
 * Reads a model's contour curves from the layers EXCAVATIONS, STAGES and MATERIALS and maps them
 * onto the same outer, top heading and inner roles that AuxIO uses. The outer boundary is joined
 * into one closed curve from EXCAVATIONS, and inner curves come unjoined from STAGES and
 * MATERIALS. Top heading curves come from the same TOP_HEADING_CURVES layer AuxIO reads.
 * AreRS2ContoursDefined relabels its results with the LayerType names, so its output is sorted the
 * same way as AuxIO.AreTDContoursDefined.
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
    public class AuxRS2
    {
        /// <summary>
        /// Returns at most one curve: the closed curve joined from every curve on the EXCAVATIONS
        /// layer. The list is empty when that layer has no curves or AuxICurve cannot join them.
        /// </summary>
        public static IList<ICurve> GetRS2OuterCurve(IList<Entity> entities)
        {
            string excavation_id = "EXCAVATIONS";
            IList<Entity> outers = new List<Entity>();
            if (entities.Any(e => e.LayerName == excavation_id
                                 && (e is ICurve)))
            {
                outers = entities.Where(e => e.LayerName == excavation_id
                                               &&(e is ICurve)).ToList();
            }

            List<ICurve> ret = new List<ICurve>();
            ICurve single;
            if (outers.Any() && AuxICurve.CanFormSingleClosedManifoldCurve(outers, out single))
                ret.Add(single);

            return ret;
        }

        /// <summary>
        /// Curves from both layers are returned as separate elements in list order, with no joining
        /// or closure check.
        /// </summary>
        public static IList<ICurve> GetRS2InnerCurves(IList<Entity> entities)
        {
            string stage_id = "STAGES";
            string material_id = "MATERIALS";
            List<ICurve> ret = new List<ICurve>();
            if (entities.Any(e => (e.LayerName == stage_id || e.LayerName == material_id) 
                                 && (e is ICurve)))
            {
                ret = entities.Where(e => (e.LayerName == stage_id || e.LayerName == material_id)
                                                          && (e is ICurve)).Cast<ICurve>().ToList();
            }
            return ret;
        }

        /// <summary>
        /// Identical to AuxIO.GetTDTopHeadingCurves: it joins the TOP_HEADING_CURVES layer into one
        /// open curve.
        /// </summary>
        public static IList<ICurve> GetRS2TopHeadingCurves(IList<Entity> entities)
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
        /// Counts any entity on EXCAVATIONS, whether or not it is a curve, so a true result doesn't
        /// promise that GetRS2OuterCurve finds a curve.
        /// </summary>
        public static bool IsRS2(IList<Entity> entities)
        {
            string excavation_id = "EXCAVATIONS";
            return entities.Any(e => e.LayerName == excavation_id);
        }

        /// <summary>
        /// Runs the same sequence as AuxIO.AreTDContoursDefined with the RS2 readers as sources. A
        /// true result requires exactly one closed Entity outer curve.
        /// </summary>
        public static bool AreRS2ContoursDefined(IList<Entity> entities, out IList<ICurve> outers,
                                                  out IList<ICurve> topheading, out IList<ICurve> inners)
        {
            outers = new List<ICurve>();
            topheading = new List<ICurve>();
            inners = new List<ICurve>();
            try
            {
                IList<ICurve> outers_open = GetRS2OuterCurve(entities);
                IList<ICurve> topheading_open = GetRS2TopHeadingCurves(entities);
                IList<ICurve> inners_open = GetRS2InnerCurves(entities);

                if (outers_open.Count() != 1 || !(outers_open.First() is Entity) || !outers_open.First().IsClosed)
                    return false;

                // Renaming from EXCAVATIONS, STAGES and MATERIALS to the LayerType names is what
                // lets the sort below find the curves. Because GetRS2InnerCurves returns the
                // source entities themselves, their layers are changed in place.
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

                // Curves whose layer doesn't match one of the three LayerType names after ToXY
                // fall out of every list.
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
            // Exceptions become false, as in AuxIO.
            return false;
        }
    }
}
