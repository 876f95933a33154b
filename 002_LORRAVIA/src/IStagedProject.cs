
/*
 * Contracts for a project divided into ordered stages. Stages are compared, offset and stepped
 * through methods on the project rather than on Stage, alongside index lookup, a read-only
 * observable stage list, and add and remove calls. Stage collection changes are surfaced as
 * events, as keyed event processors, and as generators that produce undoable actions before and
 * after a change.
 */
namespace LORRAVIA
{
    /// <summary>
    /// The constraint limits the stage dictionary to StageableValues types.
    /// </summary>
    public interface IStageFactorContainer<StageableValueType> where StageableValueType : StageableValues
    {
        LORRAVIA.StageFactors.StageDictionary<StageableValueType> StageFactors { get; }
    }

    public interface IStagedProject : IProjectDependency
    { 
        PropertyData ExcavatedMaterialOb();

        PropertyData DummyPropOb();

        int NumStages { get; }
        Units GetUnits();

        /// <summary>
        /// Comparison, difference and stepping all take stages as arguments, so their results
        /// follow the project's own stage ordering.
        /// </summary>
        int getIndex(Stage stage);
        bool lessThan(Stage s0, Stage s1);
        bool lessThanOrEqual(Stage s0, Stage s1);
        int subtract(Stage s0, Stage s1);
        Stage plus(Stage stage, int increment);
        Stage next(Stage stage);
        Stage previous(Stage stage);
        IReadOnlyObservableCollection<Stage> Stages { get; }

        KeyedEventProcessor<System.Collections.Specialized.NotifyCollectionChangedEventArgs> KeyedStageCollectionChangeEventProc { get; }
        event System.Collections.Specialized.NotifyCollectionChangedEventHandler PreviewStageCollectionChange;
        KeyedEventProcessor<System.Collections.Specialized.NotifyCollectionChangedEventArgs> KeyedPreviewStageCollectionChangeEventProc { get; }
        event ListChangedEventActionGenerator PreviewStageCollectionChangeActionGenerator;
        /// <summary>
        /// Paired with the event above; returns a sequence of the same generator delegate type.
        /// </summary>
        System.Collections.Generic.IEnumerable<ListChangedEventActionGenerator> getPreviewStageCollectionChangeActionGenerators();
        event ListChangedEventActionGenerator PostStageCollectionChangeActionGenerator;
        System.Collections.Generic.IEnumerable<ListChangedEventActionGenerator> getPostStageCollectionChangeActionGenerators();

        void addStage(Stage s);
        bool removeStage(Stage s);
    }
}
