using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Wraps a Stage for display and provides its name marked as the reference stage, or as
    /// relative to one. It listens to the stage for name changes and to the view context for
    /// changes of the reference stage or SRF value, and raises NameWithReferenceIndicator and
    /// IsReferenceStage in response. The last view mode passed in decides whether the markers are
    /// shown at all. Call detach to remove both subscriptions.
    /// </summary>
    public class StageViewModel : PropertyChangedRaiser, IStageableValues, System.ICloneable
    {
        /// <summary>
        /// Property key looked for in change arguments raised by the context when the reference
        /// stage or the SRF value changes.
        /// </summary>
        public const string ReferenceStageOrReferenceSRFValue = "ReferenceStageOrReferenceSRFValue";
        public StageViewModel(Stage stage, StagedProjectViewContext viewContext)
        {
            this.Stage = stage;
            this.Stage.PropertyChangedExtended += this.OnStageNameChanged;

            this.ViewContext = viewContext;

            ViewContext.PropertyChangedExtended += this.OnReferenceStageChanged;

            // Read once here, so a later change of this setting in the context is not reflected
            // until a new view model is built.
            _showRAfterStageName = viewContext.showRAfterStageName();
        }

        #region PrivateProperties
        bool _showRAfterStageName { get; set; }
        #endregion

        #region public properties
        public Stage Stage { get; set; }
        /// <summary>
        /// A view mode other than null or "Results" gives the bare name. Otherwise, if this is the
        /// reference stage, "Stage 2" becomes "[R] Stage 2". If it is not, and the setting is on
        /// and the context has a reference stage, it becomes "Stage 2 (r)".
        /// </summary>
        public String NameWithReferenceIndicator
        {
            get
            {
                string nameWithReferenceIndicator = Stage.Name;
                if (_viewModeName != null && _viewModeName != "Results")
                    return nameWithReferenceIndicator;

                if (IsReferenceStage)
                    nameWithReferenceIndicator = "[R] " + nameWithReferenceIndicator;
                else if (_showRAfterStageName && ViewContext.ReferenceStage != null)
                    nameWithReferenceIndicator += " (r)";
                return nameWithReferenceIndicator;
            }
        }

        public Boolean IsReferenceStage
        {
            get => (ViewContext.ReferenceStage == Stage);
        }

        public StagedProjectViewContext ViewContext { get; private set; }
        #endregion

        #region public methods as functions
        /// <summary>
        /// Removes both handlers attached in the constructor.
        /// </summary>
        public void detach()
        {
            //turn event handling off
            this.Stage.PropertyChangedExtended -= this.OnStageNameChanged;
            this.ViewContext.PropertyChangedExtended -= this.OnReferenceStageChanged;
        }
        #endregion

        // Handles: Stage.PropertyChanged

        public void OnStageNameChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("Name"))
            {
                this.RaisePropertyChanged("NameWithReferenceIndicator");
            }
        }
        /// <summary>
        /// Calls the update without an argument, which also resets the stored view mode to null, so
        /// the markers become visible again.
        /// </summary>
        public void OnReferenceStageOrReferenceSRFValueChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(ReferenceStageOrReferenceSRFValue))
            {
                this.UpdateNameWithReferenceIndicator();
            }
        }
        private string _viewModeName = null;
        /// <summary>
        /// Stores the view mode that NameWithReferenceIndicator consults, then raises a change for
        /// that name.
        /// </summary>
        public void UpdateNameWithReferenceIndicator(string viewModeName = null)
        {
            _viewModeName = viewModeName;
            RaisePropertyChanged(new List<Tuple<string, object, object>>() { new Tuple<string, object, object>("NameWithReferenceIndicator", null, null) });
        }

        // Handles: Context.PropertyChanged
        public void OnReferenceStageChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // The type of OldValue decides how both values are read: a Tuple<Stage, SRFValue> or a
            // bare Stage. NewValue is cast to the same type. A notification is needed when this
            // stage was, or has become, the reference stage.
            if (args.Properties.ContainsKey("OnReferenceStageChanged") || args.Properties.ContainsKey(ReferenceStageOrReferenceSRFValue))
            {
                bool signalChange = false;
                if (args.OldValue is Tuple<Stage, SRFValue>)
                {
                    var tOld = (Tuple<Stage, SRFValue>)args.OldValue;
                    var tNew = (Tuple<Stage, SRFValue>)args.NewValue;
                    signalChange = tOld.Item1 == Stage || tNew.Item1 == Stage;
                }
                else
                {
                    Stage stageOld = (Stage)args.OldValue;
                    Stage stageNew = (Stage)args.NewValue;
                    signalChange = stageOld == Stage || stageNew == Stage;
                }
                if (signalChange)
                {
                    RaisePropertyChanged(new List<Tuple<string, object, object>>() { new Tuple<string, object, object>("NameWithReferenceIndicator", null, null), new Tuple<string, object, object>("IsReferenceStage", null, null) });
                }
                else
                {
                    // An SRF-only change that does not involve this stage still refreshes the
                    // name, and the current view mode is kept.
                    if (args.Properties.ContainsKey(ReferenceStageOrReferenceSRFValue))
                        this.UpdateNameWithReferenceIndicator(_viewModeName);
                }
            }
        }

        public object Clone()
        {
            // The clone is shallow: it shares Stage and ViewContext with the original, but its own
            // handlers are not registered on their events.
            return MemberwiseClone();
        }


    }
}
