/*
 * Event data for a mouse event, holding one WPF click point.
 */
using LORRAVIA;
using System;
using System.Windows;

namespace LORRAVIA
{
    public class CADHostMouseEventArgs : EventArgs
    {
        public System.Windows.Point clickPoint;

        public CADHostMouseEventArgs() : base()
        { }
    }
}
