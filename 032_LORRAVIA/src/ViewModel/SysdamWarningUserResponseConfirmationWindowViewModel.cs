using System;
using System.Collections.Generic;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ViewModel
{
    /// <summary>
    /// Shows the warnings of a Sysdam file import and, when the file repeats readings for the same
    /// time, asks whether the first or the last of them is used.
    /// </summary>
    public class SysdamWarningUserResponseConfirmationWindowViewModel : DialogViewModelBase
    {
        public SysdamWarningUserResponseConfirmationWindowViewModel(string warning, bool hasDuplicateEntries)
        {
            Warning = warning ?? "";
            HasDuplicateEntries = hasDuplicateEntries;
        }

        public override string DefaultTitle => "Sysdam Import";

        /// <summary>
        /// The warnings of the import; empty when there are none.
        /// </summary>
        public string Warning { get; }

        public bool HasWarning => !string.IsNullOrEmpty(Warning);

        /// <summary>
        /// Whether some sensor has more than one reading for the same time.
        /// </summary>
        public bool HasDuplicateEntries { get; }

        /// <summary>
        /// The choices for repeated readings.
        /// </summary>
        public IEnumerable<SysdamDupEntry> DupEntryOptions => (SysdamDupEntry[])Enum.GetValues(typeof(SysdamDupEntry));

        private SysdamDupEntry _selectedDupEntry = SysdamDupEntry.First;
        /// <summary>
        /// Which of the repeated readings of a time is used: the first or the last in the file.
        /// </summary>
        public SysdamDupEntry SelectedDupEntry
        {
            get { return _selectedDupEntry; }
            set
            {
                _selectedDupEntry = value;
                OnPropertyChanged();
            }
        }
    }
}
