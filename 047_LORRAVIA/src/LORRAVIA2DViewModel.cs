/*
 * A 2D view model that holds the entities shown in a view and keeps them in step with entity
 * display settings. When any settings property changes, every viewed entity receives the settings
 * and ViewedGeometryChanged is raised once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RFCCollections;

namespace LORRAVIA
{
    public class LORRAVIA2DViewModel : LORRAVIAViewModel, IRFC2DViewModel, IComparable
    {
        public LORRAVIAObservableCollection<RFC2DEntity> ViewedEntities { get; } = new LORRAVIAObservableCollection<RFC2DEntity>();
        private CAD2DViewContext _viewContext; //each view will have a different one of these
        protected List<string> relevant_display_params;
        public LORRAVIA2DViewModel(string uid, StagedProjectViewContext stageContext) : base(uid, stageContext) { }
        public LORRAVIA2DViewModel(StagedProjectViewContext stageContext) : base(stageContext) { }
        /// <summary>
        /// The base receives null in place of a stage context; only the view context is stored.
        /// </summary>
        public LORRAVIA2DViewModel(CAD2DViewContext viewContext) : base(null)
        {
            ViewContext = viewContext;
        }
        public LORRAVIA2DViewModel() : base(null) { }

        public CAD2DViewContext ViewContext
        {
            get => _viewContext;
            set { _viewContext = value; }
        }

        public RFCSenderEventHandler ViewedGeometryChanged { get; set; }

        private EntityDisplaySettings _entDisplaySettings;
        public EntityDisplaySettings entDisplaySettings
        {
            get => _entDisplaySettings;
            protected set
            {
                _entDisplaySettings = value;
                // Assigning a settings object is enough to route its changes to the viewed
                // entities; a null value clears the field without subscribing.
                if (value != null)
                    _entDisplaySettings.PropertyChanged += OnEntDisplaySettings_PropertyChanged;
            }
        }

        private void OnEntDisplaySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The whole settings object is passed, not just the changed property, and the geometry
            // event follows the loop with this view model as sender.
            foreach (var ent in ViewedEntities)
                ent.DisplaySettingsUpdated(entDisplaySettings);
            ViewedGeometryChanged?.Invoke(this);
        }

        protected override void disconnectListeners()
        {
            base.disconnectListeners();
            // Unsubscribes from the current settings object after the base listeners are
            // disconnected.
            if (_entDisplaySettings != null)
                _entDisplaySettings.PropertyChanged -= OnEntDisplaySettings_PropertyChanged;
        }
    }
}
