/*
 * Contract for an object that carries a settable RFCBackgroundWorker.
 */
namespace LORRAVIA
{
    public interface IAsyncAction
    {
        RFCBackgroundWorker Worker
        {
            get;
            set;
        }
    }
}
