// Stand-in for DevExpress.Mvvm.UI.IEventArgsConverter (outside library not served by any
// registry): turns the sender and arguments of an event into the parameter of EventToCommand's
// command.
namespace DevExpress.Mvvm.UI
{
    public interface IEventArgsConverter
    {
        object Convert(object sender, object args);
    }
}
