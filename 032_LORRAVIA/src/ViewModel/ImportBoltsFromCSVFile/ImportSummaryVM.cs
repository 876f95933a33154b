/*
 * Builds the text for the summary dialog shown after a CSV bolt import: two "N out of M" counts
 * and two newline-joined lists of import and snapping problems. All four strings are fixed in the
 * constructor from the counts and message lists the caller passes in. The Copy command puts both
 * problem lists on the clipboard, and Close closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public class ImportSummaryVM : DialogViewModelBase
    {
        private RelayCommand _copyCommand;
        private RelayCommand _closeCommand;
        /// <summary>
        /// Caps how many messages each problem list shows; a longer list is cut at this many
        /// messages and ends with an ellipsis line.
        /// </summary>
        private const int ErrorDisplayLimit = 100;

        public ImportSummaryVM(int numOfBolts, int numOfValidBolts, List<string> importErrorMsgList, int numOfSnappedBolts,
            List<string> snapErrorMsgList)
        {
            ImportSuccessSummary = $"{numOfValidBolts} out of {numOfBolts}";
            // Snapping is counted against valid bolts, not all rows: 10 rows, 7 valid and 5
            // snapped give "7 out of 10" and "5 out of 7".
            SnapSuccessSummary = $"{numOfSnappedBolts} out of {numOfValidBolts}";
            ImportIssueDescriptionText = MakeIssueDescriptionText(importErrorMsgList);
            SnapIssueDescriptionText = MakeIssueDescriptionText(snapErrorMsgList);
        }

        public override string DefaultTitle => "Import Summary";

        /// <summary>
        /// The commands are created on first access and then reused.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??=
                        new RelayCommand(OnClose, _ => true);

        public RelayCommand CopyCommand => _copyCommand ??=
                        new RelayCommand(OnCopy, _ => true);

        public string ImportIssueDescriptionText { get; set; }

        public string ImportSuccessSummary { get; }
        public string SnapSuccessSummary { get; }

        public string SnapIssueDescriptionText { get; set; }

        private void OnCopy(object obj)
        {
            // The two lists are joined by a single newline, so an empty import list makes the
            // clipboard text start with a newline.
            static void SetClipboardText(ImportSummaryVM vm)
            {
                Clipboard.SetText(vm.ImportIssueDescriptionText + "\n" + vm.SnapIssueDescriptionText);
            }

            try
            {
                SetClipboardText(this);
            }
            catch (Exception)
            {
                //IGNORED - Clipboard sometimes throws random exceptions about it being non-null
            }
        }

        private void OnClose(object obj)
        {
            Close();
        }


        /// <summary>
        /// Joins the messages with newlines and puts no newline after the last one shown. Example:
        /// ["a", "b", "c"] gives "a\nb\nc"; 150 messages give the first 100 joined, then "\n...";
        /// an empty list gives an empty string.
        /// </summary>
        private static string MakeIssueDescriptionText(List<string> errorMsgList)
        {
            string summaryText = string.Empty;
            int numOfSnappingIssues = errorMsgList.Count;
            var numOfDisplayLines = Math.Min(numOfSnappingIssues, ErrorDisplayLimit);
            for (int i = 0; i < numOfDisplayLines; i++)
            {
                var issue = errorMsgList[i];
                if (i < numOfDisplayLines - 1)
                {
                    summaryText += issue + "\n";
                }
                else
                {
                    summaryText += issue;
                }
            }
            if (numOfSnappingIssues > ErrorDisplayLimit)
            {
                summaryText += "\n...";
            }
            return summaryText;
        }
    }
}
