/*
 * Holds one block model as an entry of the function library and derives read-only summary values
 * from the attached block model objects for display and search. Setting BlockModel or
 * BlockModelNew raises change notifications for the derived values, and setting BlockModelNew also
 * rebuilds the material name list. CreateMaterialDictionary matches those names against material
 * properties, and buildTree turns everything into a property tree. That tree delegates to
 * BlockModelMaterial for each material and to BlockModelDimensionRFCProp for each statistics data
 * type. Only UUID and Name are serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using LORRAVIA;
using LORRAVIA.IO.CSV;
using devDept.Geometry;

namespace BlockModel
{
    /// <summary>
    /// This is the main implementation of a block model in RS3. It is a a function
    /// data in the sense that it is in the strength function library. Because of that,
    /// it must be serializable like the rest of the function datas in the library.
    /// This also means that it must be CSV exportable, that's why the IExportableClass
    /// interface is inherited too.
    /// </summary>
    public class BlockModelFunctionData : FunctionData, ISerialHierarchicalConvertible, IRFCProperty, IExportableClass, IImportableProperty
    {
        /// <summary>
        /// Gives every new instance a fresh GUID string as its UUID, so two functions with the same
        /// name still differ.
        /// </summary>
        public BlockModelFunctionData(BlockModelDataTypeNames n) : this(Guid.NewGuid().ToString(), n) { }

        /// <summary>
        /// These four points are reused by the corner and centroid getters, which overwrite their
        /// coordinates on each read; a caller keeping a returned point sees it change on the next
        /// read.
        /// </summary>
        private Point3D _min_corner = new Point3D();
        private Point3D _max_corner = new Point3D();
        private Point3D _min_centroid = new Point3D();
        private Point3D _max_centroid = new Point3D();
        private string _name;
        private bool _showMaterials = true;
        private BlockModelWithMaterial _block_model;
        private BlockModelNew _blockModelNew;
        private ObservableCollection<MaterialProperty> _matDataList;
        private HashSet<string> _materials_from_data_points;


        /// <summary>
        /// The ID is a unique identifier for each strength function. The name can be the
        /// same, so the ID is what matters.
        /// </summary>
        /// <param name="ID"></param>
        private BlockModelFunctionData(string ID, BlockModelDataTypeNames n)
        {
            // MatDataList starts empty rather than null, while MaterialList stays null until
            // UpdateMaterialList finds material values.
            UUID = ID;
            MatDataList = new ObservableCollection<MaterialProperty>();
            NameSet = n;
        }

        // Copy constructor
        public BlockModelFunctionData(BlockModelFunctionData other) : this(other.NameSet) => copyProperties(other);

        /// <summary>
        /// In this class the choice is only stored, notified and copied; each attribute pairs a
        /// choice with a description and a short file label.
        /// </summary>
        public enum BlockModelDefineType
        {
            [DescriptionWithFileLabel("Block size, size in blocks, min. corner", "Size_Corner")]
            SIZE_CORNER,
            [DescriptionWithFileLabel("Block size, size in blocks, min. centroid", "Size_Centroid")]
            SIZE_CENTROID,
            [DescriptionWithFileLabel("Block size, min. corner, max. corner", "Corners")]
            CORNERS,
            [DescriptionWithFileLabel("Block size, min. centroid, max. centroid", "Centroids")]
            CENTROIDS
        }

        /// <summary>
        /// This is the static factory method for this class. This function
        /// can be called when importing and when making a new strength function.
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static BlockModelFunctionData MakeBlockModelFunctionWithID(string ID, BlockModelDataTypeNames n)
        {
            // Rejects null or empty IDs with ArgumentException; the private constructor itself
            // accepts any string.
            if (string.IsNullOrEmpty(ID))
            {
                throw new ArgumentException("Block Model Strength Function cannot be null or empty.");
            }
            return new BlockModelFunctionData(ID, n);
        }

        public BlockModelDataTypeNames NameSet { get; }

        //Display
        /// <summary>
        /// The name of this block model function
        /// </summary>
        [DisplayName("Block Model")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Block Model", "Name")]
        public string Name
        {
            get
            {
                // Falls back to "Block Model" and stores it, so after the first read the setter
                // compares against that default; before any read the field is still null.
                if (_name == null)
                {
                    _name = "Block Model";
                }

                return _name;
            }
            set
            {
                // Raises a notification only on a real change, carrying the previous value.
                if (!string.Equals(_name, value))
                {
                    string old = _name;
                    _name = value;
                    RaisePropertyChanged(nameof(Name), old, value);
                }
            }
        }

        public BlockModelWithMaterial BlockModel
        {
            get
            {
                return _block_model;
            }
            set
            {
                _block_model = value;
                // Replacing the model changes every derived parameter at once, so all
                // parameter-marked properties are notified before BlockModel itself.
                RaiseAllPropertyChangedEvents();
                RaisePropertyChanged(nameof(BlockModel));
            }
        }

        public BlockModelNew BlockModelNew
        {
            get
            {
                return _blockModelNew;
            }
            set
            {
                _blockModelNew = value;
                // Assigning null clears the field but skips the material refresh and
                // notifications, so MaterialList and listeners keep the previous model's values.
                if (_blockModelNew == null)
                    return;
                UpdateMaterialList();
                RaiseAllPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Null when no BlockModel is set or its parameters are some other type; the corner and
        /// centroid getters then report zeros.
        /// </summary>
        public BlockModelParameters Parameters => BlockModel?.Parameters as BlockModelParameters;

        public HashSet<string> MaterialsFromDataPoints
        {
            get
            {
                // Built lazily from MaterialList on first use; stays null while MaterialList is
                // null, and UpdateMaterialList replaces it.
                if (_materials_from_data_points == null && MaterialList != null)
                    _materials_from_data_points = new HashSet<string>(MaterialList);
                return _materials_from_data_points;
            }
        }

        public ObservableCollection<string> MaterialList { get; private set; }

        /// <summary>
        /// Should only change source of material names from BlockModel instance
        /// </summary>
        public void UpdateMaterialList()
        {
            // Requires BlockModelNew to be non-null, since get_mat_uids dereferences it; the
            // setter calls this only after that check. If the model has no material data type,
            // both lists are left unchanged.
            var mats = get_mat_uids();

            if (mats != null)
            {
                // Both collections are replaced with new instances rather than cleared, so code
                // holding the old instances still sees the old names.
                MaterialList = new ObservableCollection<string>(mats);
                _materials_from_data_points = new HashSet<string>(mats);
                RaisePropertyChanged(nameof(MaterialsFromDataPoints));
            }               
        }

        public ObservableCollection<MaterialProperty> MatDataList
        {
            get
            {
                return _matDataList;
            }
            set
            {
                _matDataList = value;
                RaisePropertyChanged(nameof(MatDataList));
            }
        }

        // Block Model Parameters

        [BlockModelParameter]
        [DisplayName("Number of Materials")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Number of Materials", "NumMaterials")]
        public int NumMaterials
        {
            get
            {
                if (MaterialList == null)
                    return 0;
                return MaterialList.Count;
            }
        }

        /// <summary>
        /// Counts the indices in the model's current query, enumerating them on each read; zero
        /// without a model.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Number of Blocks")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Number of Blocks", "NumBlocks")]
        public int NumBlocks => BlockModelNew?.IndicesInQuery()?.Count() ?? 0;

        /// <summary>
        /// Converts the coordinate system's radians to degrees by multiplying by 180/π, e.g. π/2
        /// radians reads as 90. Zero when there is no model or its coordinates are another type.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Rotation")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Rotation", "Rotation")]
        public double Rotation => ((BlockModelNew?.Coordinates as BlockModelCoordinateSystem)?.RadiansAroundVerticalWhenLookingDown ?? 0) * 57.29577951308232;

        /// <summary>
        /// Block sizes are zero when the model is missing or its coordinates are not a
        /// BlockModelCoordinateSystem.
        /// </summary>
        [BlockModelParameter]
        public double BlockSizeX => (BlockModelNew?.Coordinates as BlockModelCoordinateSystem)?.XSize ?? 0;

        [BlockModelParameter]
        public double BlockSizeY => (BlockModelNew?.Coordinates as BlockModelCoordinateSystem)?.YSize ?? 0;

        [BlockModelParameter]
        public double BlockSizeZ => (BlockModelNew?.Coordinates as BlockModelCoordinateSystem)?.ZSize ?? 0;

        /// <summary>
        /// One decimal each, e.g. sizes 10, 2.5 and 5 read "10.0, 2.5, 5.0".
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Block Dimensions (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Block Dimensions (X, Y, Z)", "UnitDimensions")]
        public string UnitDimensions => $"{BlockSizeX:F1}, {BlockSizeY:F1}, {BlockSizeZ:F1}";

        /// <summary>
        /// Reads the three count properties, each of which asks the model for its bounding indices
        /// again.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Size in Blocks (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Size in Blocks (X, Y, Z)", "NumBlocksDimensions")]
        public string NumBlocksDimensions => $"{NumBlocksX}, {NumBlocksY}, {NumBlocksZ}";

        [BlockModelParameter]
        public int NumBlocksX
        {
            get
            {
                if (BlockModelNew != null)
                {
                    var minmax = BlockModelNew.GetBoundingMinMax();
                    var min_corner = minmax.Item1;
                    // Inclusive span of indices along the first axis: min index 2 and max 5 give 5
                    // - 2 + 1 = 4 blocks.
                    return minmax.Item2.Item1 - min_corner.Item1 + 1;
                }
                return 0;
            }
        }

        [BlockModelParameter]
        public int NumBlocksY
        {
            get
            {
                if (BlockModelNew != null)
                {
                    var minmax = BlockModelNew.GetBoundingMinMax();
                    var min_corner = minmax.Item1;
                    // Same inclusive count along the second index axis; zero without a model.
                    return minmax.Item2.Item2 - min_corner.Item2 + 1;
                }
                return 0;
            }
        }

        [BlockModelParameter]
        public int NumBlocksZ
        {
            get
            {
                if (BlockModelNew != null)
                {
                    var minmax = BlockModelNew.GetBoundingMinMax();
                    var min_corner = minmax.Item1;
                    return minmax.Item2.Item3 - min_corner.Item3 + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// The g6 format keeps six significant digits, so 123456.78 shows as 123457; the same
        /// format is used by the other three point displays.
        /// </summary>
        [DisplayName("Min Corner (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Min Corner (X, Y, Z)", "MinCornerDisplay")]
        public string MinCornerDisplay => $"({MinCorner.X:g6},{MinCorner.Y:g6},{MinCorner.Z:g6})";

        [BlockModelParameter]
        public Point3D MinCorner
        {
            get
            {
                // Coordinates fall back to 0 when Parameters is null, so a function without
                // parameters reports the origin.
                _min_corner.X = (Parameters != null) ? Parameters.MinCornerX : 0;
                _min_corner.Y = (Parameters != null) ? Parameters.MinCornerY : 0;
                _min_corner.Z = (Parameters != null) ? Parameters.MinCornerZ : 0;
                return _min_corner;
            }
        }

        [DisplayName("Max Corner (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Max Corner (X, Y, Z)", "MaxCornerDisplay")]
        public string MaxCornerDisplay => $"({MaxCorner.X:g6},{MaxCorner.Y:g6},{MaxCorner.Z:g6})";

        [BlockModelParameter]
        public Point3D MaxCorner
        {
            get
            {
                _max_corner.X = (Parameters != null) ? Parameters.MaxCornerX : 0;
                _max_corner.Y = (Parameters != null) ? Parameters.MaxCornerY : 0;
                _max_corner.Z = (Parameters != null) ? Parameters.MaxCornerZ : 0;
                return _max_corner;
            }
        }

        [DisplayName("Min Centroid (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Min Centroid (X, Y, Z)", "MinCentroidDisplay")]
        public string MinCentroidDisplay => $"({MinCentroid.X:g6},{MinCentroid.Y:g6},{MinCentroid.Z:g6})";

        [BlockModelParameter]
        public Point3D MinCentroid
        {
            get
            {
                _min_centroid.X = (Parameters != null) ? Parameters.MinCentroidX : 0;
                _min_centroid.Y = (Parameters != null) ? Parameters.MinCentroidY : 0;
                _min_centroid.Z = (Parameters != null) ? Parameters.MinCentroidZ : 0;
                return _min_centroid;
            }
        }

        [DisplayName("Max Centroid (X, Y, Z)")]
        [SearchableProperty(true, true)]
        [ReadOnly(true)]
        [DisplayProperty("Max Centroid (X, Y, Z)", "MaxCentroidDisplay")]
        public string MaxCentroidDisplay => $"({MaxCentroid.X:g6},{MaxCentroid.Y:g6},{MaxCentroid.Z:g6})";

        [BlockModelParameter]
        public Point3D MaxCentroid
        {
            get
            {
                _max_centroid.X = (Parameters != null) ? Parameters.MaxCentroidX : 0;
                _max_centroid.Y = (Parameters != null) ? Parameters.MaxCentroidY : 0;
                _max_centroid.Z = (Parameters != null) ? Parameters.MaxCentroidZ : 0;
                return _max_centroid;
            }
        }

        //Material List
        /// <summary>
        /// Boolean flag to select whether or not to display material database info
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
                _showMaterials = value;
                RaisePropertyChanged(nameof(ShowMaterials));
            }
        }

        private BlockModelDefineType _defineType;
        public BlockModelDefineType DefineType
        {
            get { return _defineType; }
            set
            {
                _defineType = value;
                RaisePropertyChanged(nameof(DefineType));
            }
        }

        /// <summary>
        /// True once the current query yields any index; it stops at the first one rather than
        /// counting them all.
        /// </summary>
        public bool ContainsBlocks => BlockModelNew?.IndicesInQuery()?.Any() ?? false;

        public string DisplayNameOfType { get { return "Block Model Function"; } }

        /// <summary>
        /// Looks up the material data type under the name set's material name and returns its value
        /// options, or null when that data type is absent.
        /// </summary>
        private IEnumerable<string> get_mat_uids() => _blockModelNew.TryGetExactDataType<MaterialExample>(NameSet.Material)?.GetAllValueOptions();

        public void CreateMaterialDictionary(List<MaterialProperty> mat_list)
        {
            // Rebuilds from scratch in MaterialList order, dropping names without a matching ID in
            // mat_list; e.g. names A, B, C with only A and C found give [A, C]. The field is set
            // directly, so one notification is raised at the end.
            _matDataList = new ObservableCollection<MaterialProperty>();
            if (MaterialList != null)
            {
                foreach (string name in MaterialList)
                {
                    // mat_list must be non-null whenever MaterialList is set; if IDs repeat, the
                    // first match wins.
                    MaterialProperty mat = mat_list.Find(val => val.ID == name);
                    if (mat != null)
                    {
                        _matDataList.Add(mat);
                    }
                }
            }
            RaisePropertyChanged(nameof(MatDataList));
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree ret = new RFCPropertyTree(this);

            // With a null project the tree is only its root, and none of the nodes below are
            // added.
            if (proj != null)
            {
                // All later nodes hang under this one root node, and its returned index is reused
                // as their parent.
                int root_block_info = ret.AddNodeToRoot("Block Information");
                ret.AddNodeAsChild(root_block_info, "NumBlocks");
                ret.AddNodeAsChild(root_block_info, "Rotation");
                ret.AddNodeAsChild(root_block_info, "UnitDimensions");
                ret.AddNodeAsChild(root_block_info, "NumBlocksDimensions");
                ret.AddNodeAsChild(root_block_info, "NumMaterials");
                // The ShowMaterials toggle appears only when a material property list exists, and
                // material subtrees are added only while the toggle is on.
                if (MatDataList != null)
                {
                    ret.AddNodeAsChild(root_block_info, "ShowMaterials", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
                    if (ShowMaterials)
                    {
                        foreach (MaterialProperty mat in MatDataList)
                        {
                            BlockModelMaterial bmat = new BlockModelMaterial(mat);
                            ret.AddSubTreeAsChild(root_block_info, bmat.buildTree(proj));
                        }
                    }

                }

                var datatypes = BlockModelNew?.GetAllDataTypes() ?? Enumerable.Empty<BlockModelDataType>();
                foreach (var dtype in datatypes)
                {
                    // Material data is left out of this loop. Of the remaining data types, only
                    // statistics-bearing ones get a node named after their data name, with mean,
                    // min and max beneath it; other types add nothing.
                    if (dtype is MaterialExample) continue;

                    if (dtype is StatsHavingBlockModelDataTypeTest test)
                    {
                        int root_snowdata = ret.AddNodeAsChild(root_block_info, test.DataName.Name, new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
                        BlockModelDimensionRFCProp dim_stats = new BlockModelDimensionRFCProp(test);
                        ret.AddSubTreeAsChild(root_snowdata, dim_stats.buildTree(proj));
                    }
                }
            }

            return ret;
        }

        public void RaiseAllPropertyChangedEvents()
        {
            // Finds properties by reflection on this exact type and raises a change for each one
            // carrying BlockModelParameter. Adding that attribute to a new property is therefore
            // enough to have it refreshed; the display strings lack it and are not notified.
            foreach (var prop in typeof(BlockModelFunctionData).GetProperties().Where(prop => prop.IsDefined(typeof(BlockModelParameterAttribute))))
                RaisePropertyChanged(prop.Name);
        }

        public override FunctionData clone()
        {
            // The copy constructor first makes a fresh GUID through the name-set constructor, then
            // copyProperties overwrites it with this UUID, so the clone shares its identity. Block
            // model objects are not carried over.
            return new BlockModelFunctionData(this);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            // Other function types are ignored, and this instance stays unchanged.
            if (to_copy is BlockModelFunctionData other)
            {
                //Set IDs
                UUID = to_copy.UUID;
                // Goes through the setters, so Name notifies only if it differs while DefineType
                // always notifies.
                Name = to_copy.Name;
                DefineType = other.DefineType;
            }
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null) return null;

            // UUID is written before Name, and fromSerialObject reads them in that same order;
            // changing one side alone breaks loading.
            shObject.Write(UUID);
            shObject.Write(Name);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A null element leaves the current UUID and Name untouched.
            if (shObject == null) return;
            UUID = shObject.ReadString();
            Name = shObject.ReadString();
        }

        public static BlockModelCoordinateSystemWithOffset BuildCoords(BlockModelParameters _parameters)
        {
            // Builds a system without offset from the rotation and the minimum block sizes, finds
            // the block holding the minimum centroid, and takes that block's centroid position.
            var coords = new BlockModelCoordinateSystem(_parameters.RotationInXY, (_parameters.MinBlockSizeI, _parameters.MinBlockSizeJ, _parameters.MinBlockSizeK));
            var my_i_j = coords.WorldToIndex(_parameters.MinCentroid);
            var coord_at_world_min = coords.IndexToWorldPosition(my_i_j, NamedBlockPositions.Centeroid);
            // Each axis of the offset is the grid centroid minus the requested centroid; e.g. a
            // grid centroid x of 5 against a requested 3 gives 2. The returned system uses the
            // same rotation and sizes plus this offset.
            var offset = (coord_at_world_min.X - _parameters.MinCentroid.x, coord_at_world_min.Y - _parameters.MinCentroid.y, coord_at_world_min.Z - _parameters.MinCentroid.z);
            return new BlockModelCoordinateSystemWithOffset(_parameters.RotationInXY, (_parameters.MinBlockSizeI, _parameters.MinBlockSizeJ, _parameters.MinBlockSizeK), offset);
        }

        public string GetExportFileName() => "Block Model";

        public void WriteCSVString(StreamWriter sw)
        {
            Dictionary<string, string> mat_map = new Dictionary<string, string>();
            // MatDataList must not be null here, since its count is read directly.
            for (int i = 0; i < MatDataList.Count; i++)
            {
                mat_map[MatDataList[i].ID] = MatDataList[i].Name;
            }
            // The parameter block is written only when Parameters exist; the column header row is
            // always written, and this method writes no block rows after it.
            if (Parameters != null)
                sw.Write(Parameters.CreateCSVString());
            sw.WriteLine("x,y,z,dx,dy,dz,material");
        }

        /// <summary>
        /// Returns an empty string, so this method supplies no header line.
        /// </summary>
        public string GetHeaders() => "";
    }
}
