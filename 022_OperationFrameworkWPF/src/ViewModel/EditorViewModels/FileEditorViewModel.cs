namespace OperationFrameworkWPF.ViewModel.EditorViewModels
{
    using System.Linq;
    using System.Windows.Input;
    using LORRAVIA;
    using Microsoft.Win32;
    using OperationFramework.MetaData;
    using OperationFramework.OperationImplementations;
    using OperationFrameworkWPF.Common;

    /// <summary>
    /// View model for editing file handle input/output values, providing file dialog integration.
    /// </summary>
    public class FileEditorViewModel : EditorViewModelBase
    {
        private readonly string initialDir;
        private readonly string defaultExtension;
        private readonly string str_filter;
        private readonly string defaultName;
        private ICommand _fileClick;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileEditorViewModel"/> class.
        /// </summary>
        /// <param name="inOut">The input/output descriptor.</param>
        /// <param name="initialDir">The initial directory for the file dialog.</param>
        /// <param name="defaultName">The default file name.</param>
        public FileEditorViewModel(OperationInOutImplementation inOut, string initialDir, string defaultName) : base(inOut)
        {
            this.initialDir = initialDir;
            this.defaultName = defaultName;

            // Determine file filter and default extension from metadata
            if (this.model.Descriptor.MetaData.TryGetMetaDataByType<FileExtensionMetaData>(out FileExtensionMetaData fileExtensions))
            {
                // Uses the first allowed extension as the default, so the allowed list must not be
                // empty.
                this.defaultExtension = fileExtensions.AllowedExtensions.First();
                this.str_filter = fileExtensions.WindowsFilePickerFilterString;
            }
            else
            {
                this.defaultExtension = FileExtensionMetaData.AllFilesFilterOption.extensions.First();
                this.str_filter = FileExtensionMetaData.AllFilesFilterOption.FilterString();
            }
        }

        /// <summary>
        /// Gets the command to launch the file dialog.
        /// </summary>
        public ICommand fileClick => this._fileClick ?? (this._fileClick = new RelayCommand(p => this.fileClickHandler()));

        /// <summary>
        /// Handles the file click event, opens the file dialog and sets the edit value.
        /// </summary>
        private void fileClickHandler()
        {
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = this.initialDir,
                FilterIndex = UseDefaultExtAsFilterIndex(this.defaultExtension, this.str_filter),
                Filter = this.str_filter,
                AddExtension = true,
                FileName = this.defaultName,
            };

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                // Goes through EditValue so the chosen path is validated like a typed value; a
                // cancelled dialog changes nothing.
                this.EditValue = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Determines the filter index to use for the file dialog based on the default extension.
        /// </summary>
        /// <param name="ext">The default file extension.</param>
        /// <param name="filter">The filter string.</param>
        /// <returns>The 1-based filter index.</returns>
        private static int UseDefaultExtAsFilterIndex(string ext, string filter)
        {
            string glob_ext = "*" + ext;

            // Filter strings alternate label and pattern separated by '|', so patterns sit at the
            // odd indices.
            string[] split_filter = filter.Split('|');
            for (int i = 1; i < split_filter.Length; i += 2)
            {
                if (split_filter[i] == glob_ext)
                {
                    // Converts the pattern position to the dialog's 1-based index, e.g.
                    // "Text|*.txt|All|*.*" with ".txt" finds i=1 and returns 1, while "*.*" finds
                    // i=3 and returns 2.
                    return 1 + ((i - 1) / 2);
                }
            }

            // Falls back to the first filter when no pattern matches exactly, such as a pattern
            // that lists several extensions.
            return 1;
        }
    }
}
