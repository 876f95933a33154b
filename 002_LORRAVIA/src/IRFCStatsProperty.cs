/*
 * Contract for an object that returns its statistics as a StatsDictionary.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public interface IRFCStatsProperty
    {
        StatsDictionary GetStatsMap();
    }
}
