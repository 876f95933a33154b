/*
 * A staged element installed before the first stage and removed after the last.
 */
namespace LORRAVIA
{
    public class PermanentElement : StagedElement
    {
        public PermanentElement(int id) : base(id, Stage.BEFORE_FIRST, Stage.AFTER_LAST) { }
    }
}
