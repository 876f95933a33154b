/*
 * Builds the text for an import summary dialog: two "N out of M" strings and two issue lists, one
 * for import errors and one for snap errors. The constructor builds all of this text once. Each
 * issue list is cut down to a display limit. The copy command sends both lists to the clipboard,
 * and the close command closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public class LineSegmentImportSummaryVM : LORRAVIA.GenericViewModel.DialogViewModelBase
    {
        private RelayCommand _copyCommand;
        private RelayCommand _closeCommand;
        /// <summary>
        /// This is the largest number of messages shown per list. Any messages past it are replaced
        /// by a single "..." line.
        /// </summary>
        private const int ErrorDisplayLimit = 100;

        public LineSegmentImportSummaryVM(int totalCount, int validCount, List<string> importErrorMsgList, int numSnapped, List<string> snapErrorMsgList)
        {
            ImportSuccessSummary = $"{validCount} out of {totalCount}";
            // The snap count is measured against the valid rows, not the total. For example, 8
            // snapped out of 10 valid out of 12 total shows "8 out of 10".
            SnapSuccessSummary = $"{numSnapped} out of {validCount}";

            ImportIssueDescriptionText = MakeIssueDescriptionText(importErrorMsgList);
            SnapIssueDescriptionText = MakeIssueDescriptionText(snapErrorMsgList);
        }

        public override string DefaultTitle => "Import Summary";

        // ImportIssueDescriptionText is kept as a distinct property for Copy - it uses this text to copy to clipboard.
        public string ImportIssueDescriptionText { get; set; }

        public string ImportSuccessSummary { get; }

        public string SnapSuccessSummary { get; }

        public string SnapIssueDescriptionText { get; set; }

        /// <summary>
        /// Both commands are created on first access and then cached, so bindings always get the
        /// same instance. Their can-execute check always returns true.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(OnClose, _ => true));

        public RelayCommand CopyCommand => _copyCommand ?? (_copyCommand = new RelayCommand(OnCopy, _ => true));

        private void OnCopy(object obj)
        {
            try
            {
                // The import text and snap text are joined by one newline, even when one or both
                // are empty.
                Clipboard.SetText(ImportIssueDescriptionText + "\n" + SnapIssueDescriptionText);
            }
            catch (Exception)
            {
                // If clipboard is unavailable, copy silently fails
            }
        }

        private void OnClose(object obj)
        {
            Close();
        }

        /// <summary>
        /// Builds a newline separated description for the import error list.
        /// </summary>
        private static string MakeIssueDescriptionText(List<string> errorMsgList)
        {
            if (errorMsgList == null || errorMsgList.Count == 0)
                return string.Empty;

            var errorRows = errorMsgList.Count;
            // For example, 250 messages give 100 display rows.
            var displayRows = Math.Min(errorRows, ErrorDisplayLimit);
            var text = string.Empty;
            for (var i = 0; i < displayRows; i++)
            {
                var em = errorMsgList[i];
                // A newline follows every row except the last one shown, so the text never ends
                // with a newline.
                text += i < displayRows - 1 ? em + "\n" : em;
            }

            // Only when the list was truncated does "\n..." go on a new line after the last shown
            // row.
            if (errorRows > ErrorDisplayLimit)
                text += "\n...";

            return text;
        }
    }
}
