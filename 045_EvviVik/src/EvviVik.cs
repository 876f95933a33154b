/*
 * Wraps a native interpolator that returns a value for a point, working either in a 3D block or in
 * a 2D plane (XZ or YZ). The constructor maps the caller's enum to an interpolationType, allocates
 * a raw buffer through Module1.@new and passes it to Module1.alt or Module1.aly, keeping one of
 * two pointers. interpolate_at sends each point to the matching native entry, and in 2D it drops
 * the coordinate the plane does not use. Dispose hands the buffer back through Module1.alu or alz
 * and then Module1.delete, while trilin_interp is a static helper that needs no instance.
 */
using System;
using System.Runtime.InteropServices;
using devDept.Geometry;

namespace EvviVik
{
    public class EvviVik : IDisposable
    {
        //2 Interpolators, as one is 3D the other is 2D.
        unsafe interpolate3D* _interpolator3D;
        /// <summary>
        /// Each instance sets only one of these two pointers, chosen by the constructor's flag. The
        /// other stays null, and ReleaseInterpolators relies on that null to skip it.
        /// </summary>
        unsafe interpolate2D* _interpolator2D;

        //Current type of interpolation used.
        interpolationType _type;

        //Indicates whether interpolation is in 3D.
        bool _interpolateIn3D;

        //Indicates the 2D plane type.
        Enum _2DPlaneType;

        //The minimum point and maximum point of the interpolator to be created.
        Point3D _minPoint;
        Point3D _maxPoint;

        /// <summary>
        /// The interpolator constructor.
        /// </summary>
        /// <param name="interpolateIn3D">True: Interpolate in 3D ; False: Interpolate in 2D</param>
        /// <param name="PlaneType2D">Interpolate in YZ or XZ Plane (only)</param>
        /// <param name="type">Interpolate using this interpolation type</param>
        /// <param name="minPoint">Minimum point of the 3D block.</param>
        /// <param name="maxPoint">Maximum point of the 3D block.</param>
        public unsafe EvviVik([MarshalAs(UnmanagedType.U1)] bool interpolateIn3D, Enum PlaneType2D, Enum type, devDept.Geometry.Point3D minPoint, devDept.Geometry.Point3D maxPoint)
        {
            _interpolateIn3D = interpolateIn3D;

            _2DPlaneType = PlaneType2D;

            //Convert the CSharp "type" to "type" recognizeable by C++ code.
            EvviVikType csharpEnum_type = (EvviVikType)type;
            // The mapping depends on the dimension flag, so the flag must be stored before this
            // call. For example, Original becomes int_Original in 3D and int_2D_Original in 2D.
            _type = GetCPPTypeFromCSharp(csharpEnum_type, interpolateIn3D);

            if (interpolateIn3D == true)
            {
                // Allocates raw memory before Module1.alt is called on it. The same size is passed
                // to Module1.delete whenever this buffer is freed, so the two numbers must stay
                // equal.
                _interpolator3D = (interpolate3D*)Module1.@new(824UL);
                try
                {
                    //Create the Interpolator.
                    if (_interpolator3D != null)
                    {
                        // The field is replaced by the pointer that Module1.alt returns. If
                        // Module1.@new gave null, the call is skipped and the field stays null.
                        _interpolator3D = (interpolate3D*)Module1.alt((interpolate3D*)_interpolator3D);
                    }
                }
                catch
                {
                    // If Module1.alt throws, the raw buffer is freed here and the exception is
                    // rethrown, so no instance is left holding it.
                    Module1.delete((void*)_interpolator3D, 824UL);
                    throw;
                }
            }
            else
            {
                // This is the 2D counterpart of the 3D allocation, and its size must match the one
                // used in the matching Module1.delete calls.
                _interpolator2D = (interpolate2D*)Module1.@new(608UL);
                try
                {
                    //Create the Interpolator.
                    if (_interpolator2D != null)
                    {
                        _interpolator2D = (interpolate2D*)Module1.aly((interpolate2D*)_interpolator2D);
                    }
                }
                catch
                {
                    Module1.delete((void*)_interpolator2D, 608UL);
                    throw;
                }
            }

            //Assignment of minPoint and maxPoint.
            _minPoint = minPoint;
            _maxPoint = maxPoint;
        }

        /// <summary>
        /// Destroyer of the interpolator object.
        /// </summary>
        private unsafe void ReleaseInterpolators()
        {
            // The pointer is copied to a local and the field is set to null after freeing. A
            // second call then finds null and does nothing, which keeps repeated Dispose calls
            // harmless.
            interpolate3D* ptr = _interpolator3D;
            if (ptr != null)
            {
                interpolate3D* ptr2 = ptr;
                // Module1.alu is called on the buffer before Module1.delete, the reverse of the
                // constructor's allocate-then-call order.
                Module1.alu((interpolate3D*)ptr2);
                Module1.delete((void*)ptr2, 824UL);
                _interpolator3D = null;
            }
            interpolate2D* ptr3 = _interpolator2D;
            if (ptr3 != null)
            {
                interpolate2D* ptr4 = ptr3;
                Module1.alz((interpolate2D*)ptr4);
                Module1.delete((void*)ptr4, 608UL);
                _interpolator2D = null;
            }
        }

        /// <summary>
        /// Perform the Interpolation at point.
        /// </summary>
        public unsafe double interpolate_at(devDept.Geometry.Point3D point)
        {
            if (_interpolateIn3D)
            {
                // In 3D all three coordinates are passed, along with the type mapped in the
                // constructor.
                return Module1.alv(this._interpolator3D, point.X, point.Y, point.Z, this._type, 0U, 0U);
            }
            else
            {
                Enum _2DPlaneType = this._2DPlaneType;
                // In 2D the point is projected onto the stored plane. For example, (1, 2, 3)
                // becomes (1, 3) for XZ and (2, 3) for YZ.
                if ((Plane2DType)_2DPlaneType == Plane2DType.XZ)
                {
                    return Module1.ama(this._interpolator2D, point.X, point.Z, this._type, 0U, 0U);
                }
                else if ((Plane2DType)_2DPlaneType == Plane2DType.YZ)
                {
                    return Module1.ama(this._interpolator2D, point.Y, point.Z, this._type, 0U, 0U);
                }
            }

            // This is reached only in 2D when the stored plane is neither XZ nor YZ, so callers
            // can treat double.MaxValue as "no result".
            return double.MaxValue;
        }

        /// <summary>
        /// Perform Trilinear Interpolation at point.
        /// </summary>
        public static double trilin_interp(devDept.Geometry.Point3D pointAt,
            double value000/*(x0, y0, z0)*/, double value001/*(x0,y0,z1)*/, double value010/*(x0,y1,z0)*/, double value011/*(x0,y1,z1)*/,
            double value100/*(x1,y0,z0)*/, double value101/*(x1,y0,z1)*/, double value110/*(x1,y1,z0)*/, double value111/*(x1,y1,z1)*/,
            devDept.Geometry.Point3D minPoint, devDept.Geometry.Point3D maxPoint)
        {
            // The corner values go on in the same order as the parameters, and the bounds are
            // passed per axis as (min X, max X, min Y, max Y, min Z, max Z) rather than as two
            // points.
            return Module1.als(pointAt.X, pointAt.Y, pointAt.Z,
                value000, value001, value010, value011, value100, value101, value110, value111,
                minPoint.X, maxPoint.X, minPoint.Y, maxPoint.Y, minPoint.Z, maxPoint.Z);
        }

        private static interpolationType GetCPPTypeFromCSharp(EvviVikType type, [MarshalAs(UnmanagedType.U1)] bool interpolateIn3D)
        {
            // The 3D branch accepts twelve EvviVikType values and the 2D branch accepts nine.
            // Modified_Hybrid appears only in the 2D list, while Tricubic_Original,
            // Tricubic_Tricubic, Hybrid_Tricubic and All appear only in the 3D list.
            if (interpolateIn3D == true)
            {
                switch (type)
                {
                    case EvviVikType.Original:
                        return interpolationType.int_Original;
                    case EvviVikType.Hybrid:
                        return interpolationType.int_Hybrid;
                    case EvviVikType.Tricubic:
                        return interpolationType.int_Tricubic;
                    case EvviVikType.Tricubic_Original:
                        return interpolationType.int_Tricubic_Original;
                    case EvviVikType.Modified_Original:
                        return interpolationType.int_Modified_Original;
                    case EvviVikType.Modified_Tricubic:
                        return interpolationType.int_Modified_Tricubic;
                    case EvviVikType.Tricubic_Tricubic:
                        return interpolationType.int_Tricubic_Tricubic;
                    case EvviVikType.Tricubic_Hybrid:
                        return interpolationType.int_Tricubic_Hybrid;
                    case EvviVikType.Tricubic_Modified_Hybrid:
                        return interpolationType.int_Tricubic_Modified_Hybrid;
                    case EvviVikType.Hybrid_Tricubic:
                        return interpolationType.int_Hybrid_Tricubic;
                    case EvviVikType.Tricubic_Modified_Tricubic:
                        return interpolationType.int_Tricubic_Modified_Tricubic;
                    case EvviVikType.All:
                        return interpolationType.int_All;
                }
            }
            else
            {
                switch (type)
                {
                    case EvviVikType.Original:
                        return interpolationType.int_2D_Original;
                    case EvviVikType.Hybrid:
                        return interpolationType.int_2D_Hybrid;
                    case EvviVikType.Tricubic:
                        return interpolationType.int_2D_Tricubic;
                    case EvviVikType.Modified_Original:
                        return interpolationType.int_2D_Modified_Original;
                    case EvviVikType.Modified_Tricubic:
                        return interpolationType.int_2D_Modified_Tricubic;
                    case EvviVikType.Modified_Hybrid:
                        return interpolationType.int_2D_Modified_Hybrid;
                    case EvviVikType.Tricubic_Hybrid:
                        return interpolationType.int_2D_Tricubic_Hybrid;
                    case EvviVikType.Tricubic_Modified_Hybrid:
                        return interpolationType.int_2D_Tricubic_Modified_Hybrid;
                    case EvviVikType.Tricubic_Modified_Tricubic:
                        return interpolationType.int_2D_Tricubic_Modified_Tricubic;
                }
            }

            // Any value that neither switch matches ends here, whatever the dimension. For
            // example, Modified_Hybrid with interpolateIn3D true returns int_2D_Original.
            return interpolationType.int_2D_Original;
        }

        /// <summary>
        /// Check if interpolation a hybrid interpolation.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool InterpolationTypeIsHybrid(interpolationType type)
        {
            return type == interpolationType.int_Tricubic_Hybrid || type == interpolationType.int_Tricubic_Modified_Hybrid || type == interpolationType.int_Hybrid_Tricubic || type == interpolationType.int_Hybrid;
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Native memory is freed only on this path, so with disposing set to false nothing is
            // released.
            if (disposing)
            {
                ReleaseInterpolators();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already freed the native buffer, so the object is taken off the
            // finalization queue.
            System.GC.SuppressFinalize(this);
        }
    }
}
