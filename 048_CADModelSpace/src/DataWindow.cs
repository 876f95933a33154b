/*
 * Shows a modal spreadsheet dialog for typing or editing point lists and turns its rows into
 * Point3D values. The public R2 and R3 wrappers all call one private routine, passing an empty
 * array when there is no starting data. The dialog requires numeric cells and rectangular data.
 * The points are collected in the Closing handler, and the call returns after ShowDialog ends with
 * true only when the user confirmed usable data.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Spreadsheet;
using LORRAVIA;


namespace CADModelSpace
{
    public static class DataWindow
    {
        public enum CartesianCoordinateDimension
        {
            [System.ComponentModel.Description( "n x m" )] RN,
            [System.ComponentModel.Description( "n x 2" )] R2,
            [System.ComponentModel.Description( "n x 3" )] R3,
        }

        /// <summary>
        /// R2 variants place every two-column row at the given z, which defaults to 0.
        /// </summary>
        public static bool R2DataWindow(string title, out IList<Point3D> out_pts, double z = 0.0) => R2R3DataWindow( title, new double[0, 0], CartesianCoordinateDimension.R2, out out_pts, z: z);
        public static bool R2DataWindow( string title, double[,] init_pts, out IList<Point3D> out_pts, double z = 0.0 ) => R2R3DataWindow( title, init_pts, CartesianCoordinateDimension.R2, out out_pts, z: z );
        public static bool R3DataWindow(string title, out IList<Point3D> out_pts) => R2R3DataWindow( title, new double[0, 0], CartesianCoordinateDimension.R3, out out_pts);
        public static bool R3DataWindow( string title, double[,] init_pts, out IList<Point3D> out_pts) => R2R3DataWindow( title, init_pts, CartesianCoordinateDimension.R3, out out_pts);

        /// <summary>
        /// The dimension argument is used only in the error text; each row is converted by its own
        /// length. Rows with fewer than two values are skipped, two values get z, and three or more
        /// use the first three. For example, with z = 5, {1, 2} becomes (1, 2, 5) and {1, 2, 3, 4}
        /// becomes (1, 2, 3).
        /// </summary>
        private static bool R2R3DataWindow( string title, double[,] init_pts, CartesianCoordinateDimension CCD, out IList<Point3D> out_pts, double z = 0.0)
        {
            var outPts = new List<Point3D>();
            var OKButton = false;
            var dataSheetWindow = new DataSheetWindow( Application.Current.MainWindow, title, init_pts )
            {
                ValidCellConditions = { DataSheetWindow.IsCellNumeric },
                ValidDataConditions = { DataSheetWindow.IsDataRectangular }
            };

            dataSheetWindow.KeyDown += ( winSender, winE ) =>
            {
            };

            dataSheetWindow.Closing += ( sndr, args ) =>
            {
                var dw = sndr as DataSheetWindow;
                // Unless the dialog result is true and data is designated, outPts stays empty and
                // the method returns false.
                if(dw.DialogResult.GetValueOrDefault() && dw.DesignatedData.Any())
                {
                    var rN = dw.DesignatedDataAsRectangularNumeric();
                    // An empty result means the designated data failed the rectangular numeric
                    // conversion. The message is shown but closing is not cancelled, so the call
                    // returns false with an empty list.
                    if(!rN.Any() )
                    {
                        _ = DevExpress.Xpf.Core.DXMessageBox.Show(
                            $"Data is expected to be {CCD.GetDescription()} and numeric.",
                            "Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk
                            );
                        return;
                    }
                    var points = new List<Point3D>( rN.Count() );
                    foreach( var pt in rN )
                    {
                        if( pt.Count() >= 2 )
                        {
                            if( pt.Count() < 3 )
                            {
                                points.Add( new Point3D( pt[ 0 ], pt[ 1 ], z ) );
                            }
                            else
                            {
                                points.Add( new Point3D( pt[ 0 ], pt[ 1 ], pt[ 2 ] ) );
                            }
                        }
                    }
                    // The flag is set even if every row was too short, which gives true with an
                    // empty list.
                    outPts = points;
                    OKButton = true;
                }
            };

            var s = dataSheetWindow.ShowDialog();
            // The out value is assigned only after the modal dialog has closed and the Closing
            // handler has run.
            out_pts = outPts;
            return OKButton;
        }

    }

}
