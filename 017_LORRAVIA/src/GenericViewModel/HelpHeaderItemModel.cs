/*
 * Header item that opens help. It prefers the owning dialog view model's OpenHelp and, when there
 * is none, falls back to a parent ModelessWindow's OpenHelp; otherwise Help does nothing. The
 * constructor sets the resource key that the header style selector looks up.
 */
using DevExpress.Mvvm.POCO;

namespace LORRAVIA.GenericViewModel
{
    public class HelpHeaderItemModel : BaseHeaderItemModel
    {
        public string ImageSource { get; set; }

        public bool CanHelp()
        {
            return true;
        }

        public void Help()
        {
            if (BaseModel != null)
            {
                this.BaseModel.OpenHelp();
            }
            else 
            {
                var basewin = this.GetParentViewModel<LORRAVIA.UserInterface.ModelessWindow>();
                if (basewin != null)
                    basewin.OpenHelp();
            }
        }

        public HelpHeaderItemModel()
        {
            ResourceKey = "HelpHeaderItem";
            ToolTip = @"Launch online help";
        }
    }
}
