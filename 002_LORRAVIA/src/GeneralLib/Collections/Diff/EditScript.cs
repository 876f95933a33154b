using System.Collections.Generic;

namespace GeneralLib.Collections.Diff
{
    /// <summary>
    /// Equal is 0, so a default Edit2 reads as an unchanged item.
    /// </summary>
    public enum Edit2Kind
    {
        Insert = 1,
        Delete = 2,
        Equal = 0
    }

    public struct Edit2<T>
    {
        public Edit2Kind Kind;
        public int Index1;      // index of T in 1st sequence
        public int Index2;      // index of T in 2nd sequence
        public T Item;          // item of T thas was inserted/deleted/copied
    }

    public interface IDiffStrategy
    {
        EditScript<T> FindDiff<T>(IList<T> list1, IList<T> list2);
    }
}
