/*
 * Presents one entity at one stage as a bindable row. It reports the property applied to the
 * entity's geometry node at that stage, whether that node and stage pair is in the staged
 * selection, and a text colour that contrasts with the property colour. The constructor subscribes
 * to the node's extended property-changed event and to the staged selection's SelectionChanged
 * event. It also listens to its own events, so an "AppliedProperty" or "StageNumber" change fans
 * out into dependent notifications and a call to Entity.RaiseEntityStageRelativePropertiesChanged.
 * StageNumber stays -1 until UpdateStageNumber or Clone sets it.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
	public class EntityStageViewModel : PropertyChangedRaiser, System.ICloneable
	{
		static internal readonly string INACTIVE_FILTER_TEXT = "(Inactive)";

		public string ID { get; }

		public Stage Stage { get; }
		public EntityViewModel Entity { get; }

		public bool IsSelected
		{
			get
			{
				// Recomputed on every read; change notification for it comes from
				// OnStagedSelectionChanged.
				return Entity.EntitySchedule.ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.ContainsNodeStage(AsNodeStage);
			}
		}

		// Cache the value because creation can be expensive, and I suspect Linq.First(node) of many nodes (that clients do a lot)
		// is much slower than Linq.First(tuple) of only one tuple.
		Tuple<CAD3DNode, Stage> _asNodeStage;
		public Tuple<CAD3DNode, Stage> AsNodeStage
		{
			get
			{
				// Built on first read, so every later read returns the same tuple instance.
				if(_asNodeStage == null)
				{
					_asNodeStage = Tuple.Create((CAD3DNode)Entity.GeomNode, Stage);
				}
				return _asNodeStage;
			}
		}

		public PropertyData AppliedProperty
		{
			get
			{
				if(Stage == null || Entity == null)
					return null;
				return Entity.GeomNode.AppliedProperties[Stage];
			}
		}
		void OnAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
		{
			// Handles this object's own AppliedProperty notification, which
			// OnEntityGeomNodeAppliedPropertyChanged raises.
			if(args.PropertyName == "AppliedProperty" && args.OldValue != args.NewValue)
			{
				RaisePropertyChanged("AppliedPropertyName");
				RaisePropertyChanged("AppliedPropertyColour");
				RaisePropertyChanged("IsActive");
				UpdateDisplayTextColour();
				Entity.RaiseEntityStageRelativePropertiesChanged(StageNumber);
			}
		}

		public string AppliedPropertyName
		{
			get
			{
				if(AppliedProperty == null)
					return "No property";
				return AppliedProperty.Name;
			}
		}

		public Color AppliedPropertyColour
		{
			get
			{
				if(AppliedProperty == null)
					return Colors.Black;
				return AppliedProperty.Colour;
			}
		}

		public bool IsActive
		{
			get
			{
				var stagedProject = Entity.EntitySchedule.ActiveProjectViewContext.StagedProject;
				// A missing property, the dummy property and the excavated-material property all
				// count as inactive.
				if(AppliedProperty == null || AppliedProperty == stagedProject.DummyPropOb() || AppliedProperty == stagedProject.ExcavatedMaterialOb())
					return false;
				return true;
			}
		}

		Color _displayTextColour;
		public Color DisplayTextColour
		{
			get { return _displayTextColour; }
		}
		void UpdateDisplayTextColour()
		{
			var oldVal = _displayTextColour;
			var colour = AppliedPropertyColour;

			// A colour with R, G and B all below 128 is treated as dark. For example, (100, 50,
			// 20) gets white text, while (200, 10, 10) gets black because R is 128 or more.
			if(colour.R < 128 && colour.G < 128 && colour.B < 128)
				_displayTextColour = Colors.White;
			else
				_displayTextColour = Colors.Black;
			// Raises only on an actual change; the constructor's call sets the first value.
			if(_displayTextColour != oldVal)
				RaisePropertyChanged("DisplayTextColour", oldVal, _displayTextColour);
		}

		EntityStageViewModelContiguityLocation _appliedPropertyContiguityLocation = EntityStageViewModelContiguityLocation.StartAndEnd;
		public EntityStageViewModelContiguityLocation AppliedPropertyContiguityLocation
		{
			get { return _appliedPropertyContiguityLocation; }
			set
			{
				if(_appliedPropertyContiguityLocation != value)
				{
					var oldVal = _appliedPropertyContiguityLocation;
					_appliedPropertyContiguityLocation = value;
					RaisePropertyChanged("AppliedPropertyContiguityLocation", oldVal, value);
				}
			}
		}

		int _stageNumber = -1;
		public int StageNumber
		{
			get
			{
				return _stageNumber;
			}
			protected set
			{
				if(_stageNumber != value)
				{
					var oldVal = _stageNumber;
					_stageNumber = value;
					RaisePropertyChanged("StageNumber", oldVal, value);
				}
			}
		}

		void OnStageNumberChanged(object sender, PropertyChangedExtendedEventArgs e)
		{
			// Handles this object's own StageNumber notification, which the setter raises, and
			// passes the new number to the entity.
			if(e.PropertyName == "StageNumber" && e.OldValue != e.NewValue)
			{
				Entity.RaiseEntityStageRelativePropertiesChanged(StageNumber);
				RaisePropertyChanged("ID");
			}
		}

		public EntityStageViewModel(EntityViewModel entity, Stage stage)
			: this(GetIDFromEntityAndStage(entity, stage), entity, stage)
		{
		}
		private EntityStageViewModel(String ID, EntityViewModel entity, Stage stage)
		{
			this.ID = ID;

			Entity = entity;
			Entity.GeomNode.PropertyChangedExtended += OnEntityGeomNodeAppliedPropertyChanged;

			Entity.EntitySchedule.ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged += OnStagedSelectionChanged;

			Stage = stage;

			// Self-subscription, so AppliedProperty notifications raised by this object reach
			// OnAppliedPropertyChanged.
			PropertyChangedExtended += OnAppliedPropertyChanged;

			PropertyChangedExtended += OnStageNumberChanged;

			UpdateDisplayTextColour();
		}

		private void OnStagedSelectionChanged(object sender, NodeStageSelectionChangedEventArgs e)
		{
			bool wasChanged = false;

			// A pair change matches only this node and this Stage. A whole-node change affects the
			// row of every stage of that node.
			if((e.ChangedNodeStages != null && e.ChangedNodeStages.Any((nodeStage) => nodeStage.Item1 == Entity.GeomNode && nodeStage.Item2 == Stage)))
				wasChanged = true;

			if(e.ChangedNodes != null && e.ChangedNodes.Any((node) => node == Entity.GeomNode))
				wasChanged = true;

			if(wasChanged)
				RaisePropertyChanged("IsSelected");
		}

		// Bubble up the sender's PropertyChangedExtended event from AppliedProperties to this if it concerns this stage.
		private void OnEntityGeomNodeAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
		{
			if(args.PropertyName == "AppliedProperties" && args.OldValue != args.NewValue)
			{
				// When a property is first applied to a node, it's stage isn't set until the active stage is. This lets us defer updating UI till the actual stage applied is set.
				if(args.PropertyChangeContext == null || args.PropertyChangeContext.ContainsKey(CAD3DNode.STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY) == false)
				{
					RaisePropertyChanged("AppliedProperty", args.OldValue, args.NewValue);
				}
				else if(args.PropertyChangeContext[CAD3DNode.STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY] is Stage st && Entity.GeomNode.GeomGraph.StagedProject.lessThanOrEqual(st, Stage))
				{
					RaisePropertyChanged("AppliedProperty", args.OldValue, args.NewValue);
				}
			}
		}

		public void UpdateStageNumber(int stageNum)
		{
			this.StageNumber = stageNum;
		}

		public static String GetIDFromEntityAndStage(EntityViewModel entity, Stage stage)
		{
			// A null entity ID is replaced by "NULLENTITY". For example, stage UID 7 and entity ID
			// "E1" give "stage-7-E1".
			return GetIDFromEntityIDAndStage((entity.ID != null ? entity.ID : "NULLENTITY"), stage);
		}
		public static String GetIDFromEntityIDAndStage(String entityID, Stage stage)
		{
			return "stage-" + stage.UID + "-" + entityID;
		}

		public object Clone()
		{
			// The private constructor keeps the same ID and subscribes the clone to the same node
			// and selection events. The initialiser then copies contiguity, colour and stage
			// number, and setting StageNumber raises the clone's own notifications.
			return new EntityStageViewModel(ID, Entity, Stage) { AppliedPropertyContiguityLocation = AppliedPropertyContiguityLocation, _displayTextColour = DisplayTextColour, StageNumber = StageNumber };
		}
	}
}
