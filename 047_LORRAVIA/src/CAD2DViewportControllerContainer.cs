/*
 * Keeps one controller entry per controller type for a viewport, creating each controller by
 * reflection and switching it between attached and detached. AddControllers and RemoveControllers
 * split a flag value bit by bit into single-bit types that key the dictionary. Attaching gives the
 * entry the current UI event container and the shared overrider, and detaching takes the container
 * away again. A type must be added before it can be fetched, attached or detached.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    #region CAD2DViewportControllerContainer

    public class CAD2DViewportControllerContainer
    {
        #region CAD2DViewportControllerFactory

        internal static class CAD2DViewportControllerFactory
        {
            /// <summary>
            /// Builds an entry around a new controller with no UI event container and no context;
            /// AttachController supplies the container later.
            /// </summary>
            internal static CAD2DViewportControllerEntry MakeEmptyEntry(
                eCAD2DViewportControllerType type, 
                CAD2DViewport viewport)
            {
                return new CAD2DViewportControllerEntry(MakeInstance(type, viewport), null, null);
            }

            internal static CAD2DViewportController MakeInstance(eCAD2DViewportControllerType type, CAD2DViewport viewport)
            {
                // The enum member's TypeAttribute names the controller class; a member without one
                // leaves runtimeType null, which becomes an ArgumentException.
                var runtimeType = EnumExtension.GetAttribute<TypeAttribute>(type)?.Type;
                if (runtimeType == null)
                    throw new ArgumentException("CAD2DViewport: The runtime type for " + type.ToString() + " cannot be found." +
                        Environment.NewLine + "Add a TypeAttribute to " + type.ToString() + " in eCAD2DViewportControllerType.");
                try
                {
                    // Activator picks the constructor taking one CAD2DViewport; a missing or
                    // throwing constructor lands in the catch, which rethrows as ArgumentException
                    // with the original text.
                    return Activator.CreateInstance(runtimeType, new object[] { viewport }) as CAD2DViewportController;
                }
                catch(Exception e)
                {
                    throw new ArgumentException(
                        type.ToString() + " was mapped to runtime type " + runtimeType.ToString() 
                        + ".A constructor with signature (CAD2DViewport) cannot be found on " + runtimeType.ToString() + "."
                        + Environment.NewLine + Environment.NewLine + "Parent exception: " + Environment.NewLine
                        + e.ToString());
                }
            }
        }
        #endregion

        #region Fields
        private CAD2DViewport _viewport;
        private IUIEventContainer _uiEventContainer;
        private CAD2DViewportEventOverrider _overrider;
        /// <summary>
        /// Keys are single-bit types only, since AddControllers adds one entry per set bit.
        /// </summary>
        private Dictionary<eCAD2DViewportControllerType, 
            CAD2DViewportControllerEntry> _viewControllers;
        #endregion

        #region Constructors
        public CAD2DViewportControllerContainer(CAD2DViewport viewport,
            CAD2DViewportEventContext context)
        {
            _viewport = viewport;
            // The overrider gets this container so its event wrappers can look up the entry by
            // controller type when an event fires; _uiEventContainer stays null until
            // SetUIEventContainer is called.
            _overrider = new CAD2DViewportEventOverrider(context, this);
            _viewControllers = new Dictionary<eCAD2DViewportControllerType,
                CAD2DViewportControllerEntry>();
        } 
        #endregion

        #region Private utils

        // Util for checking if a type is in the view controllers collection.
        private bool Contains(eCAD2DViewportControllerType type)
        {
            return _viewControllers.ContainsKey(type);
        }
        #endregion

        #region Public Utilities

        // Util for getting an entry from a given type.
        public CAD2DViewportControllerEntry GetEntry(eCAD2DViewportControllerType type)
        {
            // The indexer throws KeyNotFoundException for a type that was never added.
            return _viewControllers[type];
        }

        public void AttachController(eCAD2DViewportControllerType type)
        {
            var entry = GetEntry(type);
            var controller = entry.Controller;
            if (controller.Attached)
                throw new ArgumentException(type.ToString() + " already attached.");
            // The container is set before Attach runs so the controller can use it; Attached is
            // set only after Attach returns, so a throwing Attach leaves the flag false.
            entry.UIEventContainer = _uiEventContainer;
            controller.Attach(entry, _overrider);
            controller.Attached = true;
        }

        public void DetachController(eCAD2DViewportControllerType type, bool reset = false)
        {
            var entry = GetEntry(type);
            var controller = entry.Controller;
            if (!controller.Attached)
                throw new ArgumentException(type.ToString() + " already detached.");
            // With reset the saved Context is dropped so a later attach starts without it; the UI
            // event container is cleared before Detach runs.
            if (reset) entry.Context = null;
            entry.UIEventContainer = null;
            controller.Detach(entry, _overrider);
            controller.Attached = false;
        }

        // Takes as a bitmask, any number of eCAD2DViewportControllerType types
        // and adds an appropriate controller for it, if it wasn't in the collection
        // before. attach = true, if the code should attach the controllers automatically
        // after creating the entry.
        public void AddControllers(eCAD2DViewportControllerType types, bool attach = false)
        {
            // Bit positions are scanned from the lowest set bit of types up to, not including, the
            // bound from HighestSetBit(2u); a set bit i gives the key 1 << i, so i = 3 gives the
            // type with value 8.
            int highestPossibleBitInInput = NumericExtensions.HighestSetBit(2u);
            int lowestPossibleBitInInput = NumericExtensions.LowestSetBit(
                (uint)types, highestPossibleBitInInput);

            if (lowestPossibleBitInInput == -1)
                return; // The "all" flag was given or "none" which is 0.

            for (int i = lowestPossibleBitInInput; i < highestPossibleBitInInput; ++i)
                if (NumericExtensions.GetBit((uint)types, i) == 1u)
                {
                    eCAD2DViewportControllerType curType = (eCAD2DViewportControllerType)(1 << i);
                    // Dictionary.Add throws on a duplicate, so a type already present is skipped.
                    if (Contains(curType))
                        continue;
                    _viewControllers.Add(
                        curType, 
                        CAD2DViewportControllerFactory.MakeEmptyEntry(curType, _viewport)
                        );

                    if (attach) AttachController(curType);
                } 
        }

        public void RemoveControllers(eCAD2DViewportControllerType types, bool reset = true)
        {
            int highestPossibleBitInInput = NumericExtensions.HighestSetBit(2u);
            int lowestPossibleBitInInput = NumericExtensions.LowestSetBit(
                (uint)types, highestPossibleBitInInput);

            if (lowestPossibleBitInInput == -1 || _viewControllers.Count == 0)
                return; // The "all" flag was given or "none" which is 0.

            for (int i = lowestPossibleBitInInput; i < highestPossibleBitInInput; ++i)
                if (NumericExtensions.GetBit((uint)types, i) == 1u)
                {
                    eCAD2DViewportControllerType curType = (eCAD2DViewportControllerType)(1 << i);
                    if (!Contains(curType))
                        continue;
                    // An attached controller is detached before its entry is dropped; reset
                    // defaults to true here, so its Context is cleared.
                    if (GetEntry(curType).Controller.Attached)
                        DetachController(curType, reset);
                    _viewControllers.Remove(curType);
                }
        }

        public bool IsAttached(eCAD2DViewportControllerType type)
        {
            // Contains is checked first so an unknown type yields false instead of throwing.
            return Contains(type) && GetEntry(type).Controller.Attached;
        }
        #endregion

        #region UIEvent utils
        public void SetUIEventContainer(IUIEventContainer uiEventContainer)
        {
            // Only later attachments pick this up; entries already attached keep the container
            // they were given.
            _uiEventContainer = uiEventContainer;
        }
        #endregion
    }

    #endregion
}
