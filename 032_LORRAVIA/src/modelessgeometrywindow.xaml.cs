/*
 * Provides a base window that carries a fixed global coordinate offset and exposes it to XAML as a
 * value converter. A creation-window subclass turns key presses into named drawing commands, and
 * the converter itself is defined here too. A bound number is shown as the model value plus the
 * offset for the axis named in the converter parameter, and edits are converted back by
 * subtracting it. Creation windows report commands through KeyEvents as KeyPressed events whose
 * new value is the command text, and Return follows the same confirm path as the OK button.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace LORRAVIA
{
    public class ModelessGeometryWindow:ModelessWindow
    {    

        private devDept.Geometry.Vector3D _globalOffset;

        /// <summary>
        /// Used when no owner is given: the application's main window becomes the parent and the
        /// offset is zero, so the converter adds nothing.
        /// </summary>
        public ModelessGeometryWindow() : this(Application.Current.MainWindow, new devDept.Geometry.Vector3D(0, 0, 0)) { }
        public ModelessGeometryWindow(Window parent, devDept.Geometry.Vector3D offset) : base(parent, true)
        {
            GlobalOffset = offset;
            CoordinateConverter = new CoordinateOffsetConverter(GlobalOffset);
            // The converter enters the window's resources in the base constructor, before a
            // derived window's InitializeComponent runs, so its XAML can refer to it by the key
            // CoordinateConverter.
            this.Resources.Add("CoordinateConverter",CoordinateConverter);
        }


        /// <summary>
        /// Set once in the constructor. The converter is built from the same vector, and later
        /// assignments to the converter's Offset property leave this value unchanged.
        /// </summary>
        public devDept.Geometry.Vector3D GlobalOffset
        {
            get { return this._globalOffset; }
            private set
            {
                this._globalOffset = value;
            }
        }

        public CoordinateOffsetConverter CoordinateConverter { get; private set; }

        //This is a function that is optionally defined by a sub-class and 
        //  removes visual representations of the construction which are no
        //  longer when exiting the task.
        public virtual void Reset() { }
    }

    public class ModelessGeometryCreationWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Listeners receive a null sender and find the command text in the NewValue of the event
        /// args.
        /// </summary>
        public event PropertyChangedExtendedEventHandler KeyEvents;

        public ModelessGeometryCreationWindow(Window parent, devDept.Geometry.Vector3D offset,bool show_max_window_button=false)
            :base(parent,offset){
        }

        /// <summary>
        /// Maps keys to command strings. Return raises its own event through okayButtonHandler and
        /// skips the final block. Escape cancels the window before reporting Exit Drawing.
        /// </summary>
        public override void OnKeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            string ret = "";
            switch(e.KeyCode)
            {
                case System.Windows.Forms.Keys.Return:
                    // Focus moves to the window itself first so that any editor currently being
                    // typed into loses focus and commits its value before the OK path runs.
                    FocusManager.SetFocusedElement(this, this);
                    // The OK button path sets the result, tells listeners "Create Geometry" and
                    // closes the window.
                    this.okayButtonHandler(this, null);
                    return;
                case System.Windows.Forms.Keys.Escape:
                    ret = "Exit Drawing";
                    this.Cancel();
                    break;
                case System.Windows.Forms.Keys.A:
                    ret = "Arc Mode";
                    break;
                case System.Windows.Forms.Keys.C:
                    ret = "Close Polygon";
                    break;
                case System.Windows.Forms.Keys.P:
                    ret = "Toggle Plane";
                    break;
                case System.Windows.Forms.Keys.T:
                    ret = "Toggle Coordinates";
                    break;
                case System.Windows.Forms.Keys.Delete:
                    ret = "Delete Items";
                    break;
                default:
                    break;
            }
            // An empty string means the key has no command, so nothing is raised.
            if (KeyEvents != null && ret != "")
            {
                PropertyChangedExtendedEventArgs args = new PropertyChangedExtendedEventArgs("KeyPressed", null, ret, null);
                KeyEvents(null, args);
            }
        }

        /// <summary>
        /// Only records a positive result; closing is left to okayButtonHandler.
        /// </summary>
        public override void Okay()
        {
            this.ModelessResult = true;
        }
        /// <summary>
        /// The order matters. The result is set before listeners hear Create Geometry, and the
        /// window closes only after they have run.
        /// </summary>
        public override void okayButtonHandler(Object sender,RoutedEventArgs args)
        {
            Okay();

            if (KeyEvents != null)
            {
                PropertyChangedExtendedEventArgs event_args = new PropertyChangedExtendedEventArgs("KeyPressed", null, "Create Geometry", null);
                KeyEvents(null, event_args);
            }
            this.Close();
        }
    }

    /// <summary>
    /// Shifts one coordinate by the matching component of the offset. Convert adds it for display
    /// and ConvertBack subtracts it, so a round trip returns the input up to rounding. With offset
    /// (10, 20, 0) and parameter Y, 2.5 is shown as 22.5, and 22.5 typed back becomes 2.5.
    /// </summary>
    public class CoordinateOffsetConverter : System.Windows.Data.IValueConverter
    {
        private devDept.Geometry.Vector3D _offset;
        public CoordinateOffsetConverter(devDept.Geometry.Vector3D offset)
        {
            this._offset = offset;
        }

        /// <summary>
        /// Accepts only a boxed double, a boxed decimal or a string. Anything else, including null
        /// or a boxed int such as 5, gives null. Strings are parsed with the current culture, and
        /// text that fails to parse gives null instead of throwing.
        /// </summary>
        public static double? getDoubleFromObject(object value)
        {
            double? ret = value as double?;
            if (ret == null)
            {
                decimal? temp = value as decimal?;
                if (temp == null)
                {
                    String str_temp = value as String;
                    if (str_temp != null)
                    {
                        try
                        {
                            ret = System.Convert.ToDouble(str_temp);
                        }
                        catch (FormatException)
                        {
                            ret = null;
                        }
                        catch (OverflowException)
                        {
                            ret = null;
                        }
                    }
                }
                else
                {
                    ret = decimal.ToDouble((decimal)temp);
                }
            }
            return ret;
        }

        /// <summary>
        /// The parameter must be x, y or z, ignoring case, and any other string throws. If the
        /// value cannot be read as a number, or the offset is null, Binding.DoNothing is returned
        /// so the target keeps its current value.
        /// </summary>
        public object Convert(object value, Type targetType, Object param, System.Globalization.CultureInfo culture)
        {
            object vector_return;
            if (this._offset != (devDept.Geometry.Vector3D)null)
            {
                double? numerical = getDoubleFromObject(value);
                if (numerical != null)
                {
                    string coordinate = param as string;

                    if (coordinate.ToLower() == "x")
                    {
                        vector_return = (double)numerical + this._offset.X;
                    }
                    else if (coordinate.ToLower() == "y")
                    {
                        vector_return = (double)numerical + this._offset.Y;
                    }
                    else if (coordinate.ToLower() == "z")
                    {
                        vector_return = (double)numerical + this._offset.Z;
                    }
                    else
                    {
                        throw new Exception("Unknown coordinate.");
                    }
                    return vector_return;
                }
                else
                {
                    vector_return = Binding.DoNothing;
                }
            }
            else
            {
                vector_return = Binding.DoNothing;
            }
            return vector_return;
        }

        /// <summary>
        /// Uses the same parameter rules as Convert. Here DoNothing leaves the source property
        /// unchanged, so text that does not parse is never written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, Object param, System.Globalization.CultureInfo culture)
        {
            object vector_return;
            if (_offset != (devDept.Geometry.Vector3D)null)
            {
                double? numerical = getDoubleFromObject(value);
                if (numerical != null)
                {
                    string coordinate = param as string;

                    if (coordinate.ToLower() == "x")
                    {
                        vector_return = (double)numerical - this._offset.X;
                    }
                    else if (coordinate.ToLower() == "y")
                    {
                        vector_return = (double)numerical - this._offset.Y;
                    }
                    else if (coordinate.ToLower() == "z")
                    {
                        vector_return = (double)numerical - this._offset.Z;
                    }
                    else
                    {
                        throw new Exception("Unknown coordinate.");
                    }
                    return vector_return;
                }
                else
                {
                    vector_return = Binding.DoNothing;
                }
            }
            else
            {
                vector_return = Binding.DoNothing;
            }
            return vector_return;
        }

        /// <summary>
        /// A new offset affects only later conversions, because this setter sends no change
        /// notification to refresh bindings.
        /// </summary>
        public devDept.Geometry.Vector3D Offset
        {
            get
            {
                return this._offset;
            }
            set
            {
                this._offset = value;
            }
        }
    }
}
