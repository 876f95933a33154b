/*
 * Holds one detected mesh problem (a label, a category, an integer ID, a set of found pieces, one
 * Eyeshot entity and a parent node ID) and raises a property-changed notification when a setter
 * receives a different value. fromSerialObject and toSerialObject handle these fields in one fixed
 * order: label, category, ID, pieces, geometry, parent node ID. The two methods must change
 * together. A null field is written as a sentinel string. Pieces and geometry are otherwise
 * preceded by a marker string, and on reading, any string other than the sentinel counts as
 * present. The static colours and size defaults are not read by any member of this class.
 */
using Deswik.Duf;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{

    /// <summary>
    /// Simple data class representing a problem found in a mesh. This can also hold the geometrical cluster (entity), but it
    /// is intended that this entity holds only one feature at a time. Either a node, a branch, etc.
    /// </summary>
    public class BadFeature : PropertyChangedRaiser
    {
        /// <summary>
        /// Every colour here uses alpha 255, which matches DEFAULT_ALPHA. These are static fields,
        /// so one assignment changes the colour for all features.
        /// </summary>
        public static System.Drawing.Color HOLE_COLOR = System.Drawing.Color.FromArgb(255, 255, 0, 0);
        public static System.Drawing.Color SELF_INTERSECTION_COLOR = System.Drawing.Color.FromArgb(255, 255, 255, 0);
        public static System.Drawing.Color NON_MANIFOLD_COLOR = System.Drawing.Color.FromArgb(255, 0, 255, 0);
        public static System.Drawing.Color DEGENERACY_COLOR = System.Drawing.Color.FromArgb(255, 0, 255, 255);

        public static System.Drawing.Color NEAR_FOLDING_COLOUR = System.Drawing.Color.FromArgb(255, 0, 0, 255);

        public static System.Drawing.Color OK_COLOR = System.Drawing.Color.FromArgb(255, 127, 127, 127);
        public const float DEFAULT_POINT_SIZE = 8f;
        public const float DEFAULT_LINE_WEIGHT = 4f;

        public const byte DEFAULT_ALPHA = 255;

        private string _label;
        private DirtynessCategory _category;
        private int _id;
        /// <summary>
        /// Equal pieces, as judged by FoundPiece equality, are kept once, so the count written on
        /// save is the set's size rather than the number of pieces added.
        /// </summary>
        private HashSet<EntityFinder.FoundPiece> _entityPieces;
        private devDept.Eyeshot.Entities.Entity _geometry;

        /// <summary>
        /// These fields are required for BadFeature to be OperationBasicSerializable
        /// </summary>
        #region OperationBasicSerializable fields
        private string _parentNodeID;
        #endregion

        #region OperationBasicSerializable persistence methods
        /// <summary>
        /// The reads pass no field names, so they must follow exactly the order used by
        /// toSerialObject. One read that is skipped or moved would shift every field after it.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _label = shObject.ReadString();
            if (_label == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                _label = null;
            }
            _category = shObject.ReadEnum<DirtynessCategory>();
            _id = shObject.ReadInt32();
            // This marker only tells the sentinel apart from "present". The text of a non-sentinel
            // marker is never checked.
            string entityPiecesNullIndicator = shObject.ReadString();
            if (entityPiecesNullIndicator == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                _entityPieces = null;
            }
            else
            {
                // This opens the nested element that toSerialObject wrote under the same name. Its
                // first value is the piece count, and the pieces follow it.
                SerialHierarchicalObjectElement piecesObject = shObject.ReadObjectElement(nameof(EntityPieces));
                int nElements = piecesObject.ReadInt32();
                List<EntityFinder.FoundPiece> tmp = new List<EntityFinder.FoundPiece>(nElements);
                for (int i = 0; i < nElements; i++)
                {
                    EntityFinder.FoundPiece d = new EntityFinder.FoundPiece();
                    // Each piece reads its own fields, one after another, from the shared nested
                    // element.
                    d.fromSerialObject(piecesObject, shDoc);
                    tmp.Add(d);
                }
                // Pieces are gathered in a list sized by the stored count and only then turned
                // into a set, so every piece is read before equal ones merge.
                _entityPieces = new HashSet<EntityFinder.FoundPiece>(tmp);
            }

            string geometryFieldNullIndicator = shObject.ReadString();
            if (geometryFieldNullIndicator == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                _geometry = null;
            }
            else
            {
                EyeshotBinReader geometryReader = new EyeshotBinReader(shDoc, shObject);
                devDept.Eyeshot.Entities.Entity[] elements = geometryReader.LoadElements();
                // toSerialObject writes exactly one entity, so the first loaded element is the
                // geometry.
                _geometry = elements[0];
            }

            _parentNodeID = shObject.ReadString();
            if (_parentNodeID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                _parentNodeID = null;
            }
        }

        /// <summary>
        /// Appends the fields to the given element and returns that same element.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, ICAD3DProject cadProj)
        {
            if (_label == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(_label);
            }
            shObject.WriteEnum<DirtynessCategory>(_category);
            shObject.Write(_id);
            if (_entityPieces == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(nameof(EntityPieces));
                // The begin/end pair wraps the count and the pieces in their own element, which is
                // what ReadObjectElement expects on load.
                SerialHierarchicalObjectElement piecesObject = shObject.beginWriteNewObject(nameof(EntityPieces));
                piecesObject.Write(_entityPieces.Count);
                foreach (EntityFinder.FoundPiece d in _entityPieces)
                {
                    d.toSerialObject(piecesObject, shDoc, cadProj);
                }
                shObject.endWriteNewObject();
            }
            if (_geometry == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(nameof(Geometry));
                EyeshotBinWriter geometryWriter = new EyeshotBinWriter(shDoc, shObject, cadProj);
                // The entity goes in a one-element array, which matches the elements[0] read in
                // fromSerialObject.
                geometryWriter.WriteElements(new Entity[] { _geometry });
            }
            if (_parentNodeID == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(_parentNodeID);
            }
            return shObject;
        }
        #endregion

        /// <summary>
        /// Leaves every field at its default (null or zero). ItemToFix creates an instance this way
        /// and then fills it with fromSerialObject.
        /// </summary>
        public BadFeature()
        {
        }

        /// <summary>
        /// This simple string label should contain the type of issue. Examples are Hole, Fold, Gap.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                // For strings, != compares contents, so assigning an equal string raises no
                // notification.
                if (_label != value)
                {
                    string oldValue = _label;
                    _label = value;
                    RaisePropertyChanged(nameof(Label), oldValue, value);
                }
            }
        }

        public DirtynessCategory Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (_category != value)
                {
                    DirtynessCategory oldValue = _category;
                    _category = value;
                    RaisePropertyChanged(nameof(Category), oldValue, value);
                }
            }
        }

        /// <summary>
        /// This should be set to one of the categories (Degenerate, Hole, etc.) in BIndex enum
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    int oldValue = _id;
                    _id = value;
                    RaisePropertyChanged(nameof(ID), oldValue, value);
                }
            }
        }

        public HashSet<EntityFinder.FoundPiece> EntityPieces
        {
            get
            {
                return _entityPieces;
            }
            set
            {
                // HashSet has no equality operator of its own, so this compares references. Adding
                // to or removing from the current set in place raises nothing.
                if (_entityPieces != value)
                {
                    HashSet<EntityFinder.FoundPiece> oldValue = _entityPieces;
                    _entityPieces = value;
                    RaisePropertyChanged(nameof(EntityPieces), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The underlying geometry for this feature. The actual geometry will be part of this geometry.
        /// </summary>
        public devDept.Eyeshot.Entities.Entity Geometry
        {
            get
            {
                return _geometry;
            }
            set
            {
                if (_geometry != value)
                {
                    devDept.Eyeshot.Entities.Entity oldValue = _geometry;
                    _geometry = value;
                    RaisePropertyChanged(nameof(Geometry), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The value is stored as a plain string and is written last in the serialized form.
        /// </summary>
        public string ParentNodeID
        {
            get { return _parentNodeID; }
            set
            {
                if (_parentNodeID != value)
                {
                    string oldValue = _parentNodeID;
                    _parentNodeID = value;
                    RaisePropertyChanged(nameof(ParentNodeID), oldValue, value);
                }
            }
        }
    }
}
