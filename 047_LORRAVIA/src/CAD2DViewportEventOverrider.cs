using System;
using System.Windows;

namespace LORRAVIA
{
    #region CAD2DViewportEventContext

    // Instances of this type should be created in CAD2DViewport, 
    // and stores references to three methods:
    // a method to call the base mouse event
    // a method to override an event
    // a method to check if an event is overriden.

    /// <summary>
    /// Instances of this type should be created in CAD2DViewport, 
    /// and stores references to three methods:
    /// a method to call the base mouse event,
    /// a method to override a mouse event,
    /// a method to check if an event is overriden.
    /// </summary>
    public class CAD2DViewportEventContext
    {
        #region Fields
        // Method that calls the base event with given args.
        public Action<eCADHostMouseEventType, CADHostMouseEventArgs> CallBaseMouseEvent;

        // Method that overrides an event.
        protected Action<eCADHostMouseEventType, CADHostMouseEventHandler> OverrideMouseEvent;

        // Method that checks if an event has been overriden.
        protected Func<eCADHostMouseEventType, bool> IsEventOverriden;

        // Method that removes overrides for the relevant view controller.
        protected Action RemoveOverrides;
        #endregion

        #region Constructors

        // For copy-constructor.
        private void Set(Action<eCADHostMouseEventType, CADHostMouseEventHandler> overrideMouseEvent,
            Action<eCADHostMouseEventType, CADHostMouseEventArgs> callBaseMouseEvent,
            Func<eCADHostMouseEventType, bool> isEventOverriden,
            Action removeOverrides)
        {
            OverrideMouseEvent = overrideMouseEvent;
            CallBaseMouseEvent = callBaseMouseEvent;
            IsEventOverriden = isEventOverriden;
            RemoveOverrides = removeOverrides;
        }
        // For copy-constructor.
        private void SetFrom(CAD2DViewportEventContext other)
        {
            // Copies the delegate references, so the copy and the source call the same methods.
            Set(other.OverrideMouseEvent,
                other.CallBaseMouseEvent,
                other.IsEventOverriden,
                other.RemoveOverrides);
        }
        // For copy-constructor.
        protected CAD2DViewportEventContext(CAD2DViewportEventContext other)
        {
            SetFrom(other);
        }

        /// <summary>
        /// Create an instance with the relevant delegates 
        /// for controlling base mouse events.
        /// </summary>
        /// <param name="overrideMouseEvent">Expects a method 
        /// that overrides a given mouse event type.</param>
        /// <param name="callBaseMouseEvent">Expects a method 
        /// that calls a given mouse event type's base handler 
        /// delegate.</param>
        /// <param name="isEventOverriden">Expects a method 
        /// that returns true if a mouse event has been overriden.</param>
        /// <param name="removeOverrides">Expects a method that 
        /// removes overrides for the relevant delegate.</param>
        public CAD2DViewportEventContext(Action<eCADHostMouseEventType, CADHostMouseEventHandler> overrideMouseEvent,
            Action<eCADHostMouseEventType, CADHostMouseEventArgs> callBaseMouseEvent,
            Func<eCADHostMouseEventType, bool> isEventOverriden,
            Action removeOverrides)
        {
            Set(overrideMouseEvent, callBaseMouseEvent, isEventOverriden, removeOverrides);
        }
        #endregion
    }

    #endregion

    #region CAD2DViewportEventOverrider

    // This class is created in and used by the canvas' CAD2DViewportControllerContainer instance.

    /// <summary>
    /// This class is created in and used by the canvas' 
    /// CAD2DViewportControllerContainer instance.
    /// It provides a mechanism to override and call base mouse event handlers.
    /// Create instances of this class from the passed in instance of 
    /// CAD2DViewport(Control)EventContext.
    /// It (the CAD2DViewport(Control)EventContext) is created in 
    /// CAD2DViewport or CAD2DViewportControl respectively.
    /// </summary>
    public class CAD2DViewportEventOverrider : CAD2DViewportEventContext
    {
        #region Fields
        // Container that has all the entries for view controllers and the
        // state necessary to attach/detach them.
        private CAD2DViewportControllerContainer _container;

        // Stores the last routed event. Overriden handlers 
        // for each event type is also stored here.
        public eCADHostMouseEventType LastRoutedMouseEvent;
        /// <summary>
        /// One slot per overridable event type; GetOverridenHandler must list each slot added here,
        /// or OverrideEvent throws for the new type.
        /// </summary>
        private CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> OnMouseLeftButtonDown;
        private CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> OnMouseLeftButtonUp;
        private CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> OnMouseRightButtonDown;
        private CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> OnMouseMove;
        private CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> OnMouseLeftButtonDoubleClick;
        #endregion

        #region Constructors
        /// <summary>
        /// Pass in the context and the container and create the instance.
        /// </summary>
        public CAD2DViewportEventOverrider(CAD2DViewportEventContext con,
            CAD2DViewportControllerContainer container)
            : base(con)
        {
            _container = container;
        }
        #endregion
        

        // Returns a reference to the handler for a given event.
        private ref CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> GetOverridenHandler(eCADHostMouseEventType type)
        {
            // Returns a ref so callers can assign the slot in place rather than a copy of the
            // delegate.
            switch(type)
            {
                case eCADHostMouseEventType.MouseLeftButtonDown:
                    return ref OnMouseLeftButtonDown;
                case eCADHostMouseEventType.MouseLeftButtonUp:
                    return ref OnMouseLeftButtonUp;
                case eCADHostMouseEventType.MouseRightButtonDown:
                    return ref OnMouseRightButtonDown;
                case eCADHostMouseEventType.MouseMove:
                    return ref OnMouseMove;
                case eCADHostMouseEventType.MouseLeftButtonDoubleClick:
                    return ref OnMouseLeftButtonDoubleClick;
                default:
                    throw new ArgumentException("Invalid type");
            }
        }

        #region Public Utilities

        /// <summary>
        /// Override a mouse event.
        /// </summary>
        /// <param name="eventType">Type of mouse event to override.</param>
        /// <param name="ctrlrType">Type of the view controller. Used to find the context for the Controller.</param>
        /// <param name="newHandler">Override handler.</param>
        public void OverrideEvent(eCADHostMouseEventType eventType,
            eCAD2DViewportControllerType ctrlrType,
            CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> newHandler
            )
        {
            // Only one override per event type is allowed at a time; RemoveAllOverrides must run
            // before another controller can take the same event.
            if (IsEventOverriden.Invoke(eventType))
                throw new ArgumentException("Event already overriden.");

            // The slot is written before the host is told to route the event, so the first routed
            // call never finds it empty.
            ref CADHostMouseEventWithContextHandler<Tuple<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>> overridenHandler = 
                ref GetOverridenHandler(eventType);
            overridenHandler = newHandler ?? throw new ArgumentNullException("newHandler");

            // The wrapper reads the slot again on each call instead of capturing newHandler, so
            // clearing the slot later is seen by an already installed wrapper.
            OverrideMouseEvent.Invoke(eventType, (Point pt) =>
            {
                var handler = GetOverridenHandler(eventType);
                // Set before the handler runs so the handler can read which event routed it.
                LastRoutedMouseEvent = eventType;
                // Providing the context for the Controller.
                handler.Invoke(
                    Tuple.Create<CAD2DViewportControllerEntry, CAD2DViewportEventOverrider>(
                        _container.GetEntry(ctrlrType), this),
                    pt);
            });
        }

        /// <summary>
        /// Remove overrides for any controller managed by this class.
        /// </summary>
        public void RemoveAllOverrides()
        {
            // OnMouseLeftButtonDoubleClick is not cleared here, only the four slots listed.
            OnMouseLeftButtonDown = null;
            OnMouseLeftButtonUp = null;
            OnMouseRightButtonDown = null;
            OnMouseMove = null;
            // The host-side overrides are removed after the local slots are cleared.
            RemoveOverrides.Invoke();
        }
        #endregion
    }

    #endregion
    
}
