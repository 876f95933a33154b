/*
 * Base view model that holds a WinForms-hosted Eyeshot control, fetches it lazily through a
 * retriever, and exposes a one-way loaded flag.
 */
using System.Windows;
using devDept.Eyeshot;

namespace LORRAVIA {
    /// <summary>
    /// ViewModel Base for any views with an internal eyeshot winforms host.
    /// Extends this if you need a new eyeshot window
    /// </summary>
    public class EyeshotContainerViewModel : PropertyChangedRaiser {
        private bool _isEyeshotHostLoaded = false;
        private EyeshotWinformsHost _eyeshotHost;

        public bool IsEyeshotHostLoaded {
            get => _isEyeshotHostLoaded;
            set {
                // Acts as a latch: only the first false-to-true change is stored and raised, and
                // setting false is ignored.
                if(value && !_isEyeshotHostLoaded) {
                    var old = _isEyeshotHostLoaded;
                    _isEyeshotHostLoaded = true;
                    RaisePropertyChanged("IsEyeshotHostLoaded", old, value);
                }
            }
        }

        public IEyeshotHostRetriever EyeshotHostRetriever {
            get; set;
        }

        public EyeshotWinformsHost EyeshotHost {
            get {
                // The host named "eyeshotHost" is requested on first read. A null result is
                // retried on later reads, and the setter overrides it.
                if (_eyeshotHost == null && EyeshotHostRetriever != null) {
                    _eyeshotHost = EyeshotHostRetriever.RetrieveHost(this, "eyeshotHost");
                }
                return _eyeshotHost;
            }
            set
            {
                _eyeshotHost = value;
            }
        }
    }
}
