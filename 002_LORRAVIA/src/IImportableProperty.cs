/*
 * Exposes a display name for the type of an importable property.
 */
using System;
using System.Windows;

namespace LORRAVIA
{
    public interface IImportableProperty
    {
        //Information Display
        String DisplayNameOfType { get; }
    }
}
