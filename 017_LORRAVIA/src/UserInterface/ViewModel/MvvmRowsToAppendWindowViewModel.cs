/*
 * A dialog view model holding a row count that starts at 20, with the default title "Append Rows".
 */
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.UserInterface.ViewModel
{
    public class MvvmRowsToAppendWindowViewModel : DialogViewModelBase
    {
        public MvvmRowsToAppendWindowViewModel()
        {
            Number = 20;
        }

        public int Number { get; set; }

        public override string DefaultTitle => "Append Rows";
    }
}
