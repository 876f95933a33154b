/*
 * Tracks a value together with the value it replaced. UpdateCurrent shifts Current into Previous
 * before storing the new value.
 */
namespace LORRAVIA.StateModel
{
    public class StateTracker<T>
    {
        public StateTracker() { }
        
        public StateTracker(T previous, T current) {
            Initialize(previous, current);
        }

        public void Initialize(T previous, T current) {
            Previous = previous;
            Current = current;
        }

        public void UpdateCurrent(T current)
        {
            Previous = Current;
            Current = current;
        }

        #region Fields and Properties

        public T Previous { get; protected set; }
        public T Current { get; protected set; }
        #endregion


    }

    public class StagedValueTracker : StateTracker<double>
    {
        public StagedValueTracker()
        {
        } 

        /// <summary>
        /// Previous starts at zero, so Delta first equals the starting value: new
        /// StagedValueTracker(5) gives Delta 5, and UpdateCurrent(8) then gives 3.
        /// </summary>
        public StagedValueTracker(double current) : base(0, current)
        {
        }

        public double Delta { get => (Current - Previous); }
    }
}
