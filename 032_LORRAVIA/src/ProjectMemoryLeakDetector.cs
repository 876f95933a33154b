using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// While enabled, keeps weak references to the projects the workspace closes, and tells which
    /// of them are still in memory after a full garbage collection.
    /// </summary>
    public class ProjectMemoryLeakDetector
    {
        private readonly List<Tuple<string, WeakReference>> _closedProjects = new List<Tuple<string, WeakReference>>();

        /// <summary>
        /// Closed projects are only followed while this is set.
        /// </summary>
        public bool enabled { get; set; }

        /// <summary>
        /// Follows a project the workspace has just closed.
        /// </summary>
        public void AddClosedProject(Project project)
        {
            if (enabled && project != null)
            {
                _closedProjects.Add(Tuple.Create(project.Title ?? project.Location ?? "", new WeakReference(project)));
            }
        }

        /// <summary>
        /// The names of the followed projects still in memory after a full collection.
        /// </summary>
        public List<string> GetLeakedProjects()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            _closedProjects.RemoveAll(item => !item.Item2.IsAlive);
            return _closedProjects.Select(item => item.Item1).ToList();
        }

        /// <summary>
        /// Tells in a message box which closed projects are still in memory.
        /// </summary>
        public void ShowMemoryLeakInfo()
        {
            if (!enabled)
            {
                System.Windows.MessageBox.Show("The memory leak detector is disabled.");
                return;
            }
            List<string> leaked = GetLeakedProjects();
            if (leaked.Count == 0)
            {
                System.Windows.MessageBox.Show("No closed project is still in memory.");
                return;
            }
            var text = new StringBuilder("Closed projects still in memory:\n");
            foreach (string name in leaked)
            {
                text.AppendLine(name);
            }
            System.Windows.MessageBox.Show(text.ToString());
        }
    }
}
