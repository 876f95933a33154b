/*
 * Records how a support boundary condition applies to a tunnel curve: a cloned entity, an
 * application mode, and one or more boundary-condition models. One constructor builds a single
 * flat model from a region reference and a from/to range. The other builds sector models from
 * three points on the whole curve, or one model per subcurve when there are several. GetUpdated
 * relinks the stored subcurves to new outline curves by entity ID and joins them into a composite
 * curve when they chain end to start. The copy constructor and Clone clone the entity, models and
 * subcurves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace TunnelDesigner
{
    public class SupportApplicationData : ICloneable
    {
        public Entity entity { get; set; }
        public TunnelBCApplication application_mode { get; set; }
        /// <summary>
        /// Sector models, one per subcurve when there are several; the flat-model constructor
        /// leaves this empty.
        /// </summary>
        public List<IBCModel> models = new List<IBCModel>();
        public List<SequenceSubCurve> subcurves = new List<SequenceSubCurve>();
        /// <summary>
        /// Active model: flat for the region constructor; for the sector constructor it is also
        /// held in models, as the first or only entry.
        /// </summary>
        public IBCModel _bc_model;

        public SupportApplicationData(TunnelBCApplication mode, Entity ent, int region_ref, double from, double to)
        {
            this.application_mode = mode;
            this.entity = ent;
            this._bc_model = new FlatBCModel(region_ref, from, to);
        }

        /// <summary>
        /// A single subcurve is returned as is. Several are flattened into their individual curves
        /// and joined in one CompositeCurve, regenerated at 0.01 so its vertices exist.
        /// </summary>
        public ICurve GetCurveFromSubICurve(SequenceSubCurve a)
        {
            var curves = a.GetSubCurves();
            if (curves.Count == 1)
            {
                return curves.First();
            }
            else
            {
                var ls = new List<ICurve>();
                foreach (var c in curves)
                {
                    ls.AddRange(c.GetIndividualCurves());
                }
                var res = new CompositeCurve(ls, true);
                res.Regen(0.01);
                return res;
            }

        }
        /// <summary>
        /// Both inputs are cloned first, so regenerating missing vertices leaves the caller's
        /// curves untouched. Curves match only with equal vertex counts and every same-index vertex
        /// pair within 0.01; a non-Entity input gives false. Vertex order counts, so a reversed
        /// copy of a curve does not match.
        /// </summary>
        public bool isSameCurve(ICurve aa, ICurve bb)
        {
            var a  = (aa as Entity)?.Clone() as Entity;
            var b = (bb as Entity)?.Clone() as Entity;
            if (a == null || b == null)
            {
                return false;
            }
            if (a.Vertices==null)
            {
                Aux.Regen(a);
            }
            if (b.Vertices == null)
            {
                Aux.Regen(b);
            }

            var a_vertices = a.Vertices;
            var b_vertices = b.Vertices;
            if (a_vertices.Length != b_vertices.Length)
            {
                return false;
            }
            for (int i = 0; i < a_vertices.Length; i++)
            {
                if (a_vertices[i].DistanceTo(b_vertices[i]) > 0.01)
                {
                    return false;
                }

            }

            return true;
        }

        //ここで，連続的なもののみしか考慮されない
        public Tuple<bool, ICurve, List<SequenceSubCurve>> GetUpdated(ICurve outer, IReadOnlyList<ICurve> inners)
        {
            // Candidates are the outer boundary plus all inners; the HashSet drops duplicates.
            var curves = new HashSet<ICurve> { outer };
            curves.AddRange(inners);
            var res_curves = new List<SequenceSubCurve>();
            foreach (var one in subcurves)
            {
                // A stored subcurve is kept only if some candidate has the same EntityID, and is
                // then pointed at that candidate. The stored objects themselves are relinked, and
                // unmatched ones are left out of the result.
                var if_exsit = curves.Where(i => ((one.ICurveEntity as Entity).EntityData as EntityID).ID == ((i as Entity).EntityData as EntityID).ID).ToList();
                if (if_exsit.Count >= 1)
                {
                    var icurve = if_exsit[0];
                    one.ResetICurve(icurve);

                    res_curves.Add(one);
                }
            }
            var check = new List<ICurve>();
            if (isCotinuous(res_curves)) //取得できているCurvesが連続的だったら
            {
                foreach (var one in res_curves)
                {
                
                    foreach (var c in one.GetSubCurves())
                    {
                        check.AddRange(c.GetIndividualCurves());
                    }
                }
            }
            // No match, or a gap between consecutive subcurves, leaves check empty; the result is
            // then false with a placeholder segment from (0,0,0) to (1,0,0) and an empty list.
            if (check.Count == 0)
            {
                return new Tuple<bool, ICurve, List<SequenceSubCurve>>(false, new LinearPath(
                            new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0) }
                            ), new List<SequenceSubCurve>());
            }
            var retICurve = new CompositeCurve(check, true);
            return new Tuple<bool, ICurve, List<SequenceSubCurve>>(true, retICurve, res_curves);

        }
        /// <summary>
        /// Continuous means each subcurve's end point lies within 0.001 of the next one's start
        /// point. A null or empty list is not continuous, and a single subcurve always is.
        /// </summary>
        private bool isCotinuous(List<SequenceSubCurve> curves)
        {
            if (curves == null || curves?.Count < 1)
            {
                return false;
            }
            if (curves?.Count == 1)
            {
                return true;
            }
            for (int i = 0; i < curves.Count - 1; i++)
            {
                if (curves[i]?.EndPt?.DistanceTo(curves[i+1]?.StartPt) > 0.001)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// True only when every stored subcurve's curve matches query through isSameCurve. With no
        /// subcurves this gives true; a null query gives false.
        /// </summary>
        public bool isConventional(ICurve query)
        {
            if (query == null)
            {
                return false;
            }
            bool _is = true;
            foreach (var c in subcurves)
            {
                if (!this.isSameCurve(c.ICurveEntity, query))
                {
                    _is = false;
                    break;
                }
            }
            return _is;
        }
        /// <summary>
        /// Vertices are only generated when missing; existing ones are not regenerated.
        /// </summary>
        public void Update(Entity ent)
        {
            if (ent.Vertices == null)
            {
                ent.Regen(0.01);
            }
        }
       /// <summary>
       /// The curve is cloned, so later edits to entt do not reach entity. Sector points are start,
       /// parameter midpoint and end: for a domain 0..10 the middle point is PointAt(5). The first
       /// subcurve's start, aux and end points are passed as extra values.
       /// </summary>
       public SupportApplicationData(TunnelBCApplication mode, ICurve entt, Point3D ref_point, List<SequenceSubCurve> subcurves_)
        {
            application_mode = mode;
            subcurves = subcurves_;
            var c = (entt as Entity).Clone() as ICurve;
            entity = c as Entity;
            Update(entity);
           
            var start_ = c.StartPoint;
            var end_ = c.EndPoint;
            var mid = (c.Domain.t0 + c.Domain.t1) / 2;
            var mid_point = c.PointAt(mid);
            var c_vals = new List<Point3D>();
            if (subcurves.Count>0)
            {
                c_vals = new List<Point3D> { subcurves[0].StartPt, subcurves[0].AuxPt, subcurves[0].EndPt };
            }
            
            _bc_model = new SectorBCModel(new List<Point3D> { start_, mid_point, end_ },ref_point,c_vals);
            models = new List<IBCModel>();
            // With two or more subcurves, each gets a sector model from its own joined curve, and
            // the whole-curve model is replaced by the first of these. With one or none, the
            // whole-curve model is the only entry.
            if (subcurves.Count>1)
            {
                foreach(var one in subcurves)
                {
                    var icc_curves = GetCurveFromSubICurve(one);
                    var start_icc = icc_curves.StartPoint;
                    var end_icc = icc_curves.EndPoint;

                    var mid_icc = (icc_curves.Domain.t0 + icc_curves.Domain.t1) / 2;
                    var mid_point_icc = icc_curves.PointAt(mid_icc);
                    var m = new SectorBCModel(new List<Point3D> { start_icc, mid_point_icc, end_icc }, ref_point, new List<Point3D> { one.StartPt, one.AuxPt, one.EndPt });
                    this.models.Add(m);
                }
                _bc_model = this.models.First();
            }
            else
            {
                this.models.Add(_bc_model);
            }            
        }


        /// <summary>
        /// The entity, every model and every subcurve are cloned. _bc_model is cloned apart from
        /// models, so in the copy it is a separate object even when it was models[0] in other.
        /// </summary>
        public SupportApplicationData(SupportApplicationData other)
        {
            application_mode = other.application_mode;
            entity = other.entity.Clone() as Entity;
            this._bc_model = other._bc_model.Clone() as IBCModel;
            this.models = new List<IBCModel>();
            foreach (IBCModel ic in other.models)
            {
                this.models.Add(ic.Clone() as IBCModel);
            }
            this.subcurves = new List<SequenceSubCurve>();
            foreach (var sc in other.subcurves)
            {
                this.subcurves.Add(sc.Clone() as SequenceSubCurve);
            }
        }
        public object Clone()
        {
            return new SupportApplicationData(this);
        }
    }
}
