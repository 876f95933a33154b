/*
 * Gives primitive geometry nodes a stack of transformations that is replayed onto a saved,
 * untransformed copy of the clean entity. Callers push or pop transformations and then call
 * ReconstructEntities. That method builds one matrix around the primitive's pivot point and
 * applies it to a fresh clone of the saved copy. Because each rebuild starts from the saved copy,
 * removing a transformation undoes it exactly, with no matrix inversion.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Labels;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class TransformableGeometryNode : PrimitiveGeomNode, IApplyTransformation
    {
        /// <summary>
        /// Copy of CleanEntity before any transformation, taken lazily on the first
        /// ReconstructEntities call; every rebuild starts from it.
        /// </summary>
        private Entity untransformedCleanEntity;

        public List<Transformation> Transformations { get; set; } = new List<Transformation>();

        public TransformableGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null)
            : base(uid, name, origEnt, cleanEnt, graph, requiresSubEntities, initializeLater, parameters)
        {
        }

        public TransformableGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater,
            PrimitiveParameters parameters = null, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base(uid, name, origEnt, cleanEnt, label, graph, requiresSubEntities, initializeLater,
                   parameters, components, udes)
        {
        }

        /// <summary>
        /// The pivot is the primitive's center: the box center, the cylinder or cone axis midpoint,
        /// the sphere, torus, spring or ellipsoid center, the polyline drawing plane origin or the
        /// plane origin, and the world origin for anything else. For a box with corners (0,0,0) and
        /// (2,4,6) the pivot is (1,2,3).
        /// </summary>
        public Transformation getTransformationMatrix()
        {
            Point3D pointForTransform;
            var boxPriParams = GeometryPrimitiveParameters as PrimitiveBoxParameters;
            if (boxPriParams != null)
                pointForTransform = (boxPriParams.Corner0 + boxPriParams.Corner1) / 2;
            else
            {
                var cyliPriParams = GeometryPrimitiveParameters as PrimitiveCylinderParameters;
                if (cyliPriParams != null)
                    pointForTransform = (cyliPriParams.Axis0 + cyliPriParams.Axis1) / 2;
                else
                {
                    var conePriParams = GeometryPrimitiveParameters as PrimitiveConeParameters;
                    if (conePriParams != null)
                        pointForTransform = (conePriParams.Axis0 + conePriParams.Axis1) / 2;
                    else
                    {
                        var spherePriParams = GeometryPrimitiveParameters as PrimitiveSphereParameters;
                        if (spherePriParams != null)
                            pointForTransform = spherePriParams.Center.AsPoint;
                        else
                        {
                            var torusPriParams = GeometryPrimitiveParameters as PrimitiveTorusParameters;
                            if (torusPriParams != null)
                                pointForTransform = torusPriParams.Center.AsPoint;
                            else
                            {
                                var springPriParams = GeometryPrimitiveParameters as PrimitiveSpringParameters;
                                if (springPriParams != null)
                                    pointForTransform = springPriParams.Center.AsPoint;
                                else
                                {
                                    var ellipsoidPriParams = GeometryPrimitiveParameters as
                                        PrimitiveEllipsoidParameters;
                                    if (ellipsoidPriParams != null)
                                        pointForTransform = ellipsoidPriParams.Center.AsPoint;
                                    else
                                    {
                                        var boundaryPriParams = GeometryPrimitiveParameters as PolylineParameters;
                                        if (boundaryPriParams != null)
                                            pointForTransform = boundaryPriParams.DrawingPlane.Origin;
                                        else
                                        {
                                            var planePriParams = GeometryPrimitiveParameters as PrimitivePlaneParameters;
                                            if (planePriParams != null)
                                                pointForTransform = planePriParams.Origin;
                                            else
                                            {
                                                if (GeometryPrimitiveParameters == null)
                                                    pointForTransform = Point3D.Origin;
                                                else
                                                    pointForTransform = Point3D.Origin;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The product is Translation(+pivot) · T[n-1] · … · T[0] · Translation(−pivot), so the
            // stacked transformations act about the pivot rather than the world origin.
            var modelingMatrix = new Transformation();
            modelingMatrix.Identity();
            modelingMatrix *=
                new Translation(new Vector3D(Point3D.Origin, pointForTransform));

            for (var i = Transformations.Count - 1; i >= 0; i--)
            {
                modelingMatrix *= Transformations[i];
            }

            modelingMatrix *=
                new Translation(new Vector3D(pointForTransform, Point3D.Origin));

            return modelingMatrix;
        }

        /// <summary>
        /// Stores a clone, so later changes to the caller's matrix do not alter the stack; the
        /// geometry changes only when ReconstructEntities runs.
        /// </summary>
        public void AddTransformation(Transformation transf_matrix)
        {
            Transformations.Add(transf_matrix.Clone() as Transformation);
        }

        /// <summary>
        /// Pops the most recent transformation; does nothing on an empty stack.
        /// </summary>
        public void RemoveTransformation()
        {
            if (Transformations.Any())
                Transformations.RemoveAt(Transformations.Count - 1);
        }

        public bool IsTransformed()
        {
            return Transformations.Any();
        }

        public virtual void ReconstructEntities()
        {
            // The first call captures the current CleanEntity as the baseline, so it must happen
            // before any transformed entity is stored as clean.
            if (untransformedCleanEntity == null)
            {
                untransformedCleanEntity = CleanEntity.Clone() as Entity;
            }

            // Clones again so the baseline itself is never transformed; without this, each rebuild
            // would compound on the previous one.
            Entity newUntransformedCleanEnt = untransformedCleanEntity.Clone() as Entity;
            newUntransformedCleanEnt.TransformBy(getTransformationMatrix());

            setCleanEntity(newUntransformedCleanEnt, false, true);
            updateOriginalEntityFromClean(false);
        }

        /// <summary>
        /// Replaces the baseline used by later rebuilds; passing null makes the next
        /// ReconstructEntities take a new copy of the current CleanEntity.
        /// </summary>
        public void setUntransformedCleanEntity(Entity new_entity)
        {
            untransformedCleanEntity = new_entity;
        }
    }
}
