/*
 * Exposes printing, print preview, page setup, and vector EMF export to the clipboard or a file,
 * as bindable commands on a CADControl. Each command is created lazily on first access. Every
 * CanExecute returns false until Initialize has supplied the control. The CADControl methods the
 * handlers call do the actual work, and the print, preview and vector calls all pass
 * plotViewportFrame: false.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using Tooler.Utils;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using System.Drawing.Imaging;
using LORRAVIA;

namespace CADModelSpace
{
    public class PrintImageViewModel : PropertyChangedRaiser
    {
        private CADControl _CADMV;

        //Local Variable Binding
        private RelayCommand _PrintCmd;
        private RelayCommand _PrintPreviewCmd;
        private RelayCommand _PageSetupCmd;
        private RelayCommand _VectorCopyToClipboardCmd;
        private RelayCommand _VectorSaveCmd;

        /// <summary>
        /// Must be called before any command becomes enabled. It raises PropertyChanged with the
        /// name "PrintImageViewModel.Initialize", which matches no property of this class, so
        /// listeners must check for that exact string.
        /// </summary>
        public void Initialize(CADControl cadMV)
        {
            _CADMV = cadMV;

            RaisePropertyChanged("PrintImageViewModel.Initialize");
        }

        public RelayCommand PrintCommand
        {
            get
            {
                if (_PrintCmd == null)
                {
                    // The command object is cached, so every binding sees the same instance.
                    _PrintCmd = new RelayCommand(p => OnPrint(p), q => CanPrint(q));
                }

                return _PrintCmd;
            }
        }

        private bool CanPrint(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        private void OnPrint(object parameter)
        {
            _CADMV.Print(plotViewportFrame: false);
        }

        public RelayCommand PrintPreviewCommand
        {
            get
            {
                if (_PrintPreviewCmd == null)
                {
                    _PrintPreviewCmd = new RelayCommand(p => OnPrintPreview(p), q => CanPrintPreview(q));
                }

                return _PrintPreviewCmd;
            }
        }

        private bool CanPrintPreview(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        private void OnPrintPreview(object parameter)
        {
            // Passes a fixed 500 by 400 System.Drawing.Size to the preview.
            _CADMV.PrintPreview(new System.Drawing.Size(500, 400), plotViewportFrame: false);
        }

        public RelayCommand PageSetupCommand
        {
            get
            {
                if (_PageSetupCmd == null)
                {
                    _PageSetupCmd = new RelayCommand(p => OnPageSetup(p), q => CanPageSetup(q));
                }

                return _PageSetupCmd;
            }
        }

        private bool CanPageSetup(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        private void OnPageSetup(object parameter)
        {
            _CADMV.PageSetup();
        }

        public RelayCommand VectorCopyToClipboardCommand
        {
            get
            {
                if (_VectorCopyToClipboardCmd == null)
                {
                    _VectorCopyToClipboardCmd = new RelayCommand(p => OnVectorCopyToClipboard(p), q => CanVectorCopyToClipboard(q));
                }

                return _VectorCopyToClipboardCmd;
            }
        }

        private bool CanVectorCopyToClipboard(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        private void OnVectorCopyToClipboard(object parameter)
        {
            _CADMV.CopyToClipboardVector(plotViewportFrame: false);
        }

        public RelayCommand VectorSaveCommand
        {
            get
            {
                if (_VectorSaveCmd == null)
                {
                    _VectorSaveCmd = new RelayCommand(p => OnVectorSave(p), q => CanVectorSave(q));
                }

                return _VectorSaveCmd;
            }
        }

        private bool CanVectorSave(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        private void OnVectorSave(object parameter)
        {
            // The command parameter is taken as the owner window of the save dialog. If it is not
            // a Window, win is null and that null is passed as the owner.
            var win = parameter as Window;

            var myDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Enhanced Windows Metafile (*.emf)|*.emf",
                RestoreDirectory = true
            };


            // ShowDialog returns a nullable bool. Cancelling gives false or null, and
            // GetValueOrDefault treats both as "do not save".
            if (myDialog.ShowDialog(win).GetValueOrDefault())
            {
                _CADMV.WriteToFileVector(plotViewportFrame: false, filename: myDialog.FileName);
            }
        }
    }
}
