/*
 * A mutable holder for two values of independent types, set by constructor or properties.
 */
using System.ComponentModel.Design.Serialization;

namespace LORRAVIA
{
    public class Pair<T1, T2>
    {
        public Pair() { }
        public Pair(T1 t1, T2 t2)
        {
            Item1 = t1;
            Item2 = t2;
        }

        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
    }
}
