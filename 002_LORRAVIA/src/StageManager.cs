/*
 * Creates stage managers. Clone builds a fresh manager and fills it through AddRange with this
 * manager's contents.
 */
using LORRAVIA.Model;

namespace LORRAVIA
{
    public sealed class StageManager : TreeObservableCollectionManager<Stage>
    {
        public static StageManager Create()
        {
            return new StageManager();
        }

        public StageManager Clone()
        {
            var sm = new StageManager();
            sm.AddRange(this);
            return sm;
        }
    }
}
