// Stand-in for DevExpress.Mvvm.UI.EventArgsConverterBase<TArgs> (outside library not served by any
// registry): turns the sender and arguments of an event into a command parameter.
namespace DevExpress.Mvvm.UI
{
    public abstract class EventArgsConverterBase<TArgs>
    {
        protected abstract object Convert(object sender, TArgs args);
    }
}
