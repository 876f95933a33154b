/*
 * Holds a viewport's display options as observable properties: three-state flags for zoom lock,
 * orthographic projection, rotation and legend, plus the starting view. Each setter stores the new
 * value and raises PropertyChanged with the property's name only when it differs from the previous
 * value, so bound views refresh only on real changes. Copy moves settings between instances
 * through these setters, so a copy raises one notification for each value that differs.
 */
namespace LORRAVIA
{
    public class viewPortParams : PropertyChangedRaiser
    {

        public viewPortParams()
        {
            // Flags start at false rather than null, which raises one notification each because
            // null differs from false; the view goes straight to its backing field.
            lockZoom = false;
            orthographic = false;
            enableRotation = false;
            showLegend = false;
            _initialView = devDept.Eyeshot.viewType.Isometric;
        }

        /// <summary>
        /// Creates a deep copy of viewport parameters. Copies the initial view only if include_initialview is set.
        /// </summary>
        /// <param name="source"></param>
        public void Copy(viewPortParams source, bool include_initialview = false)
        {
            lockZoom = source.lockZoom;
            orthographic = source.orthographic;
            enableRotation = source.enableRotation;
            showLegend = source.showLegend;
            // The starting view is copied only on request, so by default the target keeps its own
            // view, such as Isometric from the constructor.
            if (include_initialview) { initialView = source.initialView; }
        }

        private bool? _lockZoom;
        public bool? lockZoom
        {
            get
            {
                return _lockZoom;
            }

            set
            {
                // The old value is captured before the store so the comparison sees it: false to
                // true raises "lockZoom", true to true raises nothing, and null to false raises
                // because null differs from false.
                bool? old = _lockZoom;
                _lockZoom = value;
                if (old != value)
                {
                    RaisePropertyChanged("lockZoom");
                }
            }
        }

        private bool? _orthographic;

        public bool? orthographic
        {
            get
            {
                return _orthographic;
            }

            set
            {
                bool? old = _orthographic;
                _orthographic = value;

                if (old != value)
                {
                    RaisePropertyChanged("orthographic");
                }
            }
        }

        private bool? _enableRotation;
        public bool? enableRotation
        {
            get
            {
                return _enableRotation;
            }
            set
            {
                bool? old = _enableRotation;
                _enableRotation = value;
                if (old != value)
                {
                    RaisePropertyChanged("enableRotation");
                }
                _enableRotation = value;
            }
        }

        private bool? _showLegend;
        public bool? showLegend
        {
            get
            {
                return _showLegend;
            }
            set
            {
                bool? old = _showLegend;
                _showLegend = value;
                if (old != value)
                {
                    RaisePropertyChanged("showLegend");
                }
                _showLegend = value;
            }
        }

        private devDept.Eyeshot.viewType _initialView;
        public devDept.Eyeshot.viewType initialView
        {
            get
            {
                return _initialView;
            }
            set
            {
                devDept.Eyeshot.viewType old = _initialView;
                _initialView = value;
                if (old != value)
                {
                    RaisePropertyChanged("initialView");
                }
                _initialView = value;
            }
        }


    }
}
