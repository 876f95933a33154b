/*
 * Lets generated user controls be set up and torn down with argument arrays.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public interface IGeneratedUserControl
    {
        void Initialize(Object[] args);
        void Cleanup(Object[] args);
    }
}
