/*
 * Memento pattern: an originator hands out opaque state snapshots and can restore itself from
 * them.
 */
namespace LORRAVIA
{
    public interface IMemento
    {
        object GetState();
    }

    public interface IMementoOriginator
    {
        IMemento GetMemento();
        void RestoreFromMemento(IMemento memento);
    }
}
