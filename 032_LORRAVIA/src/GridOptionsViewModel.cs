/*
 * View model for grid display options. It edits a working copy of one entry from an array of
 * overlay grid settings, and keeps the array itself so the originals can be reapplied. The UI's
 * viewport index maps to array positions with 0 and 1 swapped, as both correctedViewportIndex and
 * SelectedViewPort_SelectionChanged show. Option edits and cancel both go through
 * UpdateViewportWithOptions, which ends by invalidating the viewport layout.
 */
using Eyeshot3DView;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace LORRAVIA
{
    /** <summary>
    *            This file is for the viewing options of the Grid.
    * </summary>
    */
    public class GridOptionsViewModel : INotifyPropertyChanged
    {
        private LORRAVIAViewportLayout _vl;
        private LORRAVIAViewportLayout.ViewportLayoutOption _layoutOption;
        private OverlayGridSettings _dispSettings;
        /// <summary>
        /// Held by reference, not copied, so it sees later changes made to the caller's array;
        /// cancel and selection changes read the original settings from here.
        /// </summary>
        private OverlayGridSettings[] _ogDispSettings;
        /// <summary>
        /// Defaults to the labels 1 to 4 until UpdateImage replaces the whole collection.
        /// </summary>
        public ObservableCollection<string> ViewportNames { get; set; } = new ObservableCollection<string>() { "1", "2", "3", "4" };

        public GridOptionsViewModel(LORRAVIAViewportLayout vl, OverlayGridSettings[] settings)
        {
            _dispSettings = new OverlayGridSettings();
            _ogDispSettings = settings;
            // Requires settings to hold at least two entries; index 1 seeds the working copy,
            // which matches viewport 0 under the 0/1 swap.
            _dispSettings.Copy(settings[1]); // This is the copy of the settings
            _vl = vl;
        }

        public LORRAVIAViewportLayout.ViewportLayoutOption layoutOption
        {
            get => _layoutOption;
            set
            {
                if(_layoutOption != value)
                {
                    _layoutOption = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("layoutOption"));
                }
            }
        }

        public void UpdateImage()
        {
            // A new collection is assigned rather than cleared, so the ViewportNames notification
            // below is what makes bindings pick it up; labels are one-based, so a unique layout
            // item 0 shows as "1".
            ViewportNames = new ObservableCollection<string>();
            foreach (int i in _vl.Layout.get_all_unique_items())
                ViewportNames.Add((i + 1).ToString());
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ViewportNames"));
        }

        public int viewportIndex { get; set; }

        /// <summary>
        /// Swaps 0 and 1 to reach the settings array position: 0 gives 1, 1 gives 0, and 2 stays 2.
        /// </summary>
        public int correctedViewportIndex
        {
            get
            {
                if (viewportIndex == 0) return 1;
                else if (viewportIndex == 1) return 0;
                else return viewportIndex;
            }
        }

        public OverlayGridSettings DispSettings => _dispSettings;
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChangedOption()
        {
            UpdateViewportWithOptions(DispSettings, viewportIndex);
        }

        public void OnCancel()
        {
            // Reads the original through the swapped index, so viewportIndex 0 restores
            // _ogDispSettings[1].
            UpdateViewportWithOptions(_ogDispSettings[correctedViewportIndex], viewportIndex);
        }

        public void UpdateViewportWithOptions(OverlayGridSettings settings, int vIndex)
        {
            if (vIndex < 2)
            {
                if (vIndex == 1) vIndex = 0;
                else if (vIndex == 0) vIndex = 1;
            }
            _vl.Invalidate();
        }

        public void SelectedViewPort_SelectionChanged()
        {
            // Passes each viewport its original settings with the same 0/1 swap before the working
            // copy is passed for the selected one.
            for (int i = 0; i < _vl.Viewports.Count; i++)
            {
                if (i == 0)
                    UpdateViewportWithOptions(_ogDispSettings[1], i);
                else if (i == 1)
                    UpdateViewportWithOptions(_ogDispSettings[0], i);
                else UpdateViewportWithOptions(_ogDispSettings[i], i);
            }
            // A negative index, as a selector reports with nothing selected, is reset to 0 and
            // announced before the current options are passed on.
            if(viewportIndex < 0)
            {
                viewportIndex = 0;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("viewportIndex"));
            }
            OnChangedOption();
        }
    }
}
