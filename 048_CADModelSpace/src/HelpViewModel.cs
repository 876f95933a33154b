/*
 * Backs help-menu buttons with three lazily created commands: one opens a fixed web page, one
 * opens a configurable page, and one shows a text dump of the CAD control's selected entities in a
 * new window. Initialize must run first to hand over the CAD control, and until then the info
 * command stays disabled. Each command is created on the first read of its property and reused
 * afterward.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Tooler;
using Tooler.Utils;
using LORRAVIA;

namespace CADModelSpace
{
    public class HelpViewModel: LORRAVIA.PropertyChangedRaiser
    {
        /// <summary>
        /// Set only by Initialize and null until then, which CanInfo checks to keep the info
        /// command disabled.
        /// </summary>
        private CADControl _CADMV;

        public void Initialize(CADControl cadMV)
        {
            _CADMV = cadMV;

            RaisePropertyChanged("FileIOViewModel.Initialize");
        }


        /// <summary>
        /// OnAboutHelp prepends the https scheme, so this value should omit its own scheme; null or
        /// empty makes that command do nothing.
        /// </summary>
        public string Help_Page_Link { get; set; } = "";

        #region WebSite Command

        private RelayCommand _WebSiteCmd;
        public RelayCommand WebSiteCommand
        {
            get
            {
                // Created once and cached, so every binding shares one command instance.
                if (_WebSiteCmd == null)
                {
                    _WebSiteCmd = new RelayCommand(
                        p => OnWebSite(p), p => CanWebSite(p));
                }
                return _WebSiteCmd;
            }
        }

        private bool CanWebSite(object parameter)
        {
            return true;
        }

        private void OnWebSite(object parameter)
        {
            string link = "https://www.vendor.example/help/rs3/overview";
            Process.Start(link);
        }

        #endregion

        #region About This Tool Command

        private RelayCommand _AboutCmd;
        public RelayCommand AboutCommand
        {
            get
            {
                if (_AboutCmd == null)
                {
                    _AboutCmd = new RelayCommand(
                        p => OnAboutHelp(p), p => CanAboutHelp(p));
                }
                return _AboutCmd;
            }
        }

        private bool CanAboutHelp(object parameter)
        {
            return true;
        }

        private void OnAboutHelp(object parameter)
        {
            if (string.IsNullOrEmpty(Help_Page_Link)) return;

            // add https at the beginning
            string link = "https://" + Help_Page_Link;
            Process.Start(link);
        }

        #endregion

        #region Info Command

        private RelayCommand _InfoCmd;
        public RelayCommand InfoCommand
        {
            get
            {
                if (_InfoCmd == null)
                {
                    _InfoCmd = new RelayCommand(
                        p => OnInfo(p), p => CanInfo(p));
                }
                return _InfoCmd;
            }
        }

        private bool CanInfo(object parameter)
        {
            // Enabled only after Initialize and while at least one entity is selected.
            if (_CADMV != null)
            {
                if (_CADMV.Entities.Any(e => e.Selected == true))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        private void OnInfo(object parameter)
        {
            var infoSTR = "";

            // Walks by index so each label is the entity's position in the list; with entities 0
            // and 3 selected, the text holds two blocks headed Entity ID = 0 and Entity ID = 3.
            for (int i = 0; i < _CADMV.Entities.Count; i++)
            { 
                if (_CADMV.Entities[i].Selected)
                {
                    infoSTR += "Entity ID = " + i.ToString() + System.Environment.NewLine + "----------------------" + System.Environment.NewLine;
                    // Dump receives each unit enum's default value rather than a chosen unit.
                    infoSTR += _CADMV.Entities[i].Dump(default(linearUnitsType), default(massUnitsType)) + System.Environment.NewLine + System.Environment.NewLine;
                }
                
            }

            // Show opens a non-modal window, so each invocation adds another window.
            var detailsWindow = new DetailsWindow();
            detailsWindow.Title = "Entity Details";
            detailsWindow.contentTextBox.Text = infoSTR;
            detailsWindow.Show();
        }

        #endregion

    }
}
