/*
 * A modeless dialog that edits one string and hides the help button. new_name is seeded before
 * InitializeComponent, so bindings against this DataContext read the starting text. new_ent_name
 * returns the edited value read-only.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interaction logic for edittextpopup.xaml
    /// </summary>
    public partial class EditTextPopup : ModelessWindow
    {
        public string new_name { get; set; }

        public EditTextPopup(Window parent, string text = "", string title = "Edit Name") :
            base(parent, false)
        {
            DataContext = this;
            new_name = text;             
            this.InitializeComponent();

            if (!string.IsNullOrWhiteSpace(title))
            {
                this.Title = title; 
            }
            
        }
        public string new_ent_name
        {
            get { return this.new_name; }
        }


    }

    
}
