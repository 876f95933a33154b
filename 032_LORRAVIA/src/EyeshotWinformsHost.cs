/*
 * Hosts the WinForms Eyeshot user control inside WPF and lets a bound container know when that
 * control is ready. The Loaded event and the ChildChanged event each fire once and then
 * unsubscribe. Both call the same check, which registers this host with DocViewModel's
 * EyeshotContainer only when the host is loaded and has a child, and only if no host is registered
 * yet. The host also wraps the viewport's object manipulator. EnableObjectManipulator saves its
 * seven parts, swaps out the disabled ones and attaches an optional drag handler.
 * FinishObjectManipulator undoes that from the saved values, so it must follow an Enable call.
 */
namespace LORRAVIA
{
    #region Using directives
    using System;
    using System.Windows;
    using System.Windows.Forms.Integration;

    using devDept.Eyeshot;
    using devDept.Geometry;
    #endregion

    /// <summary>
    /// This class can be treated as a bridge between the WPF and WinForms elements of this application. 
    /// </summary>
    public class EyeshotWinformsHost : WindowsFormsHost
    {
        public EyeshotWinformsHost()
        {
            // Passing true as handledEventsToo makes OnLoaded run even when another handler has
            // already marked Loaded as handled.
            AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnLoaded), true);
            ChildChanged += OnChildChanged;
            IsObjectManipulatorOn = false;
            _omPartDisable = new ObjectManipulatorPartProperties(System.Drawing.Color.Black, false, false);
        }

        void OnChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs args)
        {
            // This is a one-shot subscription. Either this event or Loaded can arrive first, so
            // both run the same check, and whichever comes last finds both conditions met.
            ChildChanged -= OnChildChanged;

            notifyContainerIfLoaded();
        }

        private void OnLoaded(Object sender, RoutedEventArgs args)
        {
            // Removing the handler keeps the registration attempt to one per Loaded event source.
            this.RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnLoaded));

            notifyContainerIfLoaded();
        }

        private void notifyContainerIfLoaded()
        {
            // The IsEyeshotHostLoaded flag makes the first qualifying call win, so a later Loaded
            // or ChildChanged cannot replace a host that is already registered.
            if (IsLoaded && Child != null && !DocViewModel.EyeshotContainer.IsEyeshotHostLoaded)
            {
                DocViewModel.EyeshotContainer.EyeshotHost = this;
                DocViewModel.EyeshotContainer.IsEyeshotHostLoaded = true;
            }
        }

        /// <summary>
        /// This is a dependency property so that XAML can bind the container; its value is stored
        /// untyped and read back with an as-cast.
        /// </summary>
        public static readonly DependencyProperty DocViewModelProperty = DependencyProperty.Register(nameof(DocViewModel), typeof(IEyeshotContainer), typeof(EyeshotWinformsHost));
        public IEyeshotContainer DocViewModel
        {
            get => GetValue(DocViewModelProperty) as IEyeshotContainer;
            set => SetValue(DocViewModelProperty, value);
        }

        public bool IsObjectManipulatorOn { get; private set; }
        private ObjectManipulatorPartProperties _omPartDisable;
        private ObjectManipulatorPartProperties _omPartTranslateBackup;
        private ObjectManipulatorPartProperties _omPartTranslateXBackup;
        private ObjectManipulatorPartProperties _omPartTranslateYBackup;
        private ObjectManipulatorPartProperties _omPartTranslateZBackup;
        private ObjectManipulatorPartProperties _omPartRotateXBackup;
        private ObjectManipulatorPartProperties _omPartRotateYBackup;
        private ObjectManipulatorPartProperties _omPartRotateZBackup;
        private Action<object, ObjectManipulator.ObjectManipulatorEventArgs> _omMouseDragHandler;

        public void EnableObjectManipulator(Transformation initialTransform, bool centerOnEntities)
        {
            // This overload keeps every translate and rotate part active and attaches no drag
            // handler.
            EnableObjectManipulator(initialTransform, centerOnEntities, true, true, true, true, true, true, true, null);
        }

        public void EnableObjectManipulator(Transformation initialTransform, bool centerOnEntities,
            bool enableTranslate, bool enableTranslateX, bool enableTranslateY, bool enableTranslateZ,
            bool enableRotateX, bool enableRotateY, bool enableRotateZ,
            Action<object, ObjectManipulator.ObjectManipulatorEventArgs> mouseDragHandler)
        {
            // Child must be an Eyeshot3DView.EyeshotUserControl, or the cast throws.
            var viewport = ((Eyeshot3DView.EyeshotUserControl)Child).ViewportLayout;
            var om = viewport.ObjectManipulator;
            // The current parts are saved before any are swapped, so FinishObjectManipulator can
            // put them back exactly.
            _omPartTranslateBackup = om.Ball;
            _omPartTranslateXBackup = om.TranslateX;
            _omPartTranslateYBackup = om.TranslateY;
            _omPartTranslateZBackup = om.TranslateZ;
            _omPartRotateXBackup = om.RotateX;
            _omPartRotateYBackup = om.RotateY;
            _omPartRotateZBackup = om.RotateZ;
            // Each disabled part is set to the single _omPartDisable instance built in the
            // constructor.
            if (!enableTranslate)
            {
                om.Ball = _omPartDisable;
            }
            if (!enableTranslateX)
            {
                om.TranslateX = _omPartDisable;
            }
            if (!enableTranslateY)
            {
                om.TranslateY = _omPartDisable;
            }
            if (!enableTranslateZ)
            {
                om.TranslateZ = _omPartDisable;
            }
            if (!enableRotateX)
            {
                om.RotateX = _omPartDisable;
            }
            if (!enableRotateY)
            {
                om.RotateY = _omPartDisable;
            }
            if (!enableRotateZ)
            {
                om.RotateZ = _omPartDisable;
            }
            // The viewport recompiles its UI elements so the swapped parts take effect before the
            // manipulator is enabled.
            viewport.CompileUserInterfaceElements();
            _omMouseDragHandler = mouseDragHandler;
            if (_omMouseDragHandler != null)
            {
                // The stored Action is wrapped in a delegate over its Invoke method. Delegate
                // equality compares target and method, so the matching wrapper built in
                // FinishObjectManipulator removes this subscription.
                om.MouseDrag += new ObjectManipulator.ObjectManipulatorEventHandler(_omMouseDragHandler.Invoke);
            }
            IsObjectManipulatorOn = true;
            om.Enable(initialTransform, centerOnEntities);
        }

        public void FinishObjectManipulator()
        {
            var viewport = ((Eyeshot3DView.EyeshotUserControl)Child).ViewportLayout;
            var om = viewport.ObjectManipulator;
            // The manipulator is cancelled before its parts are restored and the handler is
            // detached.
            om.Cancel();
            IsObjectManipulatorOn = false;
            if (_omMouseDragHandler != null)
            {
                om.MouseDrag -= new ObjectManipulator.ObjectManipulatorEventHandler(_omMouseDragHandler.Invoke);
            }
            om.Ball = _omPartTranslateBackup;
            om.TranslateX = _omPartTranslateXBackup;
            om.TranslateY = _omPartTranslateYBackup;
            om.TranslateZ = _omPartTranslateZBackup;
            om.RotateX = _omPartRotateXBackup;
            om.RotateY = _omPartRotateYBackup;
            om.RotateZ = _omPartRotateZBackup;
            // The viewport recompiles again so the restored parts are shown.
            viewport.CompileUserInterfaceElements();
        }
    }
}
