/*
 * Hosts the slope wizard as a modeless geometry window offset from its parent. The constructor
 * subscribes to the view model's Closing event so that the window closes as soon as the view model
 * raises it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Diagnostics.Eventing.Reader;
using LORRAVIA.ViewModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SlopeWizardWindow.xaml
    /// </summary>
    public partial class SlopeWizardWindow : ModelessGeometryWindow
    {
        #region Constructors

        public SlopeWizardWindow(Window parent, Vector3D offset, SlopeWizardVM vm) : base(parent, offset)
        {
            InitializeComponent();


            vm.Closing += (_, _) =>
            {
                // close immediately
                Close();
            };
        }


        #endregion

        #region Handlers

        #endregion
    }
}
