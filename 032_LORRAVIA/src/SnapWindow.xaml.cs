/*
 * Collects two clicks on guide-highlighted pieces, turns them into a translation from the first
 * picked point to the second, and notifies listeners. SetGeometry fills the two slots in order;
 * once both are filled it builds Transform, raises DataChanged and clears the slots for the next
 * pair.
 */
using EntityOperators;
using LORRAVIA.UserInterface;
using System;
using System.Windows;
using System.Windows.Forms;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// A window that captures two picked geometry pieces and their points through the guide
    /// and notifies listeners once both have been captured.
    /// </summary>
    public partial class SnapWindow : ModelessGeometryWindow
    {
        public Transformation Transform = null;
        /// <summary>
        /// Two slots filled in order. Both are non-null only between the second pick and the reset.
        /// </summary>
        private Tuple<EntityPiece, Point3D>[] pieces;
        CADGuide _guide;
        public PropertyChangedExtendedEventHandler DataChanged;

        public SnapWindow(Window parent, Vector3D offset, CADGuide guide, bool editMode = false) : base(parent, offset)
        {
            _guide = guide;
            this.reset_pieces();
            InitializeComponent();
        }

        private void set_piece(EntityPiece piece, Point3D pt)
        {
            if (piece != null)
            {
                int j = 0;
                // Finds the first empty slot. If both are full, j equals the length, the store
                // throws, and the empty catch discards that pick.
                for (; j < this.pieces.Length; j++)
                {
                    if (this.pieces[j] == null)
                    {
                        break;
                    }
                }
                try
                {
                    this.pieces[j] = new Tuple<EntityPiece, Point3D>(piece, pt);
                }
                catch
                {
                }
            }
        }

        private void reset_pieces()
        {
            this.pieces = new Tuple<EntityPiece, Point3D>[2];
        }
        private bool complete_capture()
        {
            return this.pieces[0] != null && this.pieces[1] != null;
        }

        private void get_transform()
        {
            EntityLevel pntsCategory = this.pieces[0].Item1.EntityLevel;
            EntityLevel planeSlice = this.pieces[1].Item1.EntityLevel;
            // The snap moves the selection from the first picked point to the second.
            Transform = new Translation(new Vector3D(this.pieces[0].Item2, this.pieces[1].Item2));
        }

        public void SetGeometry(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only left clicks with a guide piece and point are recorded, but the completion check
            // below runs on every click.
            if (e.Button == System.Windows.Forms.MouseButtons.Left  && _guide != null)
            {
                var piece = _guide.GuidePiece as EntityPiece;
                if (piece != null && _guide.GuidePoint != null)
                {
                    // The guide updates its one point in place, so each pick keeps a copy.
                    set_piece(piece, (Point3D)_guide.GuidePoint.Clone());
                }
            }
            if (complete_capture())
            {
                get_transform();
                DataChanged?.Invoke(this, null);
                reset_pieces();
            }
        }

        /// <summary>
        /// Turns the guide's picking on or off; with no guide it does nothing.
        /// </summary>
        public void ConfigGuide(bool input)
        {
            if (_guide != null)
            {
                _guide.GuideEnabled = input;
            }
        }
    }
}
