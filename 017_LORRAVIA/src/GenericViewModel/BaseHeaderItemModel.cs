/*
 * Base for items shown in a dialog header. Each item carries a tooltip, a visibility flag and a
 * resource key that selects its style.
 */
using DevExpress.Mvvm.POCO;
using LORRAVIA.UserInterface;

namespace LORRAVIA.GenericViewModel
{
    public abstract class BaseHeaderItemModel : ViewModelBase
    {
        public string ToolTip { get; set; }

        public DialogViewModelBase BaseModel
        {
            get
            {
                // Any exception from the POCO parent lookup yields null, so callers test for null
                // rather than catching.
                try
                {
                    return this.GetParentViewModel<DialogViewModelBase>();
                }
                catch (System.Exception ex)
                {
                    return null;
                }
            }
        }

        public string ResourceKey { get; set; }

        public void RaisePropertyChanged(string propertyName)
        {
            this.NotifyPropertyChanged(propertyName);
        }

        public virtual bool IsVisible { get; set; } = true;
    }
}
