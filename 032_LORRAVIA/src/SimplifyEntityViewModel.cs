/*
 * Extends the import entity view model with simplification state: the unsimplified geometry sent
 * for simplifying, the entity and ID currently shown, and triangle counts before and now. Each
 * setter raises a property-change notification so bound views refresh.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class SimplifyEntityViewModel : GeometryImportEntityViewModel
    {
        Entity _unsimplifiedEntity=null, _currentEntity=null;
        int _triangleCountBefore=0, _triangleCountCurrent=0;
        string _currentID=null;

        public SimplifyEntityViewModel(SelectionObj parent) : base(parent, null) { }

        public Entity UnsimplifiedEntity { get { return _unsimplifiedEntity; } set { _unsimplifiedEntity = value; NotifyPropertyChanged(); } }
        public int TriangleCountBefore { get { return _triangleCountBefore; } set { _triangleCountBefore = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Starts as ParentNodeID and becomes the simplified entity's ID once a preview result is
        /// applied.
        /// </summary>
        public string CurrentID { get { return _currentID; } set { _currentID = value; NotifyPropertyChanged(); } }
        public Entity CurrentEntity { get { return _currentEntity; } set { _currentEntity = value; NotifyPropertyChanged(); } }
        public int TriangleCountCurrent { get { return _triangleCountCurrent; } set { _triangleCountCurrent = value; NotifyPropertyChanged(); } }
    }
}
