using LORRAVIA;
using LORRAVIA.Vector.XYZ;
using System;
using System.ComponentModel;

namespace BlockModeler.ViewModel
{
    /// <summary>
    /// T must be IComparable so Values can be checked against MinValues and MaxValues during
    /// validation.
    /// </summary>
    public interface IVoxelSizeParameters<T> : ICanValidate, INotifyPropertyChanged
        where T : IComparable
    {
        /// <summary>
        /// original sizes
        /// </summary>
        IMutableVecXYZ<T> Values { get; }
        /// <summary>
        ///minimum sizes
        /// </summary>
        IVecXYZ<T> MinValues { get; }
        /// <summary>
        ///maximum sizes
        /// </summary>
        IVecXYZ<T> MaxValues { get; }
    }
}
