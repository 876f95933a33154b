/*
 * Holds the display settings of a stress grid, and each setter raises a change notification only
 * when the value actually changes. Two of the settings, showing contours and showing the grid
 * definition, are kept as separate pairs for the Results view and for all other views. On a tab
 * change, the current pair is saved into the nullable backup of the view being left and restored
 * from the backup of the view being entered, with defaults when nothing was saved yet. The box
 * subclass adds a point size and reverses the Results-view defaults.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class StressGridViewOptions : ViewOptionsBase
    {
        public bool AnyResultsToShow { get; set; }
        /// <summary>
        /// When there are no results, the visualization options are always offered. With results,
        /// they are offered only while the grid definition is shown.
        /// </summary>
        public bool ShouldShowStressGridVisualizationOptions 
        {
            get
            {
                if (!AnyResultsToShow)
                {
                    return true;
                }

                return ShowStressGridDefinition;
            }
        }

        private bool _showStressGridDefinition = true;
        [System.ComponentModel.DisplayName("Show Field Points Definition")]
        public bool ShowStressGridDefinition
        {
            get
            { return _showStressGridDefinition; }
            set
            {
                if (_showStressGridDefinition != value)
                {
                    _showStressGridDefinition = value;
                    RaisePropertyChanged("ShowStressGridDefinition");
                    // Also raised for the derived property, because its getter reads this value
                    // and bindings to it would otherwise not refresh.
                    RaisePropertyChanged("ShouldShowStressGridVisualizationOptions");
                }
            }
        }
        private bool _showFieldPointContours;
        [System.ComponentModel.DisplayName("Show Contours")]
        public bool ShowFieldPointContours
        {
            get
            { return _showFieldPointContours; }
            set
            {
                if (_showFieldPointContours != value)
                {
                    _showFieldPointContours = value;
                    RaisePropertyChanged("ShowFieldPointContours");
                }
            }
        }
        /// <summary>
        /// These four stay null until their view's pair is first backed up; a null value makes the
        /// matching restore fall back to its default.
        /// </summary>
        public bool? NonResultsShowFieldPointContours { get; set; }
        public bool? NonResultsShowStressGridDefinition { get; set; }
        public bool? ResultsShowFieldPointContours { get; set; }
        public bool? ResultsShowStressGridDefinition { get; set; }

        private bool _isMeshOptionChecked;
        public bool IsMeshOptionChecked
        {
            get { return _isMeshOptionChecked; }
            set
            {
                if (_isMeshOptionChecked != value)
                {
                    _isMeshOptionChecked = value;
                    RaisePropertyChanged("IsMeshOptionChecked");
                }
            }
        }

        private System.Windows.Media.Color _stressGridPointsColor;
        public System.Windows.Media.Color StressGridPointsColor
        {
            get { return _stressGridPointsColor; }
            set
            {
                if (_stressGridPointsColor != value)
                {
                    _stressGridPointsColor = value;
                    RaisePropertyChanged("StressGridPointsColor");
                }
            }
        }

        private StressGridVisualizationSetting _stress_grid_visualization = StressGridVisualizationSetting.POINTS_ONLY;
        public StressGridVisualizationSetting stress_grid_visualization
        {
            get { return _stress_grid_visualization; }
            set
            {
                if (_stress_grid_visualization != value)
                {
                    _stress_grid_visualization = value;
                    RaisePropertyChanged("stress_grid_visualization");
                }
            }
        }

        public StressGridViewOptions(String meshEnableLabel, System.Windows.Media.Color defaultColor, bool defaultMeshOptionChecked = false, StressGridVisualizationSetting defaultVisualizationSetting = StressGridVisualizationSetting.NONE, bool inResultsView = false)
        {
            MeshEnableLabel = meshEnableLabel;
            // Backing fields are set directly, so these assignments raise no change notifications
            // during construction.
            _stressGridPointsColor = defaultColor;
            _isMeshOptionChecked = defaultMeshOptionChecked;
            _stress_grid_visualization = defaultVisualizationSetting;
            if (inResultsView)
            {
                // setResultsViewOptions is virtual, so a subclass override runs here before the
                // subclass constructor body has run.
                backupNonResultsViewOptions();
                setResultsViewOptions();
            }
        }



        public String MeshEnableLabel { get; private set; }



        public void SetupViewOptionsForTabChange(ViewModeModel oldViewModel, ViewModeModel newViewModel)
        {
            // Tabs are told apart only by the name "Results".
            bool beginningResultsView = newViewModel.Name == "Results";
            if (beginningResultsView)
            {
                backupNonResultsViewOptions();
                setResultsViewOptions();
            }
            else if (oldViewModel.Name == "Results")
            { // and newView is not resultsView
                // Moving between two non-Results tabs changes nothing, so all of those tabs share
                // one pair of settings.
                backupResultsViewOptions();
                setNonResultsViewOptions();
            }
        }

        protected void backupNonResultsViewOptions()
        {
            NonResultsShowFieldPointContours = ShowFieldPointContours;
            NonResultsShowStressGridDefinition = ShowStressGridDefinition;
        }

        protected virtual void setResultsViewOptions()
        {
            // By default the Results view shows contours and hides the grid definition, unless
            // values were saved from an earlier visit.
            ShowFieldPointContours = ResultsShowFieldPointContours.GetValueOrDefault(true);
            ShowStressGridDefinition = ResultsShowStressGridDefinition.GetValueOrDefault(false);
        }

        protected void backupResultsViewOptions()
        {
            ResultsShowFieldPointContours = ShowFieldPointContours;
            ResultsShowStressGridDefinition = ShowStressGridDefinition;
        }

        protected void setNonResultsViewOptions()
        {
            // Leaving Results for the first time, with nothing saved, restores the definition as
            // shown and the contours as hidden.
            ShowFieldPointContours = NonResultsShowFieldPointContours.GetValueOrDefault(false);
            ShowStressGridDefinition = NonResultsShowStressGridDefinition.GetValueOrDefault(true);
        }
    }

    public class StressGridBoxViewOptions : StressGridViewOptions
    {

        /// <summary>
        /// Starts at 3 and notifies listeners only when the value changes.
        /// </summary>
        private float _pointSize = 3;
        public float PointSize
        {
            get { return _pointSize; }
            set
            {
                if (_pointSize != value)
                {
                    _pointSize = value;
                    RaisePropertyChanged("PointSize");
                }
            }
        }

        public StressGridBoxViewOptions(String meshEnableLabel, System.Windows.Media.Color defaultColor, bool defaultMeshOptionChecked = false,
           StressGridVisualizationSetting defaultVisualizationSetting = StressGridVisualizationSetting.EDGES_ONLY, bool inResultsView = false)
            : base(meshEnableLabel, defaultColor, defaultMeshOptionChecked, defaultVisualizationSetting, inResultsView)
        { }

        protected override void setResultsViewOptions()
        {
            // Box grids default the other way in Results: the definition is shown and contours are
            // hidden, unless values were saved from an earlier visit.
            ShowFieldPointContours = ResultsShowFieldPointContours.GetValueOrDefault(false);
            ShowStressGridDefinition = ResultsShowStressGridDefinition.GetValueOrDefault(true);
        }
    }
}
