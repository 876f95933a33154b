/*
 * Copy and restore contracts: the untyped forms take an object, while the generic forms constrain
 * T to the implementing type, so Copy returns that type and CopyAssign accepts it.
 */
namespace LORRAVIA
{
    public interface ICanRestoreDefaults
    {
        void restore_defaults();
    }

    public interface ICopyableSettings
    {
        void copy_settings(object otherObj);
    }

    public interface ICopyableObject
    {
        void CopyFrom(object otherObj);
    }

    public interface ICopyable<T> where T : ICopyable<T>
    {
        T Copy();
    }

    public interface ICopyAssignable
    {
        void CopyAssign(object from);
    }

    public interface ICopyAssignable<T> where T : ICopyAssignable<T>
    {
        void CopyAssign(T from);
    }
}
