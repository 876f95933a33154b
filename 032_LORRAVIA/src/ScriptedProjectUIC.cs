/*
 * Lets the user pick a folder, loads a project from each file beneath it, and lists the files a
 * subclass's check accepts. Execute gathers paths recursively through getFilesFromDirectory, loads
 * each with getProjectFromFile, keeps those run accepts, and shows the matches in one message box
 * when verbose is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public abstract class ScriptedProjectUIC : UICommandList.GenericUIC, ICommandLineUIC
    {
        /// <summary>
        /// Gates only the final summary; the folder step is always called with its own verbose set
        /// to true.
        /// </summary>
        protected bool verbose = true;

        protected ScriptedProjectUIC(Workspace workspace) : base(workspace, "") { }

        public override void Execute(object parameter)
        {
            if (!getFilesFromDirectory(out string[] files, "*", true)) return;
            List<(string file, Project project)> results = new List<(string file, Project project)>();
            foreach (var file in files)
            {
                var proj = getProjectFromFile(file);
                // Files that load as null are skipped silently.
                if (proj != null && run(proj)) results.Add((file, proj));
            }
            bool empty = !results.Any();
            if (verbose)
            {
                var content = empty ? "Nothing found" : string.Join("\n", results.Select(inv => inv.file));
                // Three matches give the caption "Found 3"; no matches give an empty caption.
                var header = empty ? "" : $"Found {results.Count()}";
                MessageBox.Show(content, header);
            }
        }

        protected abstract bool run(Project proj);

        protected abstract Project getProjectFromFile(string file);

        protected static bool getFilesFromDirectory(out string[] files, string search_pattern = "*", bool verbose = false)
        {
            files = null;
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(dlg.SelectedPath)) return false;
            // Starts true so an exception from GetFiles makes the method return false.
            bool fail = true;
            try
            {
                files = System.IO.Directory.GetFiles(dlg.SelectedPath, search_pattern, System.IO.SearchOption.AllDirectories);
                fail = files == null || !files.Any();
                if (fail && verbose) MessageBox.Show($"No file");
            }
            catch (Exception)
            {
                if (verbose) MessageBox.Show("Error finding files from the selected folder");
            }
            return !fail;
        }
    }
}
