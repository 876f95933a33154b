/*
 * Static helpers for Eyeshot object manipulators: copying part display properties and reading or
 * editing 4x4 transformation matrices. The translation helpers step down from ObjectManipulator to
 * Transformation to the raw double[,] matrix, and each level hands the next one null when its own
 * input is null. The innermost overload reads or writes rows 0–2 of column 3 in place. The
 * rotation helpers zero a transformation's translation on a clone and then wrap the remaining
 * linear part between translations to and from a centre point. Every method returns null or does
 * nothing when a required argument is null, instead of throwing.
 */
using System;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;

using devDept.Serialization;

namespace EntityOperators
{
    public static class ObjectManipulatorUtility
    {
        /// <summary>
        /// Builds a new instance that takes Color, Visible and Selectable from the input, or
        /// returns null when the input is null.
        /// </summary>
        public static ObjectManipulatorPartProperties CreateProperty(this ObjectManipulatorPartProperties input)
        {
            ObjectManipulatorPartProperties property = null;

            if (input != null)
            {
                var color = input.Color;
                var visible = input.Visible;
                var selectable = input.Selectable;
                property = new ObjectManipulatorPartProperties(color, visible, selectable);
            }

            return property;
        }

        /// <summary>
        /// Copies all three properties from src onto the existing dst object; if either side is
        /// null nothing happens.
        /// </summary>
        public static void SetProperty(ObjectManipulatorPartProperties dst,
            ObjectManipulatorPartProperties src)
        {
            if (src != null && dst != null)
            {
                dst.Selectable = src.Selectable;
                dst.Visible = src.Visible;
                dst.Color = src.Color;
            }
        }

        /// <summary>
        /// Only Color comes from src; the single enable flag drives both Visible and Selectable, so
        /// a part cannot be visible but unselectable through this overload.
        /// </summary>
        public static void SetProperty(this ObjectManipulatorPartProperties dst,
            ObjectManipulatorPartProperties src,
            bool enable)
        {
            if (src != null && dst != null)
            {
                dst.Selectable = enable;
                dst.Visible = enable;
                dst.Color = src.Color;
            }
        }

        /// <summary>
        /// Same as the overload above, but visibility and selectability are set independently;
        /// Color still comes from src.
        /// </summary>
        public static void SetProperty(ObjectManipulatorPartProperties dst,
            ObjectManipulatorPartProperties src,
            bool visible,
            bool enable)
        {
            if (src != null && dst != null)
            {
                dst.Selectable = enable;
                dst.Visible = visible;
                dst.Color = src.Color;
            }
        }

        /// <summary>
        /// Divides the matrix by the scale factors the transformation itself reports and wraps the
        /// result in a new Transformation; null input gives null.
        /// </summary>
        public static Transformation RemoveScaleFactor(Transformation input)
        {
            Transformation output = null;

            if (input != null)
            {
                var non_sf = RemoveScaleFactor(input.Matrix,
                    input.ScaleFactorX, input.ScaleFactorY, input.ScaleFactorZ);

                if (non_sf != null)
                {
                    output = new Transformation(non_sf);
                }
            }

            return output;
        }

        /// <summary>
        /// Column j of the upper-left 3x3 block is divided by the scale for axis j, and the
        /// translation column and bottom row stay as they are. For example, diag(2,3,4) with scales
        /// 2,3,4 becomes the identity block. A zero scale produces infinities or NaN, not an
        /// exception.
        /// </summary>
        public static double[,] RemoveScaleFactor(double[,] input,
            double x_scale, double y_scale, double z_scale)
        {
            double[,] output = null;

            if (input != null)
            {
                // Dividing a copy of the array values leaves the caller's matrix unchanged.
                output = (double[,])input.Clone();
                for (int i = 0; i < 3; i++)
                {
                    output[i, 0] /= x_scale;
                    output[i, 1] /= y_scale;
                    output[i, 2] /= z_scale;
                }
            }

            return output;
        }

        /// <summary>
        /// Maps the unit X axis through the transformation and returns the normalized cross product
        /// of X and its image, an axis perpendicular to both. For example, 90° about Z sends X to
        /// Y, and X × Y gives Z. The result is null when the image is parallel to X, as for a
        /// rotation purely about X.
        /// </summary>
        public static Vector3D RotationVector(Transformation input,
            bool remove_translation = true)
        {
            Vector3D rotation_vector = null;
            
            if (input != null)
            {
                Transformation t = input;
                // With remove_translation false, the input transformation itself is used
                // unchanged.
                if (remove_translation)
                {
                    RemoveTranslation(input, out t);
                }
                
                Vector3D x_origin = Vector3D.AxisX;
                Vector3D x_new = Vector3D.AxisX;
                x_new.TransformBy(t);
                x_new.Normalize();

                if (!Vector3D.AreParallel(x_origin, x_new))
                {
                    rotation_vector = Vector3D.Cross(x_origin, x_new);
                    rotation_vector.Normalize();
                }
            }

            return rotation_vector;
        }

        public static Vector3D GetTranslation(ObjectManipulator om)
        {
            if (om == null)
            {
                return null;
            }

            return GetTranslation(om.Transformation);
        }

        public static Vector3D GetTranslation(Transformation t)
        {
            if (t == null)
            {
                return null;
            }

            return GetTranslation(t.Matrix);
        }

        public static Vector3D GetTranslation(double[,] m)
        {
            Vector3D output = null;

            if (m != null)
            {
                // The matrix is indexed [row, column], so the translation sits in the last column
                // of the first three rows.
                output = new Vector3D(m[0, 3], m[1, 3], m[2, 3]);
            }

            return output;
        }

        public static Vector3D GetTranslation(this Transformation a, Transformation b)
        {
            if (a == null || b == null)
            {
                return null;
            }

            return GetTranslation(a.Matrix, b.Matrix);
        }

        /// <summary>
        /// Returns the translation of a minus that of b. For example, a at (5,0,0) and b at (2,1,0)
        /// give (3,-1,0).
        /// </summary>
        public static Vector3D GetTranslation(double[,] a, double[,] b)
        {
            Vector3D a_vector = null;

            if (a != null && b != null)
            {
                Vector3D a_t = GetTranslation(a);
                Vector3D b_t = GetTranslation(b);

                if (a_t != null && b_t != null)
                {
                    a_vector = a_t - b_t;
                }
            }

            return a_vector;
        }

        /// <summary>
        /// The null-conditional passes null down when om is null, and the matrix overload then
        /// ignores it.
        /// </summary>
        public static void SetTranslation(ObjectManipulator om, Vector3D input)
        {
            SetTranslation(om?.Transformation, input);
        }

        public static void SetTranslation(Transformation t, Vector3D input)
        {
            SetTranslation(t?.Matrix, input);
        }

        /// <summary>
        /// Overwrites the translation in the given array; rotation and scale entries are not
        /// touched.
        /// </summary>
        public static void SetTranslation(double[,] m, Vector3D input)
        {
            if (m != null && input != null)
            {
                m[0, 3] = input.X;
                m[1, 3] = input.Y;
                m[2, 3] = input.Z;
            }
        }

        public static void AddTranslation(ObjectManipulator om,
            Vector3D input)
        {
            AddTranslation(om?.Transformation, input);
        }

        public static void AddTranslation(Transformation t,
            Vector3D input)
        {
            AddTranslation(t?.Matrix, input);
        }

        /// <summary>
        /// Adds to the existing translation. For example, (1,2,3) plus (1,0,0) becomes (2,2,3).
        /// </summary>
        public static void AddTranslation(double[,] m,
            Vector3D input)
        {
            if (m != null && input != null)
            {
                m[0, 3] += input.X;
                m[1, 3] += input.Y;
                m[2, 3] += input.Z;
            }
        }

        /// <summary>
        /// Modifies t's own matrix in place; use the out overload to keep t intact.
        /// </summary>
        public static void RemoveTranslation(Transformation t)
        {
            if (t != null)
            {
                SetTranslation(t.Matrix, new Vector3D(0, 0, 0));
            }
        }

        /// <summary>
        /// Zeroes the translation on the result of Clone, so t_in's matrix is not written; t_out is
        /// null when t_in is null.
        /// </summary>
        public static void RemoveTranslation(this Transformation t_in, out Transformation t_out)
        {
            t_out = null;
            if (t_in != null)
            {
                t_out = (Transformation)t_in.Clone();
                SetTranslation(t_out.Matrix, new Vector3D(0, 0, 0));
            }
        }

        /// <summary>
        /// 旋转变换
        /// 计算旋转变换
        /// </summary>
        /// <param name="input"></param>
        /// <param name="centre"></param>
        /// <param name="reverse"></param>
        /// <returns></returns>
        public static Transformation Rotation(Transformation input,
            Point3D centre, bool reverse = false)
        {
            // Builds T(c)·R·T(-c): a point is shifted so the centre sits at the origin, has the
            // linear part applied, and is shifted back, so the centre maps to itself. For example,
            // with 90° about Z and centre (1,0,0), the point (2,0,0) goes to (1,0,0), then
            // (0,1,0), then (1,1,0).
            Transformation trans = null;

            if (input != null && centre != null)
            {
                Vector3D p_d = new Vector3D(centre.X, centre.Y, centre.Z);
                
                var t1 = new Transformation();
                t1.Translation(-1 * p_d);

                Transformation pure_rot_trans = null;
                RemoveTranslation(input, out pure_rot_trans);
                if (reverse)
                {
                    // For an orthonormal rotation the transpose equals the inverse, so reverse
                    // rotates the other way. The zero translation column keeps the transposed
                    // bottom row as 0,0,0,1.
                    pure_rot_trans.Transpose();
                }

                var t2 = new Transformation();
                t2.Translation(p_d);

                // The rightmost factor acts first, matching column vectors with translation in
                // column 3.
                trans = t2 * pure_rot_trans * t1;
            }

            return trans;
        }

        /// <summary>
        /// 计算组合的旋转变换
        /// 组合的变换的作用效果为 new_transformation ∘ old_transformation
        /// </summary>
        /// <param name="new_transformation"></param>
        /// <param name="old_transformation"></param>
        /// <param name="centre"></param>
        /// <returns></returns>
        public static Transformation Rotation(Transformation new_transformation,
            Transformation old_transformation, Point3D centre)
        {
            Transformation trans = null;

            if (new_transformation != null && old_transformation != null && centre != null)
            {
                Vector3D p_d = new Vector3D(centre.X, centre.Y, centre.Z);

                var t1 = new Transformation();
                t1.Translation(-1 * p_d);

                Transformation pure_new_trans = null;
                RemoveTranslation(new_transformation, out pure_new_trans);

                Transformation pure_old_trans = null;
                RemoveTranslation(old_transformation, out pure_old_trans);
                // The transposed old part is applied first and the new part after it, so the old
                // rotation is undone before the new one is applied. This only acts as an exact
                // inverse when the old linear part is orthonormal.
                pure_old_trans.Transpose();

                var t2 = new Transformation();
                t2.Translation(p_d);

                trans = t2 * pure_new_trans * pure_old_trans * t1;
            }

            return trans;
        }
        
        /// <summary>
        /// ObjectManipulator 的位置
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static Point3D Location(ObjectManipulator input)
        {
            // Null when the manipulator, its Position or its Transformation is null; TransformBy
            // is applied to the result of Clone, not to Position itself.
            Point3D location = null;

            if (input != null && input.Position != null && input.Transformation != null)
            {
                location = input.Position.Clone() as Point3D;
                location.TransformBy(input.Transformation);
            }

            return location;
        }

        /// <summary>
        /// 点 pt 应用变换后，位置变化的向量
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Vector3D Delta(Point3D pt, Transformation t)
        {
            // Returns the vector from pt to its transformed image. For a pure translation by
            // (0,0,5) this is (0,0,5) for any pt; for a rotation it grows with pt's distance from
            // the axis.
            Vector3D vector = null;

            if (pt != null && t != null)
            {
                Point3D src = pt.Clone() as Point3D;
                Point3D tgt = pt.Clone() as Point3D;
                tgt.TransformBy(t);
                vector = new Vector3D(src, tgt);
            }

            return vector;
        }
    }
}
