/*
 * Provides a modeless dialog for picking the installation and removal stages of a boundary's
 * duration within a staged project. InstallStage and RemoveStage read and write straight through
 * to the duration object passed in, so changes reach it before OK is pressed. The list of removal
 * choices holds only stages later than the installation stage, plus the afterLast entry, and it is
 * rebuilt when the install picker reports a change.
 */
using LORRAVIA.UserInterface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for StagingWindow.xaml
    /// </summary>
    public partial class StagingWindow : ModelessWindow
    {
        public BoundaryApplicationDuration duration_ { get; set; }
        private Stage afterLast_;
        public StagingWindow(Window parent, IStagedProject project, BoundaryApplicationDuration duration, Stage afterLast)
            : base(parent, true)
        {
            afterLast_ = afterLast;
            duration_ = duration;

            InstallStage = duration_.InstallationStage;
            RemoveStage = duration_.RemovalStage;

            StagedProject = project;
            // The removal list is filled before DataContext is set and the XAML is loaded, so the
            // collection already exists when the bindings first read it.
            LoadRemoveStages();
            DataContext = this;
            InitializeComponent();
        }
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Both properties already forward to duration_, so these assignments write back values
            // it already holds.
            duration_.InstallationStage = InstallStage;
            duration_.RemovalStage = RemoveStage;
            
            base.okayButtonHandler(sender, args);
        }

        public ObservableCollection<Stage> _removeStages { get; set; }
        public void VerifyStageOrdersHandler(object sender, EventArgs e)
        {
            //Useful to ensure Bolt installation date is before removal date in editing scenarios
            if (sender.Equals(installStagePicker))
            {
                // Only the install picker triggers a rebuild; events from other senders are
                // ignored.
                LoadRemoveStages();
            }
        }
        private void LoadRemoveStages()
        {
            var originalRemoveStage = RemoveStage;

            // The same collection is cleared rather than replaced, so controls already bound to it
            // see the new contents.
            if (_removeStages == null) _removeStages = new ObservableCollection<Stage>();
            else _removeStages.Clear();

            foreach (Stage s in _stagedProject.Stages)
            {
                // A stage is kept only if it falls strictly after the installation stage. For
                // example, with stages A, B and C and installation at B, the list becomes C
                // followed by afterLast.
                if (!StagedProject.lessThanOrEqual(s, InstallStage))
                    _removeStages.Add(s);
            }
            _removeStages.Add(afterLast_);

            // The earlier removal choice is kept if it is still offered; otherwise the selection
            // falls back to afterLast, which is added on every rebuild.
            if (originalRemoveStage != null && _removeStages.Contains(originalRemoveStage))
            {
                RemoveStage = originalRemoveStage;
            }
            else RemoveStage = afterLast_;
        }

        public Stage InstallStage { 
            get => duration_.InstallationStage;
            set => duration_.InstallationStage = value;
        }
        public Stage RemoveStage
        {
            get => duration_.RemovalStage;
            set
            {
                duration_.RemovalStage = value;
                // Of the two stage properties, only this one raises a change notification.
                NotifyPropertyChanged("RemoveStage");
            }
        }
        private IStagedProject _stagedProject;
        public IStagedProject StagedProject
        {
            get{ return _stagedProject; }
            set{ _stagedProject = value; }
        }
    }
}
