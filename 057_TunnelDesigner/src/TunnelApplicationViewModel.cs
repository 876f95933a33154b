/*
 * View model for placing a tunnel design. It holds the candidate designs, the chosen one, a
 * reference point X/Y/Z, an orientation, a name and colour, and the install and remove stages.
 * Selecting a tunnel moves the reference point to the start of its path and announces X, Y and Z,
 * but not Location. A direct edit of X, Y or Z raises Location instead. Trend or Plunge edits on
 * Orientation are forwarded as an Orientation change.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace TunnelDesigner
{
    internal class TunnelApplicationViewModel : PropertyChangedRaiser
    {
        private IStagedProject _Project { get; set; }
        private TunnelDesignModel _SelectedTunnel;
        private Color _Colour;

        /// <summary>
        /// X/Y/Z start at the global offset and are then overwritten by the selection and the final
        /// UpdateRefPoint. Install stages are copied from the project once. Remove stages are built
        /// for inStage. rmStage is assigned as given, whether or not it is in RemoveStages.
        /// </summary>
        public TunnelApplicationViewModel(IStagedProject proj, Vector3D globalOffset, IList<TunnelDesignModel> ts, Stage inStage, Stage rmStage)
        {
            this._Project = proj;
            this.GlobalOffset = globalOffset;
            this.X = this.GlobalOffset.X;
            this.Y = this.GlobalOffset.Y;
            this.Z = this.GlobalOffset.Z;
            this.Orientation = new LinearDirection(0, 0);
            ObservableCollection<TunnelDesignModel> ts_ol = new ObservableCollection<TunnelDesignModel>(ts);
            TunnelItems = ts_ol;
            var inStages = proj.Stages.ToList();
            InstallStages = new ReadOnlyObservableCollection<Stage>(new ObservableCollection<Stage>(inStages));
            RemoveStages = new ObservableCollection<Stage>();
            // The remove-stage list is built from the passed install stage.
            UpdateRemoveStages(inStage);
            SelectedTunnel = TunnelItems.Any() ? TunnelItems.First() : null;
            SelectedInstallStage = inStage;
            SelectedRemoveStage = rmStage;
            UseExistingStages = true;
            this.Orientation.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(Orientation_PropertyChanged);

            // A name and colour are set only when a tunnel was selected. Otherwise Name stays
            // empty and Colour stays default.
            if (SelectedTunnel != null)
            {
                string str = LORRAVIA.NameUtility.GetNumberedName("TNL");
                // The generated name is shown with underscores replaced by spaces.
                this.Name = str.Replace("_", " ");
                this.Colour = SelectedTunnel.Colour;
            }

            // The SelectedTunnel setter acts only on a change. With an empty list the selection
            // stays null and the setter does nothing. This call then resets X/Y/Z from the global
            // offset to 0.
            UpdateRefPoint();
        }

        private string _Name = "";
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    string old = _Name;
                    _Name = value;
                    RaisePropertyChanged("Name", old, _Name, null);
                }
            }
        }
        public Color Colour
        {
            get { return _Colour; }
            set
            {
                if (_Colour != value)
                {
                    _Colour = value;
                    RaisePropertyChanged("Colour");
                }
            }
        }
        public TunnelDesignModel SelectedTunnel
        {
            get
            {
                return _SelectedTunnel;
            }
            set
            {
                if (value != _SelectedTunnel)
                {
                    this._SelectedTunnel = value;
                    // While the point follows the new tunnel, the coordinate setters skip
                    // Location. The change is reported as X, Y, Z and SelectedTunnel instead.
                    _prevent_update = true;
                    UpdateRefPoint();
                    RaisePropertyChanged("X");
                    RaisePropertyChanged("Y");
                    RaisePropertyChanged("Z");
                    _prevent_update = false;
                    RaisePropertyChanged("SelectedTunnel");
                }
            }
        }
        public Vector3D GlobalOffset { get; private set; }

        /// <summary>
        /// While true, the coordinate setters store their value but do not raise Location. It is
        /// set only around the bulk updates in the SelectedTunnel setter and SetRefPoint.
        /// </summary>
        private bool _prevent_update = false;
        private double _X;
        public double X
        {
            get
            {
                return _X;
            }
            set
            {
                // Exact comparison: an equal value raises nothing, and a changed value raises
                // Location rather than X. Y and Z behave the same way.
                if (value != _X)
                {
                    _X = value;
                    if (_prevent_update)
                        return;
                    RaisePropertyChanged("Location");
                }
            }
        }

        private double _Y;
        public double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                if (value != _Y)
                {
                    _Y = value;
                    if (_prevent_update)
                        return;
                    RaisePropertyChanged("Location");
                }
            }
        }

        private double _Z;
        public double Z
        {
            get
            {
                return _Z;
            }
            set
            {
                if (value != _Z)
                {
                    _Z = value;
                    if (_prevent_update)
                        return;
                    RaisePropertyChanged("Location");
                }
            }
        }
        public LinearDirection Orientation { get; set; }
        public Stage SelectedInstallStage { get; set; }
        public Stage SelectedRemoveStage { get; set; }
        public bool UseExistingStages { get; set; }
        public ObservableCollection<TunnelDesignModel> TunnelItems { get; private set; }

        public ReadOnlyObservableCollection<Stage> InstallStages { get; private set; }
        public ObservableCollection<Stage> RemoveStages { get; private set; }
        /// <summary>
        /// Keeps each project stage for which lessThanOrEqual against install_stage is false, in
        /// project order, then appends AFTER_LAST, so the list is never empty. For stages A, B, C
        /// ordered that way, install stage B gives C, AFTER_LAST.
        /// </summary>
        public void UpdateRemoveStages(LORRAVIA.Stage install_stage)
        {
            RemoveStages.Clear();
            foreach (var s in _Project.Stages)
            {
                if (!_Project.lessThanOrEqual(s, install_stage))
                {
                    RemoveStages.Add(s);
                }
            }

            RemoveStages.Add(Stage.AFTER_LAST);
        }

        /// <summary>
        /// Refills the same collection in place, so bindings keep working. SelectedTunnel is left
        /// unchanged even if it is no longer in the list.
        /// </summary>
        public void UpdateTunnelItems(IReadOnlyList<TunnelDesignModel> ts)
        {
            TunnelItems.Clear();
            foreach (var t in ts)
            {
                TunnelItems.Add(t);
            }
        }
        /// <summary>
        /// Matches by ID rather than by reference and returns the first item with that ID. s is
        /// null when nothing matches.
        /// </summary>
        public bool TryGetTunnel(TunnelDesignModel t, out TunnelDesignModel s)
        {
            foreach (var t2 in TunnelItems)
            {
                if (t2.ID == t.ID)
                {
                    s = t2;
                    return true;
                }
            }
            s = null;
            return false;
        }

        /// <summary>
        /// Copies both angles into the existing Orientation instead of replacing it, so the
        /// subscription made in the constructor stays attached.
        /// </summary>
        public void SetOrientation(LinearDirection ld)
        {
            Orientation.Trend = ld.Trend;
            Orientation.Plunge = ld.Plunge;
        }

        /// <summary>
        /// Moves the point with no notification at all: Location is suppressed, and the coordinate
        /// setters never raise X, Y or Z.
        /// </summary>
        public void SetRefPoint(Point3D p)
        {
            _prevent_update = true;
            X = p.X;
            Y = p.Y;
            Z = p.Z;
            _prevent_update = false;
        }

        /// <summary>
        /// Uses the path's start point only when every link in the chain exists. Otherwise it falls
        /// back to the origin, not the global offset. Whether Location is raised depends on
        /// _prevent_update at the caller.
        /// </summary>
        public void UpdateRefPoint()
        {
            if (_SelectedTunnel?.Path?.Path?.StartPoint != null)
            {
                X = _SelectedTunnel.Path.Path.StartPoint.X;
                Y = _SelectedTunnel.Path.Path.StartPoint.Y;
                Z = _SelectedTunnel.Path.Path.StartPoint.Z;
            }
            else
            {
                X = 0;
                Y = 0;
                Z = 0;
            }
        }

        private void Orientation_PropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Other properties of the direction are ignored.
            if (e.PropertyName == "Trend" || e.PropertyName == "Plunge")
            {
                RaisePropertyChanged("Orientation");
            }
        }
    }
}
