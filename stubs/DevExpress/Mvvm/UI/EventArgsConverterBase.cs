// Stand-in for DevExpress.Mvvm.UI.EventArgsConverterBase<TArgs> (outside library not served by any
// registry): turns the sender and arguments of an event into a command parameter; arguments of
// another type give null.
namespace DevExpress.Mvvm.UI
{
    public abstract class EventArgsConverterBase<TArgs> : IEventArgsConverter
    {
        protected abstract object Convert(object sender, TArgs args);

        object IEventArgsConverter.Convert(object sender, object args)
        {
            return args is TArgs typed ? Convert(sender, typed) : null;
        }
    }
}
