/*
 * Edits a plane given by a centre point and a normal direction. DataChanged is raised whenever a
 * centre coordinate editor or the direction object changes. The centre editors show coordinates
 * shifted by the window's global offset, and Center converts between those and model coordinates
 * in both directions. Handlers attached in the constructor are removed when the window closes.
 */
using devDept.Graphics;
using LORRAVIA.UserInterface;
using System;
using System.Windows;

namespace LORRAVIA
{

    /// <summary>
    /// Interaction logic for PlaneDefinitionWindow.xaml
    /// </summary>
    public partial class PlaneDefinitionWindow : ModelessGeometryWindow
    {
        public EventHandler DataChanged;
        public PlaneDefinitionWindow(Window parent, devDept.Geometry.Vector3D offset)
            : base(parent, offset)
        {
            // The editors exist only after InitializeComponent, so the subscriptions below must
            // come after it.
            InitializeComponent();
            DataContext = this;
            this.PlanarDir = new PlanarDirection();
            this.centerX.EditValueChanged += OnDataChanged;
            this.centerY.EditValueChanged += OnDataChanged;
            this.centerZ.EditValueChanged += OnDataChanged;
            this.PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
            // Closed detaches every handler added above, so a closed window no longer reacts to
            // its editors or to the direction object.
            Closed += Detach;
        }

        private void Detach(object sender, EventArgs e)
        {
            this.centerX.EditValueChanged -= OnDataChanged;
            this.centerY.EditValueChanged -= OnDataChanged;
            this.centerZ.EditValueChanged -= OnDataChanged;
            this.PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
        }

        private void OnPlanarDirectionChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }

        /// <summary>
        /// The editors hold model coordinates plus GlobalOffset. With offset (100, 0, 0), an X
        /// editor value of 105 gives Center.X of 5, and setting Center.X to 5 writes 105. If
        /// reading or casting any editor throws, the origin is returned.
        /// </summary>
        public devDept.Geometry.Point3D Center
        {
            get
            {
                devDept.Geometry.Point3D ret = devDept.Geometry.Point3D.Origin;
                try
                {
                    ret = new devDept.Geometry.Point3D((double)(this.centerX.Value) - this.GlobalOffset.X, (double)this.centerY.Value - this.GlobalOffset.Y, (double)this.centerZ.Value - this.GlobalOffset.Z);
                }
                catch (Exception)
                {
                    ret = devDept.Geometry.Point3D.Origin;
                }
                return ret;
            }
            set
            {
                this.centerX.Value = (decimal)(value.X + this.GlobalOffset.X);
                this.centerY.Value = (decimal)(value.Y + this.GlobalOffset.Y);
                this.centerZ.Value = (decimal)(value.Z + this.GlobalOffset.Z);
            }
        }
        /// <summary>
        /// Returns the Z axis when there is no direction object. The setter copies each component
        /// into PlanarDir and is ignored while PlanarDir is null.
        /// </summary>
        public devDept.Geometry.Vector3D Normal
        {
            get
            {
                if (this.PlanarDir != null)
                {
                    return this.PlanarDir.NormalDirection;

                }
                else
                {
                    return devDept.Geometry.Vector3D.AxisZ;
                }
            }
            set
            {
                if (this.PlanarDir != null)
                {
                    this.PlanarDir.X = value.X;
                    this.PlanarDir.Y = value.Y;
                    this.PlanarDir.Z = value.Z;
                }
            } 
        }
        public PlanarDirection PlanarDir { get; set; }
        /// <summary>
        /// Shared by all three centre editors, so any single coordinate edit raises one
        /// DataChanged.
        /// </summary>
        public void OnDataChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }
    }
}
