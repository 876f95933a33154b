using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
using LORRAVIA.Model;

namespace LORRAVIA
{
	/// <summary>
	/// Implementation of a <see cref="Project">Project</see> that provides a concrete implementation for staging.
	/// 
	/// <para> Subclasses must implement the abstract method <see cref="GetUnits">GetUnits()</see>. </para>
	/// </summary>
    public abstract class StagedProject : Project, IStagedProject, IProjectDependency
    {
        // should be initialized in subclasses, because type of unit is unknown at this time, type of unit changed by GetUnit method in subclasses
		/// <summary> The excavation material </summary>
        protected ExcavationMaterial excavation_material;

		/// <summary> The dummy property.  This is used to represent a material with no stiffness. </summary>
        protected DummyProperty dummy_prop;

		/// <summary> Gets the Units Type. </summary>
		/// <returns>The units type.</returns>
        public abstract Units GetUnits();
		
		/// <summary>
		/// An enumerable collection of <see cref="Stage">Stage</see>s. This is a read-only property.
		/// </summary>
		public IReadOnlyObservableCollection<Stage> Stages{
			get { return _stages; }
		}
		
		/// <summary>  A collection of stages <see cref="Stage">Stage</see>. </summary>
		protected IObservableCollection<Stage> _stages = StageManager.Create();

		/// <summary>
		/// Initializes the staged project.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="tempLoc">True to location is a temp folder and should be automatically cleaned up when the project is closed. </param>
		/// <param name="longActionHandler">Allows this operation be run synchronously in another thread and update the caller with its progress. </param>
		/// <param name="tempTitle">The title of the project.</param>
		protected StagedProject(string location, bool tempLoc, ILongActionHandler longActionHandler, string tempTitle) : base(location, tempLoc, longActionHandler, tempTitle)
        {
			// Both processors are created before any stage change can be raised, so the
			// null-conditional raises in add and remove only matter if a subclass later sets them
			// to null.
			KeyedPreviewStageCollectionChangeEventProc =
				new KeyedEventProcessor<NotifyCollectionChangedEventArgs>();
			KeyedStageCollectionChangeEventProc =
				new KeyedEventProcessor<NotifyCollectionChangedEventArgs>();
		}

		/// <summary> PropertyData stores  parameters for an instance of excavated material (that isn't created) </summary>
		/// <returns>The excavation material."</returns>
        public PropertyData ExcavatedMaterialOb()
        {
            return excavation_material;
        }

		/// <summary>
		/// Gets the dummy property.
		/// </summary>
		/// <returns>The dummy property.</returns>
        public virtual PropertyData DummyPropOb()
        {
            return dummy_prop;
        }

        #region IStagedProject implementations

		/// <summary>
		/// Gets the number of stages in the Project.
		/// </summary>
		/// <value>The number of stages.</value>
		public virtual int NumStages
        {
            get
            {
                // this should only use when project is still loading and stages haven't been loaded correctly
                if (Stages == null)
                {
                    // Returning 0 keeps callers such as plus working while the stage list is still
                    // null.
                    return 0;
                }

                return Stages.Count;
            }
        }

		/// <summary>Determines whether the specified stage is out of scope. If the stage is <i> null</i> it is considered out of scope.</summary>
		/// <param name="stage">The <see cref="Stage">stage</see>.</param>
		/// <returns><i>true</i> if the specified stage is out of scope; otherwise, <i>false</i>.</returns>
		public static bool IsStageOutOfScope(Stage stage){
			return stage == null || stage == Stage.BEFORE_FIRST || stage == Stage.AFTER_LAST;
		}
		
		/// <summary>
		/// Gets the numerical index of the specified stage. If the stage is not found, the index -1 is returned. This
		/// method returns the index using zero as the first element.
		/// </summary>
		/// <param name="stage">The stage.</param>
		/// <returns> the zero based index of the stage if it is found. If the stage is not found or is out of scope,
		/// -1 is returned</returns>
		public virtual int getIndex(Stage stage)
        {
			if (IsStageOutOfScope(stage)){
				return -1;
			}
			// A stage that is not in the collection also gives -1.
			return _stages.IndexOf(stage);
		}

		/// <summary>Determines whether the first staging item occurs before the second.  Consider two stages, A and B.
		/// The enumerable collection of stages is S = {a_1, a_2, ..., a_n}.  It is possible that A or B occur outside the
		/// range of the set S.  In this case BEFORE_FIRST occurs before every stage in S and AFTER_LAST occurs after
		/// every stage in S.</summary>
		/// <param name="s0">The first stage being compared</param>
		/// <param name="s1">The second stage being compared</param>
		/// <returns><i>true</i> if s0 occurrs before s1 and <i>false</i> otherwise.
		/// </returns>
		public virtual bool lessThan(Stage s0, Stage s1)
        {
            // BEFORE_FIRST is less than everything except itself, including AFTER_LAST and null.
            if (s0 == Stage.BEFORE_FIRST)
                return s1 != Stage.BEFORE_FIRST;
            if (s0 == Stage.AFTER_LAST)
                return false;
            // Checked after s0 is known to be an ordinary stage. AFTER_LAST on the right is then
            // always greater, even when s0 is null.
            if (s1 == Stage.AFTER_LAST)
                return true;
            if (s1 == Stage.BEFORE_FIRST)
                return false;

            // Both stages are in scope here, so each index is found or -1. A stage missing from
            // the list gets -1 and so sorts before every listed stage.
            return getIndex(s0) < getIndex(s1);
        }

		/// <summary>Determines whether the first staging item occurs before or is equal to the second.  Consider two stages, A and B.
		/// The enumerable collection of stages is S = {a_1, a_2, ..., a_n}.  It is possible that A or B occur outside the
		/// range of the set S.  In this case BEFORE_FIRST occurs before every stage in S and AFTER_LAST occurs after
		/// every stage in S.</summary>
		/// <param name="s0">The first stage being compared</param>
		/// <param name="s1">The second stage being compared</param>
		/// <returns><i>true</i> if s0 occurrs before s1;  <i>true</i> if s0 == s1;<i>false</i> otherwise.
		/// </returns>
        public virtual bool lessThanOrEqual(Stage s0, Stage s1)
        {
            // Same-reference stages are equal here, and the null check keeps two nulls from
            // counting as equal. Two BEFORE_FIRST stages are also equal, because lessThan is false
            // for that pair.
            if (s0 != null && s1 != null && s0 == s1)
                return true;

            return lessThan(s0, s1);
        }

		/// <summary>
		/// Calculates the difference in indices between the specified stage.  The difference is computed s0_index - s1_index.
		/// <p> Both s0 and s1 must be a valid stage.  If s0 is out of scope or s1 is out of scope, no difference is calculated
		/// and this method will return <i>0</i></p>
		/// </summary>
		/// <param name="s0">The first stage</param>
		/// <param name="s1">The second stage</param>
		/// <returns>An integer representing the difference in element index.  If either stage is <i> null</i>, <i> BEFORE_FIRST</i>,
		/// or <i> AFTER_LAST</i>, the difference is considered <i>0</i> and thus <i>0</i> is returned.</returns>
        public virtual int subtract(Stage s0, Stage s1)
        {
			if (!IsStageOutOfScope(s0) && !IsStageOutOfScope(s1)){
				// Example: with s0 at index 4 and s1 at index 1 the result is 3. A stage not in
				// the list counts as index -1.
				return getIndex(s0) - getIndex(s1);
			}
			// at least one of the stages is out of scope
			return 0;
        }

		/// <summary>
		/// Gets the stage at the specified distance from the stage provided.
		/// </summary>
		/// <param name="stage">The stage.</param>
		/// <param name="increment">The number of stages to skip.</param>
		/// <returns> The stage at the increment distance from the provided stage: <br/>
		/// <item> If the resulting index is less than 0, <see cref="Stage.BEFORE_FIRST"/> is returned.</item>
		/// <item> If the resulting index is too large, <see cref="Stage.AFTER_LAST"/> is returned.</item>
		/// </returns>
        public virtual Stage plus(Stage stage, int increment)
        {
			// An out-of-scope start returns null, not BEFORE_FIRST or AFTER_LAST, so next and
			// previous can never step from either end marker back into the list.
			if (IsStageOutOfScope(stage)){
				return null;
			}
			// Example: with 3 stages, index 2 + 1 = 3 gives AFTER_LAST, and index 0 - 1 = -1 gives
			// BEFORE_FIRST. Jumps of any size clamp to these two markers.
			int newStageIndex = getIndex(stage) + increment;
			if (newStageIndex < 0){
				return Stage.BEFORE_FIRST;
			}
			if (newStageIndex < NumStages){
				return Stages[newStageIndex];
			}
			return Stage.AFTER_LAST;
        }

		/// <summary>
		/// Gets the <see cref="Stage">stage</see> with the next consecutive index. <br/>
		/// <br/><c>next(stage) = plus(stage, 1)</c>
		/// </summary>
		/// <param name="stage">The <see cref="Stage">stage</see></param>
		/// <returns>The next consecutive stage.</returns>
        public virtual Stage next(Stage stage)
        {
            return plus(stage, 1);
        }

		/// <summary>
		/// Gets the <see cref="Stage">stage</see> with the previous consecutive index. <br/>
		/// <br/><c>previous(stage) = plus(stage, -1)</c>
		/// </summary>
		/// <param name="stage">The <see cref="Stage">stage</see></param>
		/// <returns>The previous consecutive stage.</returns>
        public virtual Stage previous(Stage stage)
        {
            return plus(stage, -1);
        }

		/// <summary>
		/// Adds a new stage at the end of the stage collection.
		/// </summary>
		/// <param name="s"> The stage to add.</param>
		public virtual void addStage(Stage s){
			if (s == null || _stages == null){
				return;
			}
			addStageAtIndex(s, _stages.Count);
		}

		/// <summary>
		/// Adds the a stage at the specified index.
		/// </summary>
		/// <param name="s"> The stage to add. </param>
		/// <param name="indx"> The zero-based index of the stage to add.</param>
		public virtual void addStageAtIndex(Stage s, int indx){
			// Index Count is allowed and means append. An index outside 0..Count makes the whole
			// call do nothing, and no events are raised.
			if (_stages == null || indx > _stages.Count || indx < 0){
				return;
			}
			NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, s, indx);

			// Preview subscribers run before the insert, so they see the list as it was. Undo
			// actions depend on seeing that earlier state.
			raisePreviewStageCollectionChange(args);
            _stages.Insert(indx, s);
			// The keyed post-change processor runs only after the insert, so its handlers see the
			// stage at indx.
			KeyedStageCollectionChangeEventProc?.RaiseEvents(this, args);
		}

		/// <summary>
		/// Removes the stage.
		/// </summary>
		/// <param name="s">The stage to be removed</param>
		/// <returns><i>true</i> if the specified stage is removed; <i>false</i> otherwise.</returns>
		public virtual bool removeStage(Stage s){
			if (s == null){
				return false;
			}
			// The index is taken before removal and preview runs first. If s is not in the list,
			// the index is -1, and both events still fire even though Remove returns false.
			NotifyCollectionChangedEventArgs newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, s, _stages.IndexOf(s));

			raisePreviewStageCollectionChange(newArgs);
			bool result = _stages.Remove(s);
			KeyedStageCollectionChangeEventProc?.RaiseEvents(this, newArgs);
			return result;
		}


		/// <summary>Raises the <see
		/// cref="PreviewStageCollectionChange"/> event.  This event alerts all
		/// subscribers when stages are added/removed from the collection. </summary>
		/// <param name="args">A <see cref="NotifyCollectionChangedEventArgs"/>
		/// that contains the event data associated with the change event.</param>
		protected void raisePreviewStageCollectionChange(NotifyCollectionChangedEventArgs args)
		{
			PreviewStageCollectionChange?.Invoke(this, args);
			KeyedPreviewStageCollectionChangeEventProc?.RaiseEvents(this, args);
		}

		/// <summary>
		/// Occurs before a stage is added or removed from the collection of stages.
		/// </summary>
		public event NotifyCollectionChangedEventHandler PreviewStageCollectionChange;

		/// <summary>
		/// Gets the collection of preview change delegates, where the <see cref="EventProcessor.Key">Keys</see> are the <see cref="Stage">Stage</see>s
		/// they belong to.
		/// </summary>
		public KeyedEventProcessor<NotifyCollectionChangedEventArgs> KeyedPreviewStageCollectionChangeEventProc{ get; protected set; }
	
		/// <summary>
		/// Gets the collection of stage delegates, where the <see cref="EventProcessor.Key">Keys</see> are the <see cref="Stage">Stage</see>s
		/// they belong to.
		/// </summary>
		public KeyedEventProcessor<NotifyCollectionChangedEventArgs> KeyedStageCollectionChangeEventProc{ get; protected set; }
		
		/// <summary>
		/// Occurs before a stage is added or removed from the collection of stages.
		/// 
		/// <para> subscribers who process undo/redo actions must also subscribe to this event to generate the action before the
		/// change occurs</para>
		/// </summary>
		public event ListChangedEventActionGenerator PreviewStageCollectionChangeActionGenerator;
	
		/// <summary>Occurs after a stage is added or removed from the collection of stages.
		/// 
		/// <para> subscribers who process undo/redo actions may also subscribe to this event to generate an action after the
		/// change occurs</para>
		/// </summary>
		public event ListChangedEventActionGenerator PostStageCollectionChangeActionGenerator;

		/// <summary>
		/// Gets the invocation list of preview action generators that listen to the event <see cref="PreviewStageCollectionChangeActionGenerator"/>
		/// </summary>
		/// <returns> the invocation list of preview action generators.  If the event does not exist, this
		/// method returns an empty list. </returns>
		public virtual IEnumerable<ListChangedEventActionGenerator> getPreviewStageCollectionChangeActionGenerators(){
			// With no subscribers the event field is null, so an empty array is returned instead
			// of calling GetInvocationList on null.
			if (PreviewStageCollectionChangeActionGenerator == null){ return new ListChangedEventActionGenerator[]{};
			}
			return PreviewStageCollectionChangeActionGenerator.GetInvocationList().Cast<ListChangedEventActionGenerator>();
		}
		
		/// <summary>
		/// Gets the invocation list of post action generators that listen to the event <see cref="PostStageCollectionChangeActionGenerator"/>
		/// </summary>
		/// <returns> the invocation list of post action generators.  If the event does not exist, this method returns an empty
		/// list.</returns>
		public virtual IEnumerable<ListChangedEventActionGenerator> getPostStageCollectionChangeActionGenerators(){
			if (PostStageCollectionChangeActionGenerator == null){
				return new ListChangedEventActionGenerator[]{};
			}
			return PostStageCollectionChangeActionGenerator.GetInvocationList().Cast<ListChangedEventActionGenerator>();
		}


		/// <summary>Determine whether the project is is stage independent.  A project is considered
		/// to be stage-independent if the stage collection length = 1.</summary>
		/// <returns><i>true</i> if the <i>_stages</i> collection contains one element and <i>false</i> otherwise</returns>
		public virtual bool IsStageImplicit{
			get{
				// Exactly one stage counts as implicit. Zero stages returns false.
				return _stages != null && Stages.Count == 1;
			}
		}
        #endregion
    }
}
