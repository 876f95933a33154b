/*
 * Turns keyboard and mouse input on an Eyeshot model into interactive rotate, translate and scale
 * operations on a shape. Pressing r, t or s while the left button is up creates a
 * MouseBasedManipulator at the shape origin and swaps the key handlers. From then on, mouse moves
 * preview a transformation, typed numbers set an exact amount and x, y or z picks an axis. A left
 * click, Enter or the Done menu commits; Escape, c or the Cancel menu cancels. Both endings remove
 * the helper line, arc and label and reattach the action-choosing handler, and results leave the
 * class only through its EventHandler fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static LORRAVIA.MouseBasedManipulator;
using Eyeshot = devDept.Eyeshot;
using Geometry = devDept.Geometry;
using Entities = devDept.Eyeshot.Entities;
using System.Drawing;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ViewModel
{
    /// <summary>
    /// Owns the handler wiring on one model: the constructor attaches the idle key and mouse
    /// listeners, and each action attaches and later detaches its own set.
    /// </summary>
    public class KeyBasedManipulator
    {
        private readonly Eyeshot.Model _3DViewportLayout;
        /// <summary>
        /// Holds "rotate", "translate" or "scale" once a key starts an action; every switch and
        /// display branch compares against these exact strings.
        /// </summary>
        private string action; // representing the action to performed.
        /// <summary>
        /// Snapshot of realTimeOrigin taken when an action starts; previews, cancels and the helper
        /// geometry all measure from it.
        /// </summary>
        private Geometry.Point3D origin=default;
        /// <summary>
        /// Updated on every mouse move and handed to a new manipulator as its starting screen
        /// point.
        /// </summary>
        private Geometry.Point2D realTimeMousePosition=default; //expressed in screen coordinates and not world coordinates
        /// <summary>
        /// World point under the cursor, recomputed in DrawElements; it starts at the shape origin
        /// and is the far end of the scale helper line.
        /// </summary>
        public Geometry.Point3D TextPoint { get; private set; }
        /// <summary>
        /// Cursor's world point on the first rotate move; the mouse-driven angle arc starts here.
        /// </summary>
        private Geometry.Point3D savedTextPoint = default;
        private Geometry.Point2D savedMousePoint = default;
        private Entities.Line visualLine;
        private Entities.Line rotateBaseLine;
        private Entities.Arc degreeArc;
        private double savedAngle;

        /// <summary>
        /// True from a left button press until any button is released; while true, ChooseAction
        /// ignores keys so an action cannot start mid-drag.
        /// </summary>
        private bool pressed;
        /// <summary>
        /// Set when an r action starts and cleared on commit or cancel; every
        /// TransformationEventArgs carries it as its Rotation flag.
        /// </summary>
        public bool rotated;
        /// <summary>
        /// Becomes true after the first mouse-driven rotate preview and is cleared on commit or
        /// cancel.
        /// </summary>
        public bool rotating;
        /// <summary>
        /// Current origin of the shape; each preview resets it to origin and then moves it by the
        /// translation, so the translate helper line can end at it.
        /// </summary>
        public Geometry.Point3D realTimeOrigin = new Geometry.Point3D(0.0,0.0,0.0);
        /// <summary>
        /// Shape axes as changed by the current preview; after each rotate preview they are copied
        /// into the manipulator.
        /// </summary>
        private Geometry.Vector3D shapeXAxis = Geometry.Vector3D.AxisX;
        private Geometry.Vector3D shapeYAxis = Geometry.Vector3D.AxisY;
        private Geometry.Vector3D shapeZAxis = Geometry.Vector3D.AxisZ;
        /// <summary>
        /// Axes captured at action start; every preview rebuilds the shape axes from these copies,
        /// so rotations from successive mouse moves or keys do not accumulate.
        /// </summary>
        private Geometry.Vector3D initialXAxis = Geometry.Vector3D.AxisX;
        private Geometry.Vector3D initialYAxis = Geometry.Vector3D.AxisY;
        private Geometry.Vector3D initialZAxis = Geometry.Vector3D.AxisZ;
        public MouseBasedManipulator manipulator { get; private set; }
        /// <summary>
        /// Radius of the typed-angle arc; it is 6 until a mouse rotation draws a base line, whose
        /// length then replaces it, and the mouse arc uses one third of it.
        /// </summary>
        private double rotateBaseLineLength=6;
        /// <summary>
        /// Fixed by the constructor; when false the r key is ignored.
        /// </summary>
        private readonly bool rotateAllowed = true;
        /// <summary>
        /// Prompt text rebuilt on each preview, such as "Distance: 2.50"; this class only sets it.
        /// </summary>
        public string DisplayText { get; set; }
        private NumberInput userInput = new NumberInput();
        /// <summary>
        /// Set by the first accepted key in EnterValue; while set, mouse moves no longer preview,
        /// so the typed value stays in effect until commit or cancel.
        /// </summary>
        public bool enteringValue;
        /// <summary>
        /// Tells DrawElements whether the gray rotate base line exists yet; cleared on commit,
        /// cancel and after a typed rotation is drawn.
        /// </summary>
        public bool baseLineDrawn;
        /// <summary>
        /// The single label currently added to the viewports, so removeLabel knows what to take
        /// out.
        /// </summary>
        private Eyeshot.Labels.Label _addedLabel = null;
        #region Events
        /// <summary>
        /// Raised when an action starts, always carrying an identity matrix.
        /// </summary>
        public EventHandler OnBegin;
        /// <summary>
        /// Raised with the new transformation on each mouse move or accepted typed key.
        /// </summary>
        public EventHandler OnPreview;
        public EventHandler OnCommit;
        public EventHandler OnCancel;
        public EventHandler OnDrawBall;
        /// <summary>
        /// Raised before each rotate preview; the typed path sends TransformationEventArgs but the
        /// mouse path sends plain EventArgs, so handlers must not assume the type.
        /// </summary>
        public EventHandler OnEnterRotation;
        #endregion
        /// <summary>
        /// Attaches the listeners that stay on while no action runs and sets both the origin
        /// tracker and TextPoint to ShapeOrigin; the shape axes start as the world axes.
        /// </summary>
        public KeyBasedManipulator(Eyeshot.Model ViewportLayout, Geometry.Point3D ShapeOrigin, bool rotateAllowed = true)
        {
            this._3DViewportLayout = ViewportLayout;
            _3DViewportLayout.KeyPress += ChooseAction;
            _3DViewportLayout.MouseMove += GetMousePos;
            _3DViewportLayout.MouseDown += MousePress;
            _3DViewportLayout.MouseUp += MouseRelease;

            shapeXAxis = Geometry.Vector3D.AxisX;
            shapeYAxis = Geometry.Vector3D.AxisY;
            shapeZAxis = Geometry.Vector3D.AxisZ;
            initialXAxis = Geometry.Vector3D.AxisX;
            initialYAxis = Geometry.Vector3D.AxisY;
            initialZAxis = Geometry.Vector3D.AxisZ;
            realTimeOrigin = ShapeOrigin;
            TextPoint = ShapeOrigin;
            this.rotateAllowed = rotateAllowed;
        }
        private void GetMousePos(Object sender, MouseEventArgs e)
        {
            realTimeMousePosition = new Geometry.Point2D(e.X, e.Y);
        }
        private void MousePress(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                pressed = true;
        }
        private void MouseRelease(Object sender, MouseEventArgs e)
        {
            // Any button release clears the flag, even though only the left button sets it.
            pressed = false;
        }
        /// <summary>
        /// Starts an action when r, t or s arrives with the left button up and more than one entity
        /// in the scene. It builds a fresh manipulator, attaches the action handlers, detaches
        /// itself and snapshots the origin and axes for later resets.
        /// </summary>
        private void ChooseAction(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 'r' && e.KeyChar != 't' && e.KeyChar != 's') // rotation, translation or scaling
                return;//invalid action
            if (e.KeyChar == 'r' && !rotateAllowed)
                return; //when rotation flag is off
            if (_3DViewportLayout.Entities.Count <= 1)
                return;//when there is no shape but a ball as reference on the view

            if (pressed == true)//when left mouse button is pressed, action is not allowed
                return;


            // The manipulator starts from the last known cursor position and the current origin,
            // so the first preview measures movement from where the cursor was when the key was
            // pressed.
            manipulator = new MouseBasedManipulator(new ProjectionHandler(this._3DViewportLayout, this.realTimeOrigin), realTimeMousePosition, this.realTimeOrigin);
            manipulator.ShapeXAxis = shapeXAxis;
            manipulator.ShapeYAxis = shapeYAxis;
            manipulator.ShapeZAxis = shapeZAxis;

            // These two key handlers stay attached until commit or cancel; ChooseAlignedAxis is
            // added first, so it runs before EnterValue for each key.
            _3DViewportLayout.KeyPress += ChooseAlignedAxis;
            _3DViewportLayout.KeyPress += EnterValue;

            // Done and Cancel in the right-click menu end the action the same way as a click or
            // Escape.
            CommandList.DoneMenuEventHandler += DoneRightClick;
            CommandList.CancelMenuEventHandler += CancelRightClick;
            if (e.KeyChar == 'r')
            {
                action = "rotate";
                rotated = true;
                _3DViewportLayout.MouseMove += RealTimeTransform;
                _3DViewportLayout.MouseClick += ConfirmTransform;
                // Detaching ChooseAction keeps further r, t or s keys from starting a second
                // action on top of this one.
                _3DViewportLayout.KeyPress -= ChooseAction;

                OnBegin?.Invoke(this, new TransformationEventArgs(new Geometry.Identity(), rotated)); //set Translation in viewmodel to Identity Matrix

            }
            else if (e.KeyChar == 't')
            {
                action = "translate";
                _3DViewportLayout.MouseMove += RealTimeTransform;
                _3DViewportLayout.MouseClick += ConfirmTransform;
                _3DViewportLayout.KeyPress -= ChooseAction;
                OnBegin?.Invoke(this, new TransformationEventArgs(new Geometry.Identity(), rotated));

            }
            else if (e.KeyChar == 's')
            {
                action = "scale";
                _3DViewportLayout.MouseMove += RealTimeTransform;
                _3DViewportLayout.MouseClick += ConfirmTransform;
                _3DViewportLayout.KeyPress -= ChooseAction;
                OnBegin?.Invoke(this, new TransformationEventArgs(new Geometry.Identity(), rotated));
            }
            // The snapshots are new objects, so the later in-place TransformBy calls on
            // realTimeOrigin and the shape axes leave them untouched.
            origin = new Geometry.Point3D(this.realTimeOrigin.X, this.realTimeOrigin.Y, this.realTimeOrigin.Z);
            initialXAxis = new Geometry.Vector3D(this.shapeXAxis.X, this.shapeXAxis.Y, this.shapeXAxis.Z);
            initialYAxis = new Geometry.Vector3D(this.shapeYAxis.X, this.shapeYAxis.Y, this.shapeYAxis.Z);
            initialZAxis = new Geometry.Vector3D(this.shapeZAxis.X, this.shapeZAxis.Y, this.shapeZAxis.Z);

            // Every action starts in the screen-normal direction; the axis keys change it
            // afterwards.
            manipulator.Direction = ManipDirection.ScreenNormal;

        }
        /// <summary>
        /// Handles typed numeric entry during an action: digits, '.', '-', 'e', 'E', Backspace and
        /// Enter edit or commit the value and redraw the helpers. Every key reaching this handler
        /// except Enter is marked handled at the end.
        /// </summary>
        private void EnterValue(Object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || e.KeyChar == '.' || e.KeyChar == '-' || e.KeyChar == 'e' || e.KeyChar == 'E' || e.KeyChar == (char)Keys.Back || e.KeyChar == (char)Keys.Enter)
            {
                enteringValue = true;
                // The origin is reset before the typed value is applied, so each key re-applies
                // the whole number from the action start rather than adding to the previous
                // preview.
                realTimeOrigin = (Geometry.Point3D)origin.Clone();
                if (e.KeyChar == (char)Keys.Back)
                {
                    userInput.DeleteLastInput();
                }
                else if (e.KeyChar == (char)Keys.Enter)
                {
                    // Enter commits the manipulator's current matrix and returns before any
                    // redraw, because commit removes the helpers.
                    CommitingTransformation();
                    return;
                }
                else if (char.IsDigit(e.KeyChar) || e.KeyChar == '.' || e.KeyChar == '-' || e.KeyChar == 'e' || e.KeyChar == 'E')
                {
                    userInput.EnterLastInput(e.KeyChar);
                }
                switch (action)
                {
                    case "rotate":
                        // Typing 4 and then 5 previews 4 degrees and then 45 degrees, each time
                        // measured from the action start.
                        OnEnterRotation?.Invoke(this, new TransformationEventArgs(manipulator.DoRotationByGivenDegree(userInput.NumberValue), rotated));
                        OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoRotationByGivenDegree(userInput.NumberValue), rotated)); // event based design to notify new translation
                        savedAngle = userInput.NumberValue;
                        // Each axis is rotated from its value at action start, so the axes always
                        // reflect the full typed angle only once.
                        shapeXAxis = new Geometry.Vector3D(this.initialXAxis.X, this.initialXAxis.Y, this.initialXAxis.Z);
                        shapeYAxis = new Geometry.Vector3D(this.initialYAxis.X, this.initialYAxis.Y, this.initialYAxis.Z);
                        shapeZAxis = new Geometry.Vector3D(this.initialZAxis.X, this.initialZAxis.Y, this.initialZAxis.Z);
                        shapeXAxis.TransformBy(manipulator.DoRotationByGivenDegree(userInput.NumberValue));
                        shapeYAxis.TransformBy(manipulator.DoRotationByGivenDegree(userInput.NumberValue));
                        shapeZAxis.TransformBy(manipulator.DoRotationByGivenDegree(userInput.NumberValue));

                        manipulator.ShapeXAxis = shapeXAxis;
                        manipulator.ShapeYAxis = shapeYAxis;
                        manipulator.ShapeZAxis = shapeZAxis;
                        break;
                    case "translate":
                        OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoTranslationByGivenDistance(userInput.NumberValue), rotated));
                        // The translated origin becomes the end of the helper line drawn below.
                        realTimeOrigin.TransformBy(manipulator.DoTranslationByGivenDistance(userInput.NumberValue));
                        break;
                    case "scale":
                        OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoScalingByGivenFactor(userInput.NumberValue), rotated));

                        break;
                    default:
                        break;
                }
                if (enteringValue == true)
                {
                    DisplayText = "";
                    // With nothing typed yet the text shows zero for the action, for example
                    // "Degrees: 0"; otherwise it shows the raw typed text, which may be something
                    // that does not parse, such as "3e".
                    if (userInput.enteredInput1 != "")
                    {
                        if (action == "rotate")
                        {
                            DisplayText = "Degrees: " + userInput.enteredInput1;
                        }
                        else if (action == "translate")
                        {
                            DisplayText = "Distance: " + userInput.enteredInput1;
                        }
                        else if (action == "scale")
                        {
                            DisplayText = "Scale Factor: " + userInput.enteredInput1;
                        }
                        else
                        {
                            DisplayText = userInput.enteredInput1;
                        }
                        
                    }
                    else
                    {
                        if (action == "rotate")
                        {
                            DisplayText = "Degrees: 0";
                        }
                        else if (action == "translate")
                        {
                            DisplayText = "Distance: 0";
                        }
                        else if (action == "scale")
                        {
                            DisplayText = "Scale Factor: 0";
                        }
                        else
                        {
                            DisplayText = "0";
                        }

                    }
                    Color red = Color.Red;
                    Color green = Color.Green;
                    Color blue = Color.Blue;
                    Color color;
                    // Colour follows the manipulator direction: X is red, Y is green, Z is blue,
                    // and any other direction uses the theme's node colour.
                    if (manipulator.Direction == ManipDirection.X)
                    {
                        color = red;
                    }
                    else if (manipulator.Direction == ManipDirection.Y)
                    {
                        color = green;
                    }
                    else if (manipulator.Direction == ManipDirection.Z)
                    {
                        color = blue;
                    }
                    else
                    {
                        color = ThemeControl.GetViewportColor("NodeElementColor");
                    }
                    // Old helpers are removed before new ones are added, so only one set is ever
                    // in the scene.
                    _3DViewportLayout.Entities.Remove(visualLine);
                    _3DViewportLayout.Entities.Remove(degreeArc);
                    _3DViewportLayout.Entities.Remove(rotateBaseLine);

                    if (action == "scale")
                    {
                        // For scaling, the line runs from the origin to the last projected cursor
                        // point, since typing does not move TextPoint.
                        visualLine = new Entities.Line(this.origin, TextPoint);
                        _3DViewportLayout.Entities.Add(visualLine, color);
                    }
                    else if (action == "translate")
                    {
                        visualLine = new Entities.Line(this.origin, this.realTimeOrigin);
                        _3DViewportLayout.Entities.Add(visualLine, color);
                    }
                    else if (action == "rotate")
                    {
                        // A zero value draws no rotation helpers. For 90, the arc lies in the
                        // plane through the origin normal to the camera view, with radius
                        // rotateBaseLineLength, from 0 to π/2 radians; the gray base line ends at
                        // the arc start and the coloured line at its end.
                        if (userInput.NumberValue != 0.0)
                        {
                            degreeArc = new Entities.Arc(new Geometry.Plane(this.origin, this._3DViewportLayout.Camera.ViewNormal), this.origin, rotateBaseLineLength, 0.0, Convert.ToDouble(userInput.NumberValue).ToRadians());
                            rotateBaseLine = new Entities.Line(this.origin, degreeArc.StartPoint);
                            rotateBaseLine.LineWeight = 100f;
                            visualLine = new Entities.Line(this.origin, degreeArc.EndPoint);
                            _3DViewportLayout.Entities.Add(rotateBaseLine, Color.Gray);
                            _3DViewportLayout.Entities.Add(visualLine, color);
                            _3DViewportLayout.Entities.Add(degreeArc, color);
                            baseLineDrawn = false;
                        }
                    }

                    // Raised after the helpers are redrawn so listeners can draw the reference
                    // ball over the new state.
                    OnDrawBall?.Invoke(this, new EventArgs());
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handles direction and cancel keys during an action. Pressing x, y or z selects that
        /// axis, and pressing the same key again returns to screen-normal, so x then x gives
        /// ScreenNormal. d resets the direction, and Escape or c cancels.
        /// </summary>
        private void ChooseAlignedAxis(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 'x' || e.KeyChar == 'y' || e.KeyChar == 'z' || e.KeyChar == 'd' || e.KeyChar == 'c' || e.KeyChar == (char)Keys.Escape)
            {
                switch (e.KeyChar)
                {
                    case 'x': // align x-axis after the first click
                        if (manipulator.Direction == ManipDirection.X)
                            manipulator.Direction = ManipDirection.ScreenNormal;
                        else
                            manipulator.Direction = ManipDirection.X;

                        break;
                    case 'y': // align y-axis after the first click
                        if (manipulator.Direction == ManipDirection.Y)
                            manipulator.Direction = ManipDirection.ScreenNormal;
                        else
                            manipulator.Direction = ManipDirection.Y;

                        break;
                    case 'z': // align z-axis after the first click
                        if (manipulator.Direction == ManipDirection.Z)
                            manipulator.Direction = ManipDirection.ScreenNormal;
                        else
                            manipulator.Direction = ManipDirection.Z;

                        break;
                    case 'o':
                        manipulator.Direction = ManipDirection.XYPlane;
                        break;
                    case 'p':
                        manipulator.Direction = ManipDirection.YZPlane;
                        break;
                    case 'q':
                        manipulator.Direction = ManipDirection.XZPlane;
                        break;
                    case 'd': // reset 
                        manipulator.Direction = ManipDirection.ScreenNormal;
                        break;
                    case (char)Keys.Escape:
                    case 'c':
                        CancelTransform();
                        break;
                    default:
                        manipulator.Direction = ManipDirection.ScreenNormal;
                        break;
                }

                // Whatever key was handled, the axes and origin go back to the action-start
                // snapshot; the next preview re-applies the transformation in the new direction.
                shapeXAxis = new Geometry.Vector3D(this.initialXAxis.X, this.initialXAxis.Y, this.initialXAxis.Z);
                shapeYAxis = new Geometry.Vector3D(this.initialYAxis.X, this.initialYAxis.Y, this.initialYAxis.Z);
                shapeZAxis = new Geometry.Vector3D(this.initialZAxis.X, this.initialZAxis.Y, this.initialZAxis.Z);
                realTimeOrigin = (Geometry.Point3D)this.origin.Clone();

            }

        }
        /// <summary>
        /// Projects the cursor to a world point and redraws the helper geometry and DisplayText for
        /// the current action and direction after a mouse-driven preview.
        /// </summary>
        private void DrawElements(Geometry.Point2D mousePoint)
        {
            // The projection is built around the snapshot origin rather than the moving
            // realTimeOrigin.
            ProjectionHandler projectionHandler = new ProjectionHandler((Eyeshot.Model)this._3DViewportLayout, this.origin);
            TextPoint = projectionHandler.ScreenToWorld(mousePoint);
            Color red = Color.Red;
            Color green = Color.Green;
            Color blue = Color.Blue;
            Color color;
            // Same colour rule as the typed path.
            if (manipulator.Direction == ManipDirection.X)
            {
                color = red;
            }
            else if (manipulator.Direction == ManipDirection.Y)
            {
                color = green;
            }
            else if (manipulator.Direction == ManipDirection.Z)
            {
                color = blue;
            }
            else
            {
                color = ThemeControl.GetViewportColor("NodeElementColor");
            }

            _3DViewportLayout.Entities.Remove(visualLine);
            _3DViewportLayout.Entities.Remove(degreeArc);

            if (action == "scale")
            {
                visualLine = new Entities.Line(this.origin, TextPoint);
                _3DViewportLayout.Entities.Add(visualLine, color);
            }
            else if (action == "translate")
            {
                visualLine = new Entities.Line(this.origin, this.realTimeOrigin);
                _3DViewportLayout.Entities.Add(visualLine, color);
            }

            else if (action == "rotate")
            {

                // The first rotate move draws a gray base line from the origin to the cursor and
                // records its end point and length; later moves leave it in place and draw only
                // the arc and the angle line.
                if (!baseLineDrawn)
                {
                    rotateBaseLine = new Entities.Line(this.origin, TextPoint);
                    _3DViewportLayout.Entities.Add(rotateBaseLine, Color.Gray);
                    savedTextPoint = (Geometry.Point3D)TextPoint.Clone();
                    baseLineDrawn = true;
                    rotateBaseLineLength = rotateBaseLine.Length();
                }

                else
                {

                    visualLine = new Entities.Line(this.origin, TextPoint);
                    bool reverse;
                    // A negative rotation angle reverses the arc, so it sweeps toward the side the
                    // cursor has turned to.
                    if (manipulator.RotationAngle < 0) reverse = true; else reverse = false;
                    // The arc runs from the saved base-line end to the current cursor point; with
                    // a base line of length 9 the radius is 3.
                    degreeArc = new Entities.Arc(new Geometry.Plane(this.origin, this._3DViewportLayout.Camera.ViewNormal),
                    this.origin, rotateBaseLineLength/3, savedTextPoint, TextPoint, reverse);
                    _3DViewportLayout.Entities.Add(visualLine, color);
                    _3DViewportLayout.Entities.Add(degreeArc, color);

                }
            }
            DisplayText = "";
            if (action == "rotate")
            {
                // RotationAngle is converted from radians for display; for example, π/4 shows as
                // "Degrees: 45.00".
                DisplayText = "Degrees: " + String.Format("{0:0.00}", manipulator.RotationAngle.ToDegrees());
            }
            else if (action == "translate")
            {
                // When an axis direction is active and the cursor lies below the start position on
                // that axis, a minus sign is prefixed. For example, with direction X, TextPoint.X
                // of 2, a start X of 5 and a distance of 3, the text reads "Distance: -3.00".
                if ((manipulator.Direction == ManipDirection.X && TextPoint.X < manipulator.initialPosition.X)
                    || (manipulator.Direction == ManipDirection.Y && TextPoint.Y < manipulator.initialPosition.Y)
                    || (manipulator.Direction == ManipDirection.Z && TextPoint.Z < manipulator.initialPosition.Z))
                {
                    DisplayText = "Distance: -" + String.Format("{0:0.00}", manipulator.TranslateDistance);
                }
                else
                {
                    DisplayText = "Distance: " + String.Format("{0:0.00}", manipulator.TranslateDistance);
                }
                
            }
            else if (action == "scale")
            {
                DisplayText = "Scale Factor: " + String.Format("{0:0.00}", manipulator.ScaleFactor);
            }
            else
            {
                DisplayText = "";
            }

        }
        /// <summary>
        /// Previews the active action for each mouse move, unless a value is being typed. It first
        /// restores the axes and origin from the snapshot, applies the manipulator's transformation
        /// for the current cursor and then redraws the helpers.
        /// </summary>
        private void RealTimeTransform(Object sender, MouseEventArgs e) // transform shape as mouse moves with the key pressed
        {
            if (this.enteringValue == true)
                return;
            shapeXAxis = new Geometry.Vector3D(this.initialXAxis.X, this.initialXAxis.Y, this.initialXAxis.Z);
            shapeYAxis = new Geometry.Vector3D(this.initialYAxis.X, this.initialYAxis.Y, this.initialYAxis.Z);
            shapeZAxis = new Geometry.Vector3D(this.initialZAxis.X, this.initialZAxis.Y, this.initialZAxis.Z);
            realTimeOrigin = new Geometry.Point3D(this.origin.X, this.origin.Y, this.origin.Z);
            
            if(!rotating && action == "rotate")
            {
                this.savedMousePoint = new Geometry.Point2D(e.X, e.Y);
            }

            switch (action)
            {
                case "rotate":
                    // The notification comes before the preview so listeners can prepare for
                    // rotation.
                    OnEnterRotation?.Invoke(this, new EventArgs());
                    OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoRotation(new Geometry.Point2D(e.X, e.Y)), rotated)); // event based design to notify new translation
                    // DoRotation is called once for the preview and once per axis with the same
                    // point, and each axis is rotated from its fresh snapshot copy.
                    shapeXAxis.TransformBy(manipulator.DoRotation(new Geometry.Point2D(e.X, e.Y)));
                    shapeYAxis.TransformBy(manipulator.DoRotation(new Geometry.Point2D(e.X, e.Y)));
                    shapeZAxis.TransformBy(manipulator.DoRotation(new Geometry.Point2D(e.X, e.Y)));
                    manipulator.ShapeXAxis = shapeXAxis;
                    manipulator.ShapeYAxis = shapeYAxis;
                    manipulator.ShapeZAxis = shapeZAxis;
                    rotating = true;
                    break;
                case "translate":
                    OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoTranslation(new Geometry.Point2D(e.X, e.Y)), rotated));
                    // Moving the origin lets the translate helper line follow the shape.
                    realTimeOrigin.TransformBy(manipulator.DoTranslation(new Geometry.Point2D(e.X, e.Y)));
                    break;
                case "scale":
                    OnPreview?.Invoke(this, new TransformationEventArgs(manipulator.DoScaling(new Geometry.Point2D(e.X, e.Y)), rotated));
                    break;
                default:
                    break;
            }
            savedMousePoint = new Geometry.Point2D(e.X, e.Y);
            // The helpers are drawn after the preview, so DrawElements reads the manipulator's
            // updated angle, distance and scale.
            DrawElements(new Geometry.Point2D(e.X, e.Y));
            OnDrawBall?.Invoke(this, new EventArgs());
        }
        private void ConfirmTransform(Object sender, MouseEventArgs e)
        {
            // Only a left click commits; other buttons leave the action running.
            if (e.Button != MouseButtons.Left)//only do the transformation when left mouse is pressed
                return;
            CommitingTransformation();
        }

        /// <summary>
        /// Enables addition of labels to the current viewport
        /// </summary>
        /// <param name="label"></param>
        public void addLabel(Eyeshot.Labels.Label label)
        {
            // Clear any existing label
            removeLabel();

            // Add new label
            if (label != null)
            {
                // If the model or its viewport list is missing, the label is neither added nor
                // tracked.
                if (_3DViewportLayout?.Viewports != null)
                {
                    _addedLabel = label;
                    // The same label instance is added to every viewport, so removeLabel can take
                    // it out of each one.
                    foreach (Eyeshot.Viewport viewport in _3DViewportLayout.Viewports)
                        viewport.Labels.Add(_addedLabel);
                }
            }
        }

        /// <summary>
        /// Removes added label from viewport
        /// </summary>
        public void removeLabel()
        {
            if (_addedLabel != null)
            {
                if (_3DViewportLayout?.Viewports != null)
                {
                    foreach (Eyeshot.Viewport viewport in _3DViewportLayout.Viewports)
                        viewport.Labels.Remove(_addedLabel);
                }
            }

            // The tracked label is cleared even when no viewports were found.
            _addedLabel = null;
        }
        /// <summary>
        /// Ends an action and keeps its result: it raises OnCommit, clears the typed input and
        /// helpers, resets the action flags and restores the idle handler set.
        /// </summary>
        private void CommitingTransformation()
        {
            // OnCommit runs before the state is reset, so handlers receive the matrix with the
            // rotated flag still describing this action.
            OnCommit?.Invoke(this, new TransformationEventArgs(manipulator.TransformationMatrix, rotated));

            userInput.ClearInput();
            _3DViewportLayout.Entities.Remove(visualLine);
            _3DViewportLayout.Entities.Remove(rotateBaseLine);
            _3DViewportLayout.Entities.Remove(degreeArc);
            removeLabel();

            rotated = false;
            enteringValue = false;
            baseLineDrawn = false;
            rotating = false;
            _3DViewportLayout.MouseMove -= RealTimeTransform;
            _3DViewportLayout.MouseClick -= ConfirmTransform;
            _3DViewportLayout.KeyPress -= ChooseAlignedAxis;
            _3DViewportLayout.KeyPress -= EnterValue;
            // Reattaching ChooseAction lets the next r, t or s start a new action with a fresh
            // manipulator.
            _3DViewportLayout.KeyPress += ChooseAction;

            CommandList.DoneMenuEventHandler -= DoneRightClick;
            CommandList.CancelMenuEventHandler -= CancelRightClick;
        }
        /// <summary>
        /// Detaches the key-press and button listeners that the constructor attached; it does not
        /// end a running action or detach that action's handlers.
        /// </summary>
        public void Unsubscribe()
        {
            _3DViewportLayout.KeyPress -= ChooseAction;
            _3DViewportLayout.MouseDown -= MousePress;
            _3DViewportLayout.MouseUp -= MouseRelease;
        }

        /// <summary>
        /// Ends an action without keeping it: it resets the direction, restores the snapshot axes
        /// and origin, raises OnCancel and then performs the same cleanup and handler swap as a
        /// commit.
        /// </summary>
        private void CancelTransform()
        {
            // The direction is reset before OnCancel is raised, which sends the manipulator's
            // current TransformationMatrix.
            manipulator.Direction = ManipDirection.ScreenNormal;

            shapeXAxis = this.initialXAxis.Clone() as Geometry.Vector3D;
            shapeYAxis = this.initialYAxis.Clone() as Geometry.Vector3D;
            shapeZAxis = this.initialZAxis.Clone() as Geometry.Vector3D;
            realTimeOrigin = (Geometry.Point3D)this.origin.Clone();
            OnCancel?.Invoke(this, new TransformationEventArgs(manipulator.TransformationMatrix, rotated));

            userInput.ClearInput();
            _3DViewportLayout.Entities.Remove(visualLine);
            _3DViewportLayout.Entities.Remove(rotateBaseLine);
            _3DViewportLayout.Entities.Remove(degreeArc);
            removeLabel();

            rotated = false;
            enteringValue = false;
            baseLineDrawn = false;
            rotating = false;
            _3DViewportLayout.MouseMove -= RealTimeTransform;
            _3DViewportLayout.MouseClick -= ConfirmTransform;
            _3DViewportLayout.KeyPress -= ChooseAlignedAxis;
            _3DViewportLayout.KeyPress -= EnterValue;
            _3DViewportLayout.KeyPress += ChooseAction;

            CommandList.DoneMenuEventHandler -= DoneRightClick;
            CommandList.CancelMenuEventHandler -= CancelRightClick;
        }

        /// <summary>
        /// Read-only payload for the events, pairing a transformation matrix with whether the
        /// action was a rotation.
        /// </summary>
        public class TransformationEventArgs : EventArgs
        {
            public readonly Geometry.Transformation Transformation;
            public readonly bool Rotation;
            public TransformationEventArgs(Geometry.Transformation transformation, bool rotation)
            {
                Rotation = rotation;
                Transformation = transformation;
            }
        }
        /// <summary>
        /// Collects typed characters as text and keeps a numeric value that tracks the longest
        /// prefix that parses.
        /// </summary>
        public class NumberInput
        {
            /// <summary>
            /// Text exactly as typed and shown in DisplayText; it may hold text that does not
            /// parse, such as "3e".
            /// </summary>
            public string enteredInput1 { get; private set; }
            /// <summary>
            /// Scratch buffer for prefix parsing, emptied at the end of each edit.
            /// </summary>
            private string enteredInput2;
            /// <summary>
            /// Value of the last prefix that parsed; it is kept whenever a later prefix fails.
            /// </summary>
            private double numberValue;
            private double savedNumberValue;
            private bool validDouble;
            public double NumberValue
            {
                get { return numberValue; }
            }
            public NumberInput()
            {
                enteredInput1 = "";
                enteredInput2 = "";
                numberValue = 0.0;
                savedNumberValue = 0.0;
                validDouble = false;
            }
            /// <summary>
            /// Appends the key, then re-parses the typed text one growing prefix at a time, keeping
            /// the value of the last prefix that parses. For example, "1.5" tries "1", "1." and
            /// "1.5" and ends at 1.5, while "-2" fails on "-" and ends at -2.
            /// </summary>
            public void EnterLastInput(char input)
            {
                enteredInput1 = this.enteredInput1 + input.ToString();
                for (int i = 0; i < enteredInput1.Length; i++)
                {
                    // When the new key is e or E, characters are copied without parsing, so "3e"
                    // keeps the value at 3. A following 2 then parses "3e2" as 300.
                    if (input == 'e' || input == 'E')
                    {
                        if (enteredInput2.Contains("e") == false && enteredInput2.Contains("E") == false)
                        {
                            enteredInput2 = enteredInput2 + enteredInput1.ElementAt(i).ToString();
                            continue;
                        }
                    }
                    enteredInput2 = enteredInput2 + enteredInput1.ElementAt(i).ToString();
                    savedNumberValue = numberValue;
                    // TryParse reads the text with the current culture's rules, including what '.'
                    // means.
                    validDouble = Double.TryParse(enteredInput2, out numberValue);
                    if (validDouble == false)
                    {
                        numberValue = savedNumberValue;
                        if (enteredInput1 != "-" && i == 1 && enteredInput1 != "." && i == 1
                            && enteredInput1 != "-." && i == 2 && enteredInput1 != "-0" && i == 2)
                        {
                            enteredInput1 = enteredInput1.Remove(enteredInput1.Length - 1);
                        }
                    }
                }
                enteredInput2 = "";
            }
            /// <summary>
            /// Drops the last typed character and recomputes the value from the shortened text. For
            /// example, "12.5" becomes "12." and parses to 12, while empty text or a lone "-" gives
            /// 0. Nothing happens when no text has been typed.
            /// </summary>
            public void DeleteLastInput()
            {
                if (enteredInput1.Length != 0)
                {
                    enteredInput1 = enteredInput1.Remove(enteredInput1.Length - 1);
                    if (enteredInput1.Length == 0 || enteredInput1 == "-")
                    {
                        numberValue = 0.0;
                    }
                    else
                    {
                        for (int i = 0; i < enteredInput1.Length; i++)
                        {
                            enteredInput2 = enteredInput2 + enteredInput1.ElementAt(i).ToString();
                            savedNumberValue = numberValue;
                            validDouble = Double.TryParse(enteredInput2, out numberValue);
                            if (validDouble == false)
                            {
                                numberValue = savedNumberValue;
                            }
                        }
                    }
                    enteredInput2 = "";
                }
            }
            /// <summary>
            /// Returns to the freshly constructed state: empty text and a value of 0.
            /// </summary>
            public void ClearInput()
            {
                enteredInput1 = "";
                enteredInput2 = "";
                numberValue = 0.0;
                savedNumberValue = 0.0;
                validDouble = false;
            }
        }
        /// <summary>
        /// Menu Done commits like Enter or a left click.
        /// </summary>
        public void DoneRightClick(object parameter, DoneCancelMenuEventArgs args)
        {
            CommitingTransformation();
        }
        /// <summary>
        /// Menu Cancel cancels like Escape or c.
        /// </summary>
        public void CancelRightClick(object parameter, DoneCancelMenuEventArgs args)
        {
            CancelTransform();
        }
    }
}
