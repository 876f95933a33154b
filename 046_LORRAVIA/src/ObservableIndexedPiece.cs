/*
 * Wraps an EntityPiece as an observable indexed item; assigning Piece raises a change notification
 * with the old and new values.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace LORRAVIA
{
    public class ObservableIndexedPiece : ObservableIndexedItem
    {
        private EntityPiece _piece = null;

        public ObservableIndexedPiece() : base() { }

        public ObservableIndexedPiece(EntityPiece piece) : this()
        {
            if (piece != null)
                Piece = piece;
        }

        public EntityPiece Piece
        {
            get => _piece;
            set
            {
                // Assigning the value already held raises no notification, so listeners only see
                // real changes.
                if (_piece != value)
                {
                    var tmp = _piece;
                    _piece = value;
                    RaisePropertyChanged("Piece", tmp, value);
                }
            }
        }
    }
}
