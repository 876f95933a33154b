using System.Collections.Generic;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// How the CSV importer splits the file: the delimiter and the first row it reads (one-based;
    /// the rows above it, e.g. headers, are skipped).
    /// </summary>
    public class CSVParserControlVM : ViewModelBase
    {
        public enum DelimiterTypes
        {
            Comma,
            Tab,
            Semicolon,
            Space
        }

        private DelimiterTypes _delimiterType = DelimiterTypes.Comma;
        private int _startRowValue = 1;

        public DelimiterTypes DelimiterType
        {
            get => _delimiterType;
            set
            {
                _set_field_and_notify_if_changed(ref _delimiterType, value);
                NotifyPropertyChanged(nameof(Delimiters));
            }
        }

        /// <summary>
        /// First row read, counting from 1; never below 1.
        /// </summary>
        public int StartRowValue
        {
            get => _startRowValue;
            set => _set_field_and_notify_if_changed(ref _startRowValue, value < 1 ? 1 : value);
        }

        /// <summary>
        /// The characters the chosen delimiter splits on.
        /// </summary>
        public char[] Delimiters => GetDelimiterChars(DelimiterType);

        /// <summary>
        /// The delimiters offered to the user, in the order shown.
        /// </summary>
        public IEnumerable<DelimiterTypes> DelimiterTypeList => (DelimiterTypes[])System.Enum.GetValues(typeof(DelimiterTypes));

        public static char[] GetDelimiterChars(DelimiterTypes type)
        {
            switch (type)
            {
                case DelimiterTypes.Tab:
                    return new[] { '\t' };
                case DelimiterTypes.Semicolon:
                    return new[] { ';' };
                case DelimiterTypes.Space:
                    return new[] { ' ' };
                default:
                    return new[] { ',' };
            }
        }
    }
}
