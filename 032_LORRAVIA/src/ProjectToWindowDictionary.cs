using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;
using Dallatix;
using UnitParsingConverter;

namespace LORRAVIA
{
    /// <summary>
    /// Keeps at most one window per project, keyed by the Project instance.
    /// </summary>
    public class ProjectToWindowDictionary<T> where T : Window
    {
        protected Dictionary<Project, T> _collections;

        public ProjectToWindowDictionary()
        {
            _collections = new Dictionary<Project, T>();
        }

        /// <summary>
        /// Retrieves the window for the given project, will return null if
        /// it doesn't exist
        /// </summary>
        /// <param name="proj"></param>
        /// <returns></returns>
        public T GetWindow( Project proj )
        {
            T window = null;
            if( _collections != null )
            {
                // A project with no entry returns null. A null proj makes TryGetValue throw.
                _collections.TryGetValue( proj, out window );
            }
            return window;
        }

        /// <summary>
        /// Remove the window associated with the given project
        /// </summary>
        /// <param name="proj"></param>
        public void RemoveWindow(Project proj)
        {
            if (_collections != null)
            {
                // Removing a project with no entry does nothing. The window itself is not closed.
                _collections.Remove(proj);
            }   
        }

    }

    public class SweepWindowCollection : ProjectToWindowDictionary<SweepWindow>
    {
        /// <summary>
        /// Add a new window for the given project, and returns it
        /// </summary>
        /// <param name="proj"></param>
        /// <returns></returns>
        public SweepWindow AddWindow(Project proj)
        {
            SweepWindow window = null;
            if (_collections != null)
            {
                _collections.TryGetValue(proj, out window);
                if (window == null)
                {
                    // The window is owned by the application's main window and uses the project's
                    // global geometry offset. This cast throws if the project does not implement
                    // ICAD3DProject.
                    window = new SweepWindow(System.Windows.Application.Current.MainWindow, ((ICAD3DProject)(object)proj).GeomGraph.GlobalOffset , false);
                    
                    _collections.Add(proj, window);
                }
            }
            return window;
        }
    }

}
