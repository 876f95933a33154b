/*
 * Modeless window that edits its own copy of the intersection settings, and exposes that copy and
 * the units to its XAML by making itself the DataContext.
 */
using DevExpress.Xpf.Core;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point3D = devDept.Geometry.Point3D;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for IntersectWindow.xaml
    /// </summary>
    public partial class IntersectWindow : ModelessGeometryWindow
    {
        #region Constructors

        public IntersectWindow(Window parent, Vector3D offset, CM2Util.IntersectSettings iset, Units units) : base(parent, offset)
        {
            // DataContext and both properties are assigned before InitializeComponent. The
            // properties raise no change notification, so bindings only ever see the values
            // present when they are first read.
            DataContext = this;

            ISet = new CM2Util.IntersectSettings(iset);
            Units = units;
            InitializeComponent();

        }

        #endregion Constructors

        #region Public Properties

        public CM2Util.IntersectSettings ISet { get; protected set; }

        public Units Units { get; protected set; }

        #endregion Public Properties
    }
}
