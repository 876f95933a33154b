/*
 * Adapts 3D coordinate properties, either Point3D or Vector3D, for display and editing in a data
 * grid. It also supplies the context that lets the LORRAVIA property generator, stats generator
 * and template selector recognise such properties. The context reports both types as coordinates
 * and builds a DataGridCoordinateDisplayProperty for them, and each generator and selector
 * subclass differs from its base only by installing that context. The display property reads and
 * writes the underlying value by reflection, converting vectors to and from points, and
 * round-trips it as "(x,y,z)" text in the invariant culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Grid;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    public class DataGridCoordinateDisplayProperty : DataGridDisplayProperty
    {

        /// <summary>
        /// Exposes the value as a Point3D either way. A Vector3D property is read into a new point,
        /// and an assigned point is written back as a new Vector3D, so one template can edit both
        /// kinds.
        /// </summary>
        public devDept.Geometry.Point3D CoordinateValue
        {
            get
            {
                if (IsCoordinateVector)
                {
                    Vector3D value = _property.GetValue(PropertyClass) as Vector3D;
                    return new devDept.Geometry.Point3D(value.X, value.Y, value.Z);
                }
                else
                {
                    return _property.GetValue(PropertyClass) as devDept.Geometry.Point3D;
                }
            }
            set
            {
                if (IsCoordinateVector)
                {
                    _property.SetValue(PropertyClass, new Vector3D(value.X, value.Y, value.Z));
                }
                else
                {
                    _property.SetValue(PropertyClass, value);
                }

                // Runs after the reflection write, so the base class's post-change handling sees
                // the new value.
                CommonPostProcessValueChanged();
            }
        }

        /// <summary>
        /// Decided from the declared type of the reflected property, not from the runtime value.
        /// </summary>
        public bool IsCoordinateVector { get { return _property.PropertyType == typeof(Vector3D); } }

        public DataGridCoordinateDisplayProperty(IRFCProperty lorraviaProperty, string name, PropertyInfo pi, Action regenerationAction) : 
            base(lorraviaProperty, name, pi, regenerationAction)
        {

        }

        /// <summary>
        /// Each component keeps up to six significant digits, so (1.5, 2, -3) becomes "(1.5,2,-3)"
        /// and 1234567 becomes "1.23457E+06". Reading such text back can therefore give a slightly
        /// rounded value.
        /// </summary>
        public override string GetString()
        {
            devDept.Geometry.Point3D value = CoordinateValue;
            return String.Format(CultureInfo.InvariantCulture, "({0:g6},{1:g6},{2:g6})", value.X, value.Y, value.Z);
        }

        public override void SetString(string newValue)
        {
            // For "(1.5,2,-3)" the four indices are 0, 4, 6 and 9, which give "1.5", "2" and "-3".
            // With no '(' IndexOf returns -1, so the first part starts at index 0 and "1,2,3)"
            // still parses. A third comma lands inside the middle part, which then fails to parse.
            int indexStartFirst = newValue.IndexOf('(');
            int indexEndFirst = newValue.IndexOf(',');
            int indexStartSecond = newValue.LastIndexOf(',');
            int indexEndSecond = newValue.LastIndexOf(')');

            // Text with no ',' after its '(', only one ',' or no ')' after the last ',' leaves the
            // value unchanged.
            if (indexEndFirst <= indexStartFirst || indexStartSecond <= indexEndFirst || indexEndSecond <= indexStartSecond)
            {
                return;
            }
            string sFirst = newValue.Substring(indexStartFirst + 1, indexEndFirst - indexStartFirst - 1);
            string sSecond = newValue.Substring(indexEndFirst + 1, indexStartSecond - indexEndFirst - 1);
            string sThird = newValue.Substring(indexStartSecond + 1, indexEndSecond - indexStartSecond - 1);

            // Parses with the invariant culture, as GetString writes it. If any part fails, the
            // value stays as it was and nothing is reported.
            if (double.TryParse(sFirst, NumberStyles.Float, CultureInfo.InvariantCulture, out double first)
                && double.TryParse(sSecond, NumberStyles.Float, CultureInfo.InvariantCulture, out double second)
                && double.TryParse(sThird, NumberStyles.Float, CultureInfo.InvariantCulture, out double third))
            {
                if (IsCoordinateVector)
                {
                    // Assigning through CoordinateValue reuses its setter, which converts to a
                    // Vector3D when needed and runs the change handling.
                    CoordinateValue = new devDept.Geometry.Point3D(first, second, third);
                }
                else
                {
                    CoordinateValue = new devDept.Geometry.Point3D(first, second, third);
                }
            }
        }

        public override void NotifyChange()
        {
            // Raises change notification for CoordinateValue so that bound grid cells re-read the
            // value.
            NotifyPropertyChanged("CoordinateValue");
        }
    }

    public class LORRAVIA3DPropertyGeneratorContext : LORRAVIAPropertyGeneratorContext
    {
        /// <summary>
        /// Both Vector3D and Point3D count as coordinates, matching the two cases the display
        /// property handles.
        /// </summary>
        public override bool IsTypeCoordinate(Type propertyType)
        {
            return (propertyType == typeof(devDept.Geometry.Vector3D) || propertyType == typeof(devDept.Geometry.Point3D));
        }

        public override bool IsDisplayPropertyCoordinate(DataGridDisplayProperty displayProperty)
        {
            return (displayProperty as DataGridCoordinateDisplayProperty != null);
        }

        public override DataGridDisplayProperty GetCoordinateDisplayProperty(IRFCProperty lorraviaProperty, string name, PropertyInfo pi, Action regenerationAction)
        {
            return new DataGridCoordinateDisplayProperty(lorraviaProperty, name, pi, regenerationAction);
        }

        public override string GetCoordinateTemplateName()
        {
            return GetCoordinateTemplateNameStatic();
        }

        /// <summary>
        /// Static so the name can be read without a context instance; the instance override returns
        /// the same string.
        /// </summary>
        public static string GetCoordinateTemplateNameStatic()
        {
            return "coordinatePropertyTemplate";
        }
    }

    public class LORRAVIA3DPropertyGenerator : LORRAVIAPropertyGenerator
    {
        protected override LORRAVIAPropertyGeneratorContext _generatorContext { get; }

        public LORRAVIA3DPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher,
            IStagedProject activeProject, bool enableStats = true, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.AllPublic)
    : base(newProperty, units, regenerationAction, propertyLauncher, activeProject, enableStats, filter)
        {
            // Assigned only after the base constructor has returned, so this property is still
            // null while that constructor runs.
            _generatorContext = new LORRAVIA3DPropertyGeneratorContext();
        }
    }

    public class LORRAVIA3DStatsPropertyGenerator : LORRAVIAStatsPropertyGenerator
    {
        protected override LORRAVIAPropertyGeneratorContext _generatorContext { get; }

        public LORRAVIA3DStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher,
            IStagedProject activeProject)
    : base(newProperty, units, regenerationAction, propertyLauncher, activeProject)
        {
            _generatorContext = new LORRAVIA3DPropertyGeneratorContext();
        }
    }


    public class Generating3DPropertyTemplateSelector : GeneratingPropertyTemplateSelector
    {
        protected override LORRAVIAPropertyGeneratorContext _context { get; }

        public Generating3DPropertyTemplateSelector() : base()
        {
            // Gives the selector the 3D context, so its coordinate checks also accept Point3D and
            // Vector3D properties.
            _context = new LORRAVIA3DPropertyGeneratorContext();
        }
    }

}
