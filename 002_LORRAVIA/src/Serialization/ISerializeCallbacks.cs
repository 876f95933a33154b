/*
 * Hooks called on serialization and deserialization, each with forms taking none, one or two typed
 * arguments. The generic forms share a name and are told apart by their number of type parameters.
 */
namespace LORRAVIA.Serialization
{
    public interface IDeserializeCallback
    {
        void OnDeserialize();
    }

    public interface IDeserializeCallback<T>
    {
        void OnDeserialize(T arg0);
    }

    public interface IDeserializeCallback<T, U>
    {
        void OnDeserialize(T arg0, U arg1);
    }

    public interface ISerializeCallback
    {
        void OnSerialize();
    }

    public interface ISerializeCallback<T>
    {
        void OnSerialize(T arg0);
    }

    public interface ISerializeCallback<T, U>
    {
        void OnSerialize(T arg0, U arg1);
    }
}
