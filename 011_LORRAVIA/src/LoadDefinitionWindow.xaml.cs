/*
 * Lets the user choose a load type, name and orientation before drawing a load, and builds the
 * matching load node from those choices. The window is its own DataContext. Changing
 * CurrentLoadType swaps CurrentLoadDefinition for a new object of the matching concrete class and
 * proposes a default name from the per-type counts. Radio-button properties map the definition's
 * Orientation to booleans. They are refreshed whenever the definition reports an Orientation
 * change or the definition is replaced. GetNewLoadNode casts the definition to the class that
 * matches the current type, which holds because both are switched together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public partial class LoadDefinitionWindow : ModelessWindow
    {

        #region Load Types
        /// <summary>
        /// The Description texts are what the user sees, both in AllowedLoadTypeNames and as the
        /// start of the default load name.
        /// </summary>
        public enum eLoadType
        {
            [Description("Line Load")]
            LineLoad,
            [Description("Distributed Load")]
            DistributedLoad,
            [Description("Triangular Load")]
            TriangularLoad,
            [Description("Induced Load")]
            InducedLoad
        }
        /// <summary>
        /// Number of loads of each type that already exist. Every type that can become current
        /// needs a key here, because the default name reads it directly.
        /// </summary>
        private Dictionary<eLoadType,int> _numCurrentLoads;
        #endregion

        #region data context
        public string WindowTitle { get; set; }
        private string _loadName = "";
        public string LoadName
        {
            get { return _loadName; }
            set
            {
                if (_loadName != value)
                {
                    _loadName = value;
                    NotifyPropertyChanged("LoadName");
                }
            }
        }

        public ObservableCollection<string> AllowedLoadTypeNames { get; set; }

        /// <summary>
        /// Starts as DistributedLoad, so the constructor builds a distributed definition first.
        /// </summary>
        private eLoadType _currentLoadType = eLoadType.DistributedLoad;
        public eLoadType CurrentLoadType
        {
            get
            {
                return _currentLoadType;
            }
            set
            {
                // The definition is rebuilt before the notifications are raised, so bindings that
                // react to them already see the new definition.
                if(_currentLoadType != value)
                {
                    _currentLoadType = value;

                    //change to necessary load def object
                    setupLoadDefinitionForCurrentLoadType();

                    NotifyPropertyChanged("CurrentLoadType");
                    NotifyPropertyChanged("CanChangeLoadOrientation");
                    NotifyPropertyChanged("LoadTypeRequiresMagnitude");
                    NotifyPropertyChanged("LoadTypeRequiresMagnitude2");
                }
            }
        }

        protected void setupLoadDefinitionForCurrentLoadType()
        {
            // Detaches from the outgoing definition, so it no longer drives this window's
            // orientation notifications once it has been replaced.
            if (CurrentLoadDefinition != null)
                CurrentLoadDefinition.PropertyChanged -= OnLoadDefinitionPropertyChanged;

            // With two distributed loads already counted, this gives "Distributed Load 3".
            LoadName = EnumViewConverter.GetEnumDescription(_currentLoadType) + " " + (_numCurrentLoads[_currentLoadType]+1).ToString();

                // Each new definition receives the previous one in its constructor. On the first
                // call from the constructor, that previous value is null.
                switch (_currentLoadType)
                {
                    case eLoadType.LineLoad:
                        CurrentLoadDefinition = new MagnitudeLoadDefinition(CurrentLoadDefinition);
                        break;
                    case eLoadType.DistributedLoad:
                        CurrentLoadDefinition = new DistributedLoadDefinition(CurrentLoadDefinition);
                        break;
                    case eLoadType.TriangularLoad:
                        CurrentLoadDefinition = new TriangularLoadDefinition(CurrentLoadDefinition);
                        break;
                    case eLoadType.InducedLoad:
                        CurrentLoadDefinition = new InducedLoadDefinition(CurrentLoadDefinition);
                        break;
                }

            // Orientation getters read from the new definition, so the radio buttons must re-read
            // them after the swap.
            notifyOfOrientationChange();

                // Subscribes to the new definition, so later Orientation edits refresh the radio
                // buttons through OnLoadDefinitionPropertyChanged.
                CurrentLoadDefinition.PropertyChanged += OnLoadDefinitionPropertyChanged;

        }

        private LoadDefinition _currentLoadDefinition;
        public LoadDefinition CurrentLoadDefinition
        {
            get
            {
                return _currentLoadDefinition;
            }
            set
            {
                if (_currentLoadDefinition != value)
                {
                    _currentLoadDefinition = value;
                    NotifyPropertyChanged("CurrentLoadDefinition");
                }
            }
        }

        public bool LoadTypeRequiresMagnitude => CurrentLoadType != eLoadType.InducedLoad;
       
        public bool LoadTypeRequiresMagnitude2 => CurrentLoadType == eLoadType.TriangularLoad;


        //loadOrientaion strings  
        public string NormalToBoundaryName => EnumViewConverter.GetEnumDescription(LoadDefinition.eLoadOrientation.NormalToBoundary);
        public string VerticalName => EnumViewConverter.GetEnumDescription(LoadDefinition.eLoadOrientation.Vertical);
        public string HorizontalName => EnumViewConverter.GetEnumDescription(LoadDefinition.eLoadOrientation.Horizontal);
        public string AngleToHorizontalName => EnumViewConverter.GetEnumDescription(LoadDefinition.eLoadOrientation.AngleToHorizontal);
        public string AngleToBoundaryName => EnumViewConverter.GetEnumDescription(LoadDefinition.eLoadOrientation.AngleToBoundary);

        //load orientation properties for radio buttons 
       public bool NormalToBoundarySelected
        {
            get { return (CurrentLoadDefinition?.Orientation == LoadDefinition.eLoadOrientation.NormalToBoundary); }
            // Ignores the bound value and sets this orientation. The setter raises no notification
            // itself; the refresh arrives when the definition reports its Orientation change.
            set { CurrentLoadDefinition.Orientation = LoadDefinition.eLoadOrientation.NormalToBoundary; }
        }
        public bool VerticalSelected
        {
            get { return (CurrentLoadDefinition?.Orientation == LoadDefinition.eLoadOrientation.Vertical); }
            set { CurrentLoadDefinition.Orientation = LoadDefinition.eLoadOrientation.Vertical; }
        }
        public bool HorizontalSelected
        {
            get { return (CurrentLoadDefinition?.Orientation == LoadDefinition.eLoadOrientation.Horizontal); }
            set { CurrentLoadDefinition.Orientation = LoadDefinition.eLoadOrientation.Horizontal; }
        }
        public bool AngleToHorizontalSelected
        {
            get { return (CurrentLoadDefinition?.Orientation == LoadDefinition.eLoadOrientation.AngleToHorizontal); }
            set { CurrentLoadDefinition.Orientation = LoadDefinition.eLoadOrientation.AngleToHorizontal; }
        }
        public bool AngleToBoundarySelected
        {
            get { return (CurrentLoadDefinition?.Orientation == LoadDefinition.eLoadOrientation.AngleToBoundary); }
            set { CurrentLoadDefinition.Orientation = LoadDefinition.eLoadOrientation.AngleToBoundary; }
        }
        /// <summary>
        /// Induced loads offer no orientation choice, and they also need no magnitude, per
        /// LoadTypeRequiresMagnitude.
        /// </summary>
        public bool CanChangeLoadOrientation => CurrentLoadType != eLoadType.InducedLoad;
        /// <summary>
        /// Tells the view whether an angle input is needed. It is re-notified together with the
        /// orientation flags.
        /// </summary>
        public bool DoesCurrentSelectionRequireAngle => (AngleToBoundarySelected || AngleToHorizontalSelected);
       
        
        #endregion

        public LoadDefinitionWindow(IEnumerable<eLoadType> allowedLoadTypes, Dictionary<eLoadType, int> numCurrentLoads)
        {
            // Setting the DataContext and the definition before InitializeComponent means the
            // bindings find a definition when they first evaluate.
            this.DataContext = this;
            WindowTitle = "Define Load To Draw";
            _numCurrentLoads = numCurrentLoads;
            // Holds display texts rather than enum values.
            AllowedLoadTypeNames = new ObservableCollection<string>(allowedLoadTypes.Select(type => EnumViewConverter.GetEnumDescription(type)));

            setupLoadDefinitionForCurrentLoadType();
            InitializeComponent();
        }
        
        #region load defition handlers
        public LoadNode GetNewLoadNode(ICAD2DStagedProject project)
        {
            // Each cast matches the class that setupLoadDefinitionForCurrentLoadType creates for
            // the same type.
            switch(CurrentLoadType)
            {
                case eLoadType.LineLoad:
                    return new LineLoadNode((MagnitudeLoadDefinition)CurrentLoadDefinition, LoadName, project, project.Database);
                case eLoadType.DistributedLoad:
                    return new DistributedLoadNode((DistributedLoadDefinition)CurrentLoadDefinition, LoadName, project, project.Database);
                case eLoadType.TriangularLoad:
                    return new TriangularLoadNode((TriangularLoadDefinition)CurrentLoadDefinition, LoadName, project, project.Database);
                case eLoadType.InducedLoad:
                    return new InducedLoadNode((InducedLoadDefinition)CurrentLoadDefinition, LoadName, project, project.Database);
                default:
                    return null;
            }            
        }


        public void OnLoadDefinitionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Orientation changes concern this window. Other definition properties are bound
            // directly by the view.
            if (args.PropertyName == "Orientation")
                notifyOfOrientationChange();
        }

        protected void notifyOfOrientationChange()
        {
            NotifyPropertyChanged("NormalToBoundarySelected");
            NotifyPropertyChanged("VerticalSelected");
            NotifyPropertyChanged("HorizontalSelected");
            NotifyPropertyChanged("AngleToHorizontalSelected");
            NotifyPropertyChanged("AngleToBoundarySelected");
            // DoesCurrentSelectionRequireAngle depends on two of the flags, so it is refreshed
            // with them.
            NotifyPropertyChanged("DoesCurrentSelectionRequireAngle");
        }
       
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // When validation fails, the base handler is not called and the window stays open.
            if (CheckValidityOfCurrentControls())
                base.okayButtonHandler(sender, args);
        }
        #endregion
    }
}
