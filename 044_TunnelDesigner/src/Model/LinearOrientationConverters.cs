/*
 * Turns a LinearDirection into a unit Vector3D for bolts or loads, in a 3D or a 2D form. Each
 * converter switches on DirectionType: the vector case takes the caller's v, the local-axis cases
 * take a fixed unit axis, and any other type takes dir's own X, Y and Z. FlipVectorIfNeed negates
 * the result when FlipDirection is set, except in that last case. The load variants start from the
 * negated axis or the negated dir components. The 2D variants swap Y and Z in every case but the
 * vector one, and every result is normalized.
 */
using devDept.Geometry;
using LORRAVIA;
using System;

namespace TunnelDesigner.Model
{
    public static class LinearOrientationConverters
    {
        /// <summary>
        /// Negates res in place through the ref parameter when FlipDirection is true; otherwise res
        /// is left as it is.
        /// </summary>
        private static void FlipVectorIfNeed(LinearDirection dir, ref Vector3D res)
        {
            if (dir.FlipDirection == true)
            {
                res = res * (-1);
            }
        }

        /// <summary>
        /// Extension method. Every branch builds a fresh vector, so normalizing it leaves v
        /// untouched. Example: LOCAL_Y with FlipDirection true gives (0, -1, 0). The default case
        /// ignores both FlipDirection and v, so dir (0, 3, 4) gives (0, 0.6, 0.8).
        /// </summary>
        public static Vector3D ConverVectorBolt(this LinearDirection dir, Vector3D v)
        {
            Vector3D res = new Vector3D(v.X, v.Y, v.Z);
            switch (dir.DirectionType)
            {
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    res = new Vector3D(v.X, v.Y, v.Z);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    res = new Vector3D(1, 0, 0);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    res = new Vector3D(0, 1, 0);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    res = new Vector3D(0, 0, 1);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                default:
                    res = new Vector3D(dir.X, dir.Y, dir.Z);
                    break;

            }
            res.Normalize();


            return res;
        }

        /// <summary>
        /// Same selection as ConverVectorBolt, but not an extension method. After any flip, the Y
        /// and Z components are exchanged, except for LINEAR_DIRECTION_VECTOR, which returns v's
        /// axes as given. Example: LOCAL_Z flipped gives (0, 0, -1), then (0, -1, 0) after the
        /// swap.
        /// </summary>
        public static Vector3D ConverVector2DBolt(LinearDirection dir, Vector3D v)
        {
            Vector3D res = new Vector3D(v.X, v.Y, v.Z);
            switch (dir.DirectionType)
            {
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    res = new Vector3D(v.X, v.Y, v.Z);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    res = new Vector3D(1, 0, 0);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    res = new Vector3D(0, 1, 0);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    res = new Vector3D(0, 0, 1);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                default:
                    res = new Vector3D(dir.X, dir.Y, dir.Z);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;

            }
            res.Normalize();


            return res;
        }

        /// <summary>
        /// Mirrors ConverVectorBolt with every axis and the default direction negated; the vector
        /// case still uses v unchanged apart from the flip. Example: LOCAL_X with FlipDirection
        /// true gives (-1, 0, 0), which is negated back to (1, 0, 0).
        /// </summary>
        public static Vector3D ConverVectorLoad(this LinearDirection dir, Vector3D v)
        {
            Vector3D res = new Vector3D(v.X, v.Y, v.Z);
            switch (dir.DirectionType)
            {
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    res = new Vector3D(v.X, v.Y, v.Z);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    res = new Vector3D(-1, 0, 0);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    res = new Vector3D(0, -1, 0);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    res = new Vector3D(0, 0, -1);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                default:
                    res = new Vector3D(-dir.X, -dir.Y, -dir.Z);
                    break;

            }
            res.Normalize();


            return res;
        }

        /// <summary>
        /// Combines the load negation with the 2D swap of Y and Z. Example: default dir (0, 3, 4)
        /// becomes (0, -3, -4), then (0, -4, -3) after the swap, and normalizes to (0, -0.8, -0.6).
        /// </summary>
        public static Vector3D ConverVector2DLoad(LinearDirection dir, Vector3D v)
        {
            Vector3D res = new Vector3D(v.X, v.Y, v.Z);
            switch (dir.DirectionType)
            {
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    res = new Vector3D(v.X, v.Y, v.Z);
                    FlipVectorIfNeed(dir, ref res);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    res = new Vector3D(-1, 0, 0);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    res = new Vector3D(0, -1, 0);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    res = new Vector3D(0, 0, -1);
                    FlipVectorIfNeed(dir, ref res);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;
                default:
                    res = new Vector3D(-dir.X, -dir.Y, -dir.Z);
                    (res.Y, res.Z) = (res.Z, res.Y);
                    break;

            }
            res.Normalize();


            return res;
        }
    }
}
