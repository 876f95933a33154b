/*
 * Packs a CAD control event's sender and arguments into one Tuple so a single command parameter
 * carries both; CADViewModel unpacks these tuples in its mouse and work-completion handlers. Each
 * converter casts the sender with as, so a sender that is not a CADControl yields a null Item1.
 */
using DevExpress.Mvvm.UI;
using System;
using System.Windows.Input;
using devDept.Eyeshot;

namespace CADModelSpace
{

    public class CADControlMouseEventArgsConverter : EventArgsConverterBase<MouseEventArgs>
    {
        protected override object Convert( object sender, MouseEventArgs args )
        {
            return new Tuple<CADControl, MouseEventArgs>( sender as CADControl, args );
        }
    }
    public class CADControlSelectionChangedEventArgsConverter : EventArgsConverterBase<devDept.Eyeshot.Environment.SelectionChangedEventArgs>
    {
        protected override object Convert( object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs args )
        {
            return new Tuple<CADControl, devDept.Eyeshot.Environment.SelectionChangedEventArgs>( sender as CADControl, args );
        }
    }

    public class CADControlEventArgsConverter : EventArgsConverterBase<object>
    {
        protected override object Convert( object sender, object args )
        {
            return new Tuple< CADControl, object >( sender as CADControl, args );
        }
    }
}
