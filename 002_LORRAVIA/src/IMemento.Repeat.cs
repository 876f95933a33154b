/*
 * Memento contracts: an originator hands out a state snapshot and restores itself from one.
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
