/*
 * Rebuilds an anisotropic surface node's mesh from the scattered points stored on its first-stage
 * property. Both constructors tag the node with a fixed file label and the anisotropic surface
 * role. UpdateIfExtendOn feeds those points and the new bounds to SurfaceInterpolation, then
 * replaces the node's clean entity with the result.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using System;
using RFCCollections;
using Deswik.Entities.Cad;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows;

namespace LORRAVIA
{
    /// <summary> Graphic node which represents the surface defined by points. </summary>
    public class AnisotropicSurfaceByLocationNode : GeometryNode
    {
        /// <summary>
        /// Builds the node from one surface entity, passed to the base as the clean entity with no
        /// original entity; initializeLater is not read.
        /// </summary>
        public AnisotropicSurfaceByLocationNode(string uid, String name, Entity surface, CAD3DGraph graph, bool initializeLater) :
            base(uid, name, null, surface, graph, false, true)
        {
            base.FileLabel = "AnisotropicSurfaceByLocationNode";
            this.Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE;

        }

        public AnisotropicSurfaceByLocationNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true)
        {
            base.FileLabel = "AnisotropicSurfaceByLocationNode";
            this.Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE;
        }

        /// <summary>
        /// Returns null when the first stage's property is missing or is not
        /// AnisotropicSurfaceByLocationData.
        /// </summary>
        public AnisotropicSurfaceByLocationData current_property
        {
            get
            {
                return this.AppliedProperties[GeomGraph.StagedProject.Stages[0]] as AnisotropicSurfaceByLocationData;
            }
        }

        /// <summary>
        /// Re-interpolates the surface over the box from min_point to max_point, but only when
        /// extrapolation is enabled on the property.
        /// </summary>
        public void UpdateIfExtendOn(Point3D min_point, Point3D max_point)
        {
            AnisotropicSurfaceByLocationData aData = this.AppliedProperties[GeomGraph.StagedProject.Stages[0]] as AnisotropicSurfaceByLocationData;
            if (aData == null) { return; }
            if (!aData.is_extrapolate_on) { return; }

            BoreholeContainer boreholeInterpolator = new BoreholeContainer();
            // Works on a copy, so the interpolation cannot change the stored point list.
            List<Point3D> inputPoints = new List<Point3D>(aData.points);

            boreholeInterpolator.BoreholeSettings.InterpolationMode = aData.interpolation_method;
            boreholeInterpolator.BoreholeSettings.SurfaceResolution = aData.resolution_method;
            bool PrintTinCountError = true;

            var interpolator = new SurfaceInterpolation(boreholeInterpolator, PrintTinCountError);
            var resultingMesh = interpolator.MainInterpolation_(inputPoints, 
                aData.is_extrapolate_on, min_point, max_point);

            this.Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE;
            // Sets the clean mesh first, then derives the original entity from it.
            this.setCleanEntity(resultingMesh, true, true);
            this.updateOriginalEntityFromClean(false);
        }
    }
}
