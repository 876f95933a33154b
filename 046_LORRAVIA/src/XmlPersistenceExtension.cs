/*
 * Adds two-way XML persistence for devDept vector and point types on XObjectElement: one call
 * reads when the element is reading and writes otherwise. Each value is a child element named by
 * the caller, with X, Y and, for the 3D types, Z items. The default_val argument serves both as
 * the fallback on read and as the value written.
 */
using devDept.Geometry;
using System.Xml.Linq;

namespace LORRAVIA
{
    public static class XmlPersistenceExtension
    {
        /// <summary>
        /// When reading, a missing child element or one without an X item returns default_val
        /// itself; otherwise a new vector is built. When writing, a null default_val writes
        /// nothing, so a later read of that name returns whatever default the reader passes.
        /// </summary>
        public static Vector3D Item(this XObjectElement instance, string name, Vector3D default_val)
        {
            if (instance.IsReading)
            {
                XObjectElement instance2 = instance.ObjectElement(name);
                if (instance2 == null) return default_val;

                if (instance2.HasItem("X"))
                {
                    Vector3D result = new Vector3D();
                    // Each component falls back to the matching component of default_val, or to
                    // the new vector's own initial component when default_val is null.
                    result.X = instance2.Item("X", default_val != null ? default_val.X : result.X);
                    result.Y = instance2.Item("Y", default_val != null ? default_val.Y : result.Y);
                    result.Z = instance2.Item("Z", default_val != null ? default_val.Z : result.Z);
                    return result;
                }
                else
                {
                    return default_val;
                }
            }
            else
            {
                if (default_val != null)
                {
                    // The child element records the runtime type of default_val.
                    XObjectElement vector = new XObjectElement(name, default_val.GetType());
                    vector.Item("X", default_val.X);
                    vector.Item("Y", default_val.Y);
                    vector.Item("Z", default_val.Z);
                    instance.Add(vector);
                }
            }
            // In write mode the method returns default_val unchanged.
            return default_val;
        }

        /// <summary>
        /// Follows the same read and write rules as the Vector3D overload, applied to Point3D.
        /// </summary>
        public static Point3D Item(this XObjectElement instance, string name, Point3D default_val)
        {
            if (instance.IsReading)
            {
                XObjectElement instance2 = instance.ObjectElement(name);
                if (instance2 == null) return default_val;
                if (instance2.HasItem("X"))
                {
                    Point3D result = new Point3D();
                    result.X = instance2.Item("X", default_val != null ? default_val.X : result.X);
                    result.Y = instance2.Item("Y", default_val != null ? default_val.Y : result.Y);
                    result.Z = instance2.Item("Z", default_val != null ? default_val.Z : result.Z);
                    return result;
                }
                else
                {
                    return default_val;
                }
            }
            else
            {
                if (default_val != null)
                {
                    XObjectElement vector = new XObjectElement(name, default_val.GetType());
                    vector.Item("X", default_val.X);
                    vector.Item("Y", default_val.Y);
                    vector.Item("Z", default_val.Z);
                    instance.Add(vector);
                }
            }
            return default_val;
        }

        /// <summary>
        /// Follows the same rules for Point2D, with only X and Y items, so HasItem("X") alone
        /// decides whether a new point is built.
        /// </summary>
        public static Point2D Item(this XObjectElement instance, string name, Point2D default_val)
        {
            if (instance.IsReading)
            {
                XObjectElement instance2 = instance.ObjectElement(name);
                if (instance2 == null) return default_val;
                if (instance2.HasItem("X"))
                {
                    Point2D result = new Point2D();
                    result.X = instance2.Item("X", default_val != null ? default_val.X : result.X);
                    result.Y = instance2.Item("Y", default_val != null ? default_val.Y : result.Y);
                    return result;
                }
                else
                {
                    return default_val;
                }
            }
            else
            {
                if (default_val != null)
                {
                    XObjectElement vector = new XObjectElement(name, default_val.GetType());
                    vector.Item("X", default_val.X);
                    vector.Item("Y", default_val.Y);
                    instance.Add(vector);
                }
            }
            return default_val;
        }
    }
}
