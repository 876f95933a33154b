/*
 * Renders the "SeismicLoading" icon to a System.Drawing.Bitmap. The icon is loaded from an
 * application pack URI, placed in a WPF canvas of the same size, and that canvas is converted by a
 * CanvasImages built with white brushes.
 */
using devDept.Eyeshot;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
    public class SeismicOverlayModel
    {
        public virtual bool CanDraw()
        {
            // Virtual, with false as the base answer.
            return false;
        }

        public System.Drawing.Bitmap BuildImage()
        {
            BitmapImage logo = new BitmapImage(new Uri(@"pack://application:,,," + Workspace.iconControl.GetIconFromDictionary("SeismicLoading")));
            System.Windows.Controls.Image myImage = new System.Windows.Controls.Image();
            myImage.Source = logo;
            myImage.Width = logo.Width;
            myImage.Height = logo.Height;
            CanvasImages images = new CanvasImages(System.Windows.Media.Brushes.White, System.Windows.Media.Brushes.White);

            Canvas ds = new Canvas();
            ds.Width = myImage.Width;
            ds.Height = myImage.Height;
            ds.Children.Add(myImage);
            return (System.Drawing.Bitmap)images.convert(ds);
        }
    }
}
