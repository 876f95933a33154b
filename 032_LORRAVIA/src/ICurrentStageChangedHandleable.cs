/*
 * Contract for objects that react to current-stage changes through a PropertyChanged-style
 * handler.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public interface ICurrentStageChangedHandleable
    {
        void OnCurrentStageChanged(object sender, PropertyChangedEventArgs args);
    }
}
