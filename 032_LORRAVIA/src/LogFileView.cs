using System;

namespace LORRAVIA
{
    /// <summary>
    /// A document view showing a log file of its project in a web browser.
    /// </summary>
    public class LogFileView : DocumentViewModel
    {
        public LogFileView(Workspace workspace, Project project, string logFileName, string title = "Log File")
            : base(workspace, project, title)
        {
            LogFileName = logFileName;
            _logFileSource = ToSource(logFileName);
        }

        /// <summary>
        /// The path of the log file.
        /// </summary>
        public string LogFileName { get; private set; }

        private string _logFileSource;
        /// <summary>
        /// The address the browser shows (see WebBrowserUtility.BindableSource).
        /// </summary>
        public string LogFileSource
        {
            get { return _logFileSource; }
            private set
            {
                _logFileSource = value;
                RaisePropertyChanged(nameof(LogFileSource));
            }
        }

        /// <summary>
        /// Makes the browser read the log file again.
        /// </summary>
        public void RefreshLogFileViewer()
        {
            LogFileSource = null;
            LogFileSource = ToSource(LogFileName);
        }

        private static string ToSource(string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? null : new Uri(System.IO.Path.GetFullPath(fileName)).AbsoluteUri;
        }
    }
}
