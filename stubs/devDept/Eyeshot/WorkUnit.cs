// Stand-in for devDept.Eyeshot.WorkUnit (outside library not served by any registry): a unit of work a viewport control runs (file readers and writers); here it runs on the calling thread.

namespace devDept.Eyeshot
{
    public abstract class WorkUnit
    {
        /// <summary>Does the work, to its end, on the calling thread.</summary>
        public abstract void DoWork();

        /// <summary>Whether the work was asked to stop.</summary>
        public bool Cancelled { get; private set; }

        /// <summary>Asks the work to stop.</summary>
        public void Cancel()
        {
            Cancelled = true;
        }
    }
}
