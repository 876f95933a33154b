/*
 * Provides undoable actions that rename a block model function, swap its imported block model
 * data, and add or remove functions in an observable function set, plus a view model that shows
 * one function's block model in a property tree. Each action captures the state it needs when it
 * is built. Do applies the change and sets an executed flag, and Undo reverts it and clears the
 * flag, so the two must alternate; a repeated call returns false and changes nothing. Addition and
 * removal share a helper that removes functions by UUID. The view model copies a function's
 * fields, derives display values from BlockModelNew's coordinates and bounds and from BlockModel's
 * parameters, and can rebuild a function with the same UUID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using System.Diagnostics.CodeAnalysis;
using BlockModel;

namespace BlockModel
{
    /// <summary>
    /// Undoable action for changing the name of a block model function
    /// </summary>
    public class BlockModelFunctionNameChangeAction : UndoableAction
    {
        /// <summary>
        /// The function is edited in place, so Do and Undo change the same object the caller passed
        /// in.
        /// </summary>
        private readonly BlockModelFunctionData _func;
        private readonly string _oldName;
        private readonly string _newName;
        private bool _executed = false;

        public BlockModelFunctionNameChangeAction(BlockModelFunctionData function, string newName) : base("Change Block Model Function Name")
        {
            _func = function ?? throw new ArgumentNullException("The block model function is null");
            if (string.IsNullOrEmpty(newName)) throw new ArgumentException("The name of the block model function is null or empty");

            // The old name is read at construction, so Undo restores the name the function had
            // when the action was built, not when Do ran; a rename made in between is overwritten
            // by Undo.
            _oldName = function.Name;

            _newName = newName;
        }

        public override bool Do()
        {
            // A second Do without an Undo in between is refused, so the stored old name is never
            // replaced by the new one.
            if (_executed) return false;

            _func.Name = _newName;
            _executed = true;

            return true;
        }

        public override bool Undo()
        {
            if (!_executed) return false;

            _func.Name = _oldName;

            _executed = false;

            return true;
        }
    }


    /// <summary>
    /// Replaces both the BlockModel and the BlockModelNew of a function in one undoable step, and
    /// restores both on Undo.
    /// </summary>
    public class BlockModelFunctionDataImportAction : UndoableAction
    {
        protected readonly BlockModelFunctionData _func;

        /// <summary>
        /// Old and new values are kept for both model forms so that Do and Undo always move the
        /// pair together and never leave one model from each import.
        /// </summary>
        protected readonly BlockModelWithMaterial _oldData;
        protected readonly BlockModelWithMaterial _newData;
        protected readonly BlockModelNew _oldNewData;
        protected readonly BlockModelNew _newNewData;
        protected bool _executed = false;

        public BlockModelFunctionDataImportAction(BlockModelFunctionData function, BlockModelWithMaterial newData, BlockModelNew newNewData) : base("Import Block Model Data")
        {
            _func = function ?? throw new ArgumentNullException("The block model strength function is null");
            // Only the BlockModel argument is checked; a null BlockModelNew argument is accepted,
            // and Do then sets the function's BlockModelNew to null.
            _newData = newData ?? throw new ArgumentNullException("The block model strength function is null");
            // The current models are captured here, before any Do, so Undo returns to the data
            // present when the action was created.
            _oldData = _func.BlockModel;
            _oldNewData = _func.BlockModelNew;
            _newNewData = newNewData;
        }

        public override bool Do()
        {
            if (_executed) return false;
            _func.BlockModel = _newData;
            _func.BlockModelNew = _newNewData;
            _executed = true;
            return true;
        }

        public override bool Undo()
        {
            if (!_executed) return false;
            _func.BlockModel = _oldData;
            _func.BlockModelNew = _oldNewData;
            _executed = false;
            return true;
        }
    }


    /// <summary>
    /// Undoable action for adding a function to the block model strength function set of a project
    /// </summary>
    public class BlockModelFunctionsAdditionAction : UndoableAction
    {
        /// <summary>
        /// The set is shared with its owner, so changes made here are raised to any listener of the
        /// collection.
        /// </summary>
        private readonly ObservableCollection<BlockModelFunctionData> _funcs;
        private readonly IList<BlockModelFunctionData> _addedFuncs;
        private bool _executed = false;

        public BlockModelFunctionsAdditionAction(ObservableCollection<BlockModelFunctionData> functions, IList<BlockModelFunctionData> addedFuncs) : base("Add Block Model Function")
        {
            _funcs = functions ?? throw new ArgumentNullException("The block model function set is null");
            _addedFuncs = addedFuncs ?? throw new ArgumentNullException("The added block model functions set is null");
        }

        public override bool Do()
        {
            if (_executed) return false;

            // Undo later removes these entries by matching UUIDs against the set, not by object
            // identity.
            _funcs.AddRange(_addedFuncs);

            _executed = true;

            return true;
        }

        public override bool Undo()
        {
            if (!_executed) return false;

            // If any added function can no longer be found by UUID, Undo reports failure and the
            // action stays executed; functions removed before the missing one stay removed.
            if (!BlockModelFunctionRemovalHelper.RemoveFunctions(_funcs, _addedFuncs)) return false;

            _executed = false;

            return true;
        }
    }

    /// <summary>
    /// Undoable action for removing a function from the block model strength function set of a project
    /// </summary>
    public class BlockModelFunctionsRemovalAction : UndoableAction
    {
        private readonly ObservableCollection<BlockModelFunctionData> _funcs;
        private readonly IList<BlockModelFunctionData> _removedFuncs;
        private bool _executed = false;

        public BlockModelFunctionsRemovalAction(ObservableCollection<BlockModelFunctionData> functions, IList<BlockModelFunctionData> removedFuncs) : base("Remove Block Model Function")
        {
            _funcs = functions ?? throw new ArgumentNullException("The block model function set is null");
            _removedFuncs = removedFuncs ?? throw new ArgumentNullException("The removed block model functions set is null");
        }

        public override bool Do()
        {
            if (_executed) return false;

            // Do fails under the same rule as the helper: a missing UUID stops the loop, earlier
            // removals stay in effect, and the action is not marked executed.
            if (!BlockModelFunctionRemovalHelper.RemoveFunctions(_funcs, _removedFuncs)) return false;

            _executed = true;

            return true;
        }

        public override bool Undo()
        {
            if (!_executed) return false;

            // The removed functions come back through AddRange; their former positions in the
            // collection are not recorded by this action.
            _funcs.AddRange(_removedFuncs);

            _executed = false;

            return true;
        }
    }


    /// <summary>
    /// Helper fucntionality that's common to both removal and undo
    /// </summary>
    static class BlockModelFunctionRemovalHelper
    {
        /// <summary>
        /// Removes each listed function by finding the entry in the set with the same UUID. It
        /// returns true when every one was found, and true at once for an empty list. On the first
        /// UUID with no match it returns false without putting back entries already removed. Single
        /// throws if two entries in the set share one UUID.
        /// </summary>
        public static bool RemoveFunctions(ObservableCollection<BlockModelFunctionData> allFuncs, IList<BlockModelFunctionData> functionsToRemove)
        {
            foreach (var func in functionsToRemove)
            {
                var objToRemove = allFuncs.Where(x => x.UUID == func.UUID);

                if (!objToRemove.Any()) return false;

                allFuncs.Remove(objToRemove.Single());
            }

            return true;
        }
    }


    /// <summary>
    /// View model for one block model function. It holds copies of the function's scalar fields and
    /// references to its block models, and it exposes read-only derived values for display and
    /// search.
    /// </summary>
    public class BlockModelFunctionDataVM : PropertyChangedRaiser, LORRAVIA.IRFCProperty
    {
        /// <summary>
        /// Return a collection of the VMs corresponding to a collection of functions
        /// </summary>
        public static ObservableCollection<BlockModelFunctionDataVM> GetFunctionViewsFromFunctions(
            ObservableCollection<BlockModelFunctionData> functions, BlockModelDataTypeNames n)
        {
            // One view model per function, in the same order, all sharing the given set of data
            // type names.
            ObservableCollection<BlockModelFunctionDataVM> function_vms = new ObservableCollection<BlockModelFunctionDataVM>();
            foreach (BlockModelFunctionData func in functions)
            {
                function_vms.Add(new BlockModelFunctionDataVM(func, n));
            }
            return function_vms;
        }

        /// <summary>
        /// Creates the View Model
        /// </summary>
        public BlockModelFunctionDataVM(BlockModelFunctionData func, BlockModelDataTypeNames n)
        {
            // UUID is copied from the function, so MakeBlockModelFunction later produces a
            // function with the same id.
            if (func == null) throw new ArgumentNullException("Block Model Strength Function must not be null.");
            // The name set must be assigned before BlockModelNew below, because that setter looks
            // up the material data type by a name taken from it.
            _nameSet = n;
            UUID = func.UUID;
            Name = func.Name;
            DefineType = func.DefineType;
            ShowMaterials = func.ShowMaterials;
            // Assigning through the properties, rather than the fields, raises the change
            // notifications and, for BlockModelNew, fills MaterialList.
            this.BlockModel = func.BlockModel;
            this.BlockModelNew = func.BlockModelNew;

            // The list starts empty and is filled only by CreateMaterialDictionary.
            MatDataList = new ObservableCollection<LORRAVIA.MaterialProperty>();
        }
        public BlockModelFunctionDataVM(BlockModelDataTypeNames n)
        {

            // A view model built without a function gets a fresh GUID as its id.
            UUID = System.Guid.NewGuid().ToString();
            MatDataList = new ObservableCollection<MaterialProperty>();
            _nameSet = n;
        }

        // private members of the VM
        private BlockModelDataTypeNames _nameSet;
        private BlockModelNew _blockModelNew;
        private BlockModelWithMaterial _blockModel;
        private bool _showMaterials = true;
        /// <summary>
        /// These points are cached and reused; each getter below overwrites the coordinates and
        /// returns the same instance, so a caller holding a returned point sees it change on the
        /// next read.
        /// </summary>
        private Point3D _min_corner = new Point3D();
        private readonly Point3D _max_corner = new Point3D();
        private readonly Point3D _min_centroid = new Point3D();
        private readonly Point3D _max_centroid = new Point3D();
        private ObservableCollection<MaterialProperty> _matDataList;
        private string _name;

        /// <summary>
        /// The id that the VM is associated with
        /// </summary>
        public string UUID { get; private set; }

        /// <summary>
        /// Name of the block model 
        /// </summary>
        [DisplayName("Block Model")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Block Model", "Name")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // string.Equals here is ordinal and accepts nulls, so a notification carrying the
                // old and new values is raised only on a real change.
                if (!string.Equals(_name, value))
                {
                    // changing names isn't done through the VM, so we don't need to support this riggedly
                    var old = _name;
                    _name = value;
                    RaisePropertyChanged("Name", old, value);
                }
            }
        }

        /// <summary>
        /// Whether we can define the block material discretely
        /// </summary>
        public BlockModelFunctionData.BlockModelDefineType DefineType { get; set; }

        /// <summary>
        /// Whether the material list should be shown
        /// </summary>
        [DisplayName("Material List")]
        [ShowHideProperty]
        [DisplayProperty("Material List", "ShowMaterials")]
        public bool ShowMaterials
        {
            get
            {
                return _showMaterials;
            }
            set
            {
                // A notification is raised on every set, even when the value is unchanged.
                _showMaterials = value;
                RaisePropertyChanged("ShowMaterials");
            }
        }


        /// <summary>
        /// Get the block model parameters for our block model strength function - which are the Block Model's parameters, if we have that
        /// </summary>
        public BlockModelParameters Parameters { get { return (BlockModel as BlockModel<MaterialBlock>)?.Parameters as BlockModelParameters; } }

        /// <summary>
        /// Get the Block Model New
        /// </summary>
        public BlockModelNew BlockModelNew
        {
            get
            {
                return _blockModelNew;
            }
            set
            {
                // The material list is refreshed before notifications are raised, so NumMaterials
                // already reports the new model's count when listeners read it.
                _blockModelNew = value;
                UpdateMaterialList();
                RaiseAllPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Get the Block Model
        /// </summary>
        public BlockModelWithMaterial BlockModel
        {
            get
            {
                return _blockModel;
            }
            set
            {
                _blockModel = value;
                RaiseAllPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Update the material list, which is directly from the block model
        /// </summary>
        void UpdateMaterialList()
        {
            // MaterialList is replaced only when the model has the material data type; with a null
            // model or no such type, the previous list stays as it was.
            var mats = _blockModelNew?.TryGetExactDataType<MaterialExample>(_nameSet.Material)?.GetAllValueOptions();
            if (mats != null) MaterialList = new ObservableCollection<string>(mats);
        }

        /// <summary>
        /// List of materials
        /// </summary>
        public ObservableCollection<string> MaterialList { get; private set; }

        /// <summary>
        /// Holds the material property records matched to the names in MaterialList; see
        /// CreateMaterialDictionary.
        /// </summary>
        public ObservableCollection<MaterialProperty> MatDataList
        {
            get { return _matDataList; }
            set
            {
                _matDataList = value;
                this.RaisePropertyChanged("MatDataList");
            }
        }

        // for adapting to new block model system:

        // should be true if any model with blocks is loaded
        public bool ContainsBlocks => _blockModelNew?.IndicesInQuery()?.Any() ?? false;

        // all these can be used because they have the same interface in BlockModelNew and BlockModel
        [BlockModelParameter]
        [DisplayName("Number of Materials")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Number of Materials", "NumMaterials")]
        public int NumMaterials { get
            {
                // Counts the material value options in the new block model, or 0 before any list
                // has been read.
                return MaterialList?.Count ?? 0;
            } }

        /// <summary>
        /// Counts the indices returned by the model's query, or 0 when there is no model.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Number of Blocks")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Number of Blocks", "NumBlocks")]
        public int NumBlocks { get { return _blockModelNew?.IndicesInQuery()?.Count() ?? 0; } }

        /// <summary>
        /// Converts the stored radians to degrees, e.g. π/2 gives 90; with no model, or coordinates
        /// of another type, it is 0.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Rotation")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Rotation", "Rotation")]
        public double Rotation { get { return ((_blockModelNew?.Coordinates as BlockModelCoordinateSystem)?.RadiansAroundVerticalWhenLookingDown ?? 0) * 180.0 / Math.PI; } }


        /// <summary>
        /// Each size is 0 when there is no model or its coordinates are not a
        /// BlockModelCoordinateSystem.
        /// </summary>
        [BlockModelParameter]
        public double BlockSizeX { get { return (_blockModelNew?.Coordinates as BlockModelCoordinateSystem)?.XSize ?? 0; } }
        [BlockModelParameter]
        public double BlockSizeY { get { return (_blockModelNew?.Coordinates as BlockModelCoordinateSystem)?.YSize ?? 0; } }
        [BlockModelParameter]
        public double BlockSizeZ { get { return (_blockModelNew?.Coordinates as BlockModelCoordinateSystem)?.ZSize ?? 0; } }
        /// <summary>
        /// Shows each size with one decimal, e.g. sizes 2.5, 10 and 4.04 display as "2.5, 10.0,
        /// 4.0".
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Block Dimensions (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Block Dimensions (X, Y, Z)", "UnitDimensions")]
        public string UnitDimensions { get { return string.Format("{0:F1}, {1:F1}, {2:F1}", BlockSizeX, BlockSizeY, BlockSizeZ); } }
        /// <summary>
        /// Joins the three block counts below, e.g. "20, 20, 10".
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Size in Blocks (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Size in Blocks (X, Y, Z)", "NumBlocksDimensions")]
        public string NumBlocksDimensions { get { return string.Format("{0}, {1}, {2}", NumBlocksX, NumBlocksY, NumBlocksZ); } }
        /// <summary>
        /// Each count is the difference between the max and min bounding index on that axis, e.g.
        /// min (0,0,0) and max (20,20,10) give 20 here; when there is no model the pattern does not
        /// match and 0 is returned.
        /// </summary>
        [BlockModelParameter]
        public int NumBlocksX { get { return _blockModelNew?.GetBoundingMinMax() is var (min, max) ? max.Item1 - min.Item1 : 0; } }
        [BlockModelParameter]
        public int NumBlocksY { get { return _blockModelNew?.GetBoundingMinMax() is var (min, max) ? max.Item2 - min.Item2 : 0; } }
        [BlockModelParameter]
        public int NumBlocksZ { get { return _blockModelNew?.GetBoundingMinMax() is var (min, max) ? max.Item3 - min.Item3 : 0; } }

        /// <summary>
        /// The g6 format keeps six significant digits, so 1234567.8 is shown as 1.23457E+06.
        /// </summary>
        [DisplayName("Min Corner (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Min Corner (X, Y, Z)", "MinCornerDisplay")]
        public string MinCornerDisplay { get { return string.Format("({0:g6},{1:g6},{2:g6})", MinCorner.X, MinCorner.Y, MinCorner.Z); } }
        /// <summary>
        /// The corner and centroid points come from the older BlockModel's parameters, not from
        /// BlockModelNew; without such parameters every coordinate reads as 0.
        /// </summary>
        [BlockModelParameter]
        public Point3D MinCorner
        {
            get
            {
                _min_corner.X = (Parameters != null ? Parameters.MinCornerX : 0);
                _min_corner.Y = (Parameters != null ? Parameters.MinCornerY : 0);
                _min_corner.Z = (Parameters != null ? Parameters.MinCornerZ : 0);
                return _min_corner;
            }
        }

        [DisplayName("Max Corner (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Max Corner (X, Y, Z)", "MaxCornerDisplay")]
        public string MaxCornerDisplay { get { return string.Format("({0:g6},{1:g6},{2:g6})", MaxCorner.X, MaxCorner.Y, MaxCorner.Z); } }
        [BlockModelParameter]
        public Point3D MaxCorner
        {
            get
            {
                _max_corner.X = (Parameters != null ? Parameters.MaxCornerX : 0);
                _max_corner.Y = (Parameters != null ? Parameters.MaxCornerY : 0);
                _max_corner.Z = (Parameters != null ? Parameters.MaxCornerZ : 0);
                return _max_corner;
            }
        }
        [DisplayName("Min Centroid (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Min Centroid (X, Y, Z)", "MinCentroidDisplay")]
        public string MinCentroidDisplay { get { return string.Format("({0:g6},{1:g6},{2:g6})", MinCentroid.X, MinCentroid.Y, MinCentroid.Z); } }
        [BlockModelParameter]
        public Point3D MinCentroid
        {
            get
            {
                _min_centroid.X = (Parameters != null ? Parameters.MinCentroidX : 0);
                _min_centroid.Y = (Parameters != null ? Parameters.MinCentroidY : 0);
                _min_centroid.Z = (Parameters != null ? Parameters.MinCentroidZ : 0);
                return _min_centroid;
            }
        }

        [DisplayName("Max Centroid (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [System.ComponentModel.ReadOnly(true)]
        [DisplayProperty("Max Centroid (X, Y, Z)", "MaxCentroidDisplay")]
        public string MaxCentroidDisplay { get { return string.Format("({0:g6},{1:g6},{2:g6})", MaxCentroid.X, MaxCentroid.Y, MaxCentroid.Z); } }
        [BlockModelParameter]
        public Point3D MaxCentroid
        {
            get
            {
                _max_centroid.X = (Parameters != null ? Parameters.MaxCentroidX : 0);
                _max_centroid.Y = (Parameters != null ? Parameters.MaxCentroidY : 0);
                _max_centroid.Z = (Parameters != null ? Parameters.MaxCentroidZ : 0);
                return _max_centroid;
            }
        }

        /// <summary>
        /// Generate a property tree of this VM
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Node names added here are property names of this view model, which the tree resolves
            // to the displayed values.
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name");
            int info = tree.AddNodeToRoot("Block Information");
            tree.AddNodeAsChild(info, "NumBlocks");
            tree.AddNodeAsChild(info, "Rotation");
            tree.AddNodeAsChild(info, "UnitDimensions");
            tree.AddNodeAsChild(info, "NumBlocksDimensions");
            tree.AddNodeAsChild(info, "NumMaterials");
            // Material nodes are added only when a material list exists, and one subtree per
            // material only while ShowMaterials is true.
            if (MatDataList != null)
            {
                tree.AddNodeAsChild(info, "ShowMaterials");
                if (ShowMaterials)
                {
                    foreach (MaterialProperty mp in MatDataList)
                    {
                        BlockModelMaterial bmm = new BlockModelMaterial(mp);
                        tree.AddSubTreeAsChild(info, bmm.buildTree(proj));
                    }
                }
            }
            // Adds one child per data type of the new model that carries statistics; the material
            // type is skipped because materials are listed above.
            foreach (var d_type in _blockModelNew?.GetAllDataTypes() ?? Enumerable.Empty<BlockModelDataType>())
            {
                if (d_type is MaterialExample) continue;
                if (d_type is not StatsHavingBlockModelDataTypeTest d_type_2) continue;

                int child_id = tree.AddNodeAsChild(info, d_type_2.DataName.Name);
                var node = new BlockModelDimensionRFCProp(d_type_2);
                tree.AddSubTreeAsChild(child_id, node.buildTree(proj));
            }
            return tree;
        }

        /// <summary>
        /// Create a material dictionary based on the material property data retrieved earlier
        /// </summary>
        public void CreateMaterialDictionary(List<MaterialProperty> materials)
        {
            // The list is rebuilt in MaterialList order; a material name with no matching record
            // is skipped, not added empty.
            _matDataList?.Clear();
            if (MaterialList == null) return;
            foreach (string name in MaterialList)
            {
                // Find returns the first record whose ID equals the material name, so duplicate
                // IDs after the first are ignored.
                MaterialProperty found = materials.Find(val => val.ID == name);
                if (found != null)
                {
                    _matDataList.Add(found);
                }
            }

            RaisePropertyChanged("MatDataList");
        }

        /// <summary>
        /// Create the data function representing this block model.
        /// </summary>
        public BlockModelFunctionData MakeBlockModelFunction()
        {
            // The new function keeps this view model's UUID, so it matches the function the view
            // model was built from, or the GUID made for a new one.
            var func = BlockModelFunctionData.MakeBlockModelFunctionWithID(UUID, _nameSet);
            func.Name = Name;
            func.BlockModel = this.BlockModel;
            func.BlockModelNew = this.BlockModelNew;
            func.DefineType = DefineType;
            func.ShowMaterials = ShowMaterials;
            // The function receives a new List built from the current material records.
            func.CreateMaterialDictionary(MatDataList.ToList());
            return func;
        }

        /// <summary>
        /// Raises a change notification for each property name of BlockModelFunctionData that
        /// carries BlockModelParameterAttribute.
        /// </summary>
        private void RaiseAllPropertyChangedEvents()
        {
            foreach (var prop in typeof(BlockModelFunctionData).GetProperties().Where(prop => System.Attribute.IsDefined(prop, typeof(BlockModelParameterAttribute))))
            {
                RaisePropertyChanged(prop.Name);
            }
        }
    }
}
