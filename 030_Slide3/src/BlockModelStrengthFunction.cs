using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.IO;

using BlockModel;
using LORRAVIA;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// Class containing the Block Model
    /// Inherits <see cref="FunctionData"/>
    /// </summary>
    public class BlockModelStrengthFunction : FunctionData, ISerialHierarchicalConvertible, IRFCProperty, IExportableClass, IImportableProperty
    {
        /// <summary>
        /// The file label of each value is what gets written to and read from project files, so
        /// renaming a label breaks files that are already saved.
        /// </summary>
        public enum BlockModelDefineType
        {
            [DescriptionWithFileLabel("Block Size, Size in Blocks, Minimum Corner", "Size_Corner")]
            SIZE_CORNER,

            [DescriptionWithFileLabel("Block Size, Size in Blocks, Minimum Centroid", "Size_Centroid")]
            SIZE_CENTROID,

            [DescriptionWithFileLabel("Block Size, Minimum Corner, Maximum Corner", "Corners")]
            CORNERS,

            [DescriptionWithFileLabel("Block Size, Minimum Centroid, Maximum Centroid", "Centroids")]
            CENTROIDS
        };

        private string _name;
        
        /// <summary>
        /// The data contained in the Block Model. It is of type BlockModelWithMaterial, as this is the format that Geomorph reads in
        /// </summary>
        private BlockModelWithMaterial _block_model;

        /// <summary>
        /// Filled from MaterialList the first time it is read and never rebuilt afterwards, so it
        /// keeps the first material set even after UpdateMaterialList runs.
        /// </summary>
        private HashSet<string> _materials_from_data_points;
        /// <summary>
        /// Lsit of all unique material UIDs in the Block Model
        /// </summary>
        public HashSet<string> MaterialsFromDataPoints
        {
            get
            {
                if (_materials_from_data_points == null && MaterialList != null)
                {
                    _materials_from_data_points = new HashSet<string>(MaterialList);
                }

                return _materials_from_data_points;
            }
        }

        /// <summary>
        /// List of all unique material UIDs in the Block Model
        /// </summary>
        public ObservableCollection<string> MaterialList { get; private set; }

        /// <summary>
        /// Updates the list of materials. This needs to be called after manually changing the data in the Block Model
        /// </summary>
        public void UpdateMaterialList()
        {
            // A null result means there is no block model or block list; in that case the previous
            // MaterialList is left as it is.
            IEnumerable<string> mat_uids = get_mat_uids();

            if (mat_uids != null)
            {
                MaterialList = new ObservableCollection<string>(mat_uids);
            }
        }

        private ObservableCollection<MaterialData> _matDataList;
        /// <summary>
        /// List of (unique) MaterialData properties whose uids are in MaterialList, used for creating an editable grid control for the UI
        /// </summary>
        public ObservableCollection<MaterialData> MatDataList
        {
            get { return _matDataList; }
            set
            {
                _matDataList = value;
                RaisePropertyChanged("MatDataList");
            }

        }

        /// <summary>
        /// Number of unique materials in the Block Model. This is the length of the Material List.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Number of Materials")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Number of Materials", "NumMaterials")]
        public int NumMaterials
        {
            get
            {
                if (this.MaterialList == null)
                {
                    return 0;
                }

                return MaterialList.Count;
            }
        }

        #region geometric parameters of block model

        /// <summary>
        /// Number of total blocks in this Block Model
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Number of Blocks")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Number of Blocks", "NumBlocks")]
        public int NumBlocks
        {
            get
            {
                if (this.BlockModel?.Blocks == null)
                {
                    return 0;
                }

                return BlockModel.Blocks.Count;
            } 
        }

        /// <summary>
        /// Rotation of Block Model about the Z axis.
        /// Units are Degrees.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Rotation")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Rotation", "Rotation")]
        public double Rotation
        {
            get
            {
                if (Parameters == null)
                {
                    return 0.0;
                }

                // Converts radians to degrees, for example 0.5236 rad gives about 30.0.
                return Parameters.RotationInXY * (180 / Math.PI);
            }
        }

        /// <summary>
        /// Block size in the X direction. Note that this block size may however be different from the other dimensions.
        /// </summary>
        [BlockModelParameter]
        public double BlockSizeX
        {
            get
            {
                if (Parameters == null)
                {
                    return 0.0;
                }

                return Parameters.MinBlockSizeI;
            }
        }

        /// <summary>
        /// Block size in the Y direction. Note that this block size may however be different from the other dimensions.
        /// </summary>
        [BlockModelParameter]
        public double BlockSizeY      
        {
            get
            {
                if (Parameters == null)
                {
                    return 0.0;
                }

                return Parameters.MinBlockSizeJ;
            }
        }

        /// <summary>
        /// Block size in the Z direction. Note that this block size may however be different from the other dimensions.
        /// </summary>
        [BlockModelParameter]
        public double BlockSizeZ
        {
            get
            {
                if (Parameters == null)
                {
                    return 0.0;
                }

                return Parameters.MinBlockSizeK;
            }
        }

        /// <summary>
        /// Block dimensions (X, Y, and Z). Note that these block dimensions may differ from each other.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Block Dimensions (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Block Dimensions (X, Y, Z)", "UnitDimensions")]
        public string UnitDimensions
        {
            get
            {
                // Each size is shown with one decimal place, for example 2.5, 2.5, 1.0.
                return $"{BlockSizeX:F1}, {BlockSizeY:F1}, {BlockSizeZ:F1}";
            }
        }

        /// <summary>
        /// Number of blocks in each dimension (X, Y, Z) of the Block Model.
        /// </summary>
        [BlockModelParameter]
        [DisplayName("Size in Blocks (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Size in Blocks (X, Y, Z)", "NumBlocksDimensions")]
        public string NumBlocksDimensions
        {
            get
            {
                // F1 on integer counts shows a trailing .0, for example 10.0, 20.0, 5.0.
                return $"{NumBlocksX:F1}, {NumBlocksY:F1}, {NumBlocksZ:F1}";
            }
        }

        /// <summary>
        /// Number of blocks in the X dimension of the Block Model.
        /// </summary>
        [BlockModelParameter]
        public int NumBlocksX
        {
            get
            {
                if (Parameters == null)
                {
                    return 0;
                }

                return Parameters.NumBlocksI;
            }
        }

        /// <summary>
        /// Number of blocks in the Y dimension of the Block Model.
        /// </summary>
        [BlockModelParameter]
        public int NumBlocksY
        {
            get
            {
                if (Parameters == null)
                {
                    return 0;
                }

                return Parameters.NumBlocksJ;
            }
        }

        /// <summary>
        /// Number of blocks in the Z dimension of the Block Model.
        /// </summary>
        [BlockModelParameter]
        public int NumBlocksZ
        {
            get
            {
                if (Parameters == null)
                {
                    return 0;
                }

                return Parameters.NumBlocksK;
            }
        }

        /// <summary>
        /// String representation of the minimum corner of the Block Model. String is in the form of (X, Y, Z).
        /// </summary>
        [DisplayName("Min Corner (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Min Corner (X, Y, Z)", "MinCornerDisplay")]
        public string MinCornerDisplay
        {
            get
            {
                return $"({MinCorner.X:g6},{MinCorner.Y:g6},{MinCorner.Z:g6})";
            }
        }

        /// <summary>
        /// Minimum corner of the Block Model
        /// </summary>
        [BlockModelParameter]
        public Point3D MinCorner
        {
            // Fills and returns one shared Point3D instance, so a caller that keeps the result
            // will see it change on the next read.
            get
            {
                _min_corner.X = Parameters != null ? Parameters.MinCornerX : 0.0;
                _min_corner.Y = Parameters != null ? Parameters.MinCornerY : 0.0;
                _min_corner.Z = Parameters != null ? Parameters.MinCornerZ : 0.0;
                return _min_corner;
            }
        }
        private Point3D _min_corner = new Point3D();

        /// <summary>
        /// String representation of the maximum corner of the Block Model. String is in the form of (X, Y, Z).
        /// </summary>
        [DisplayName("Max Corner (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Max Corner (X, Y, Z)", "MaxCornerDisplay")]
        public string MaxCornerDisplay
        {
            get
            {
                return $"({MaxCorner.X:g6},{MaxCorner.Y:g6},{MaxCorner.Z:g6})";
            }
        }

        /// <summary>
        /// Maximum corner of the Block Model
        /// </summary>
        [BlockModelParameter]
        public Point3D MaxCorner
        {
            get
            {
                _max_corner.X = Parameters != null ? Parameters.MaxCornerX : 0.0;
                _max_corner.Y = Parameters != null ? Parameters.MaxCornerY : 0.0;
                _max_corner.Z = Parameters != null ? Parameters.MaxCornerZ : 0.0;
                return _max_corner;
            }
        }
        
        private Point3D _max_corner = new Point3D();

        /// <summary>
        /// String representation of the minimum centroid of the Block Model. String is in the form of (X, Y, Z).
        /// </summary>
        [DisplayName("Min Centroid (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Min Centroid (X, Y, Z)", "MinCentroidDisplay")]
        public string MinCentroidDisplay
        {
            get
            {
                return $"({MinCentroid.X:g6},{MinCentroid.Y:g6},{MinCentroid.Z:g6})";
            }
        }

        /// <summary>
        /// Minimum centroid of the Block Model
        /// </summary>
        [BlockModelParameter]
        public Point3D MinCentroid
        {
            get
            {
                _min_centroid.X = Parameters != null ? Parameters.MinCentroidX : 0.0;
                _min_centroid.Y = Parameters != null ? Parameters.MinCentroidY : 0.0;
                _min_centroid.Z = Parameters != null ? Parameters.MinCentroidZ : 0.0;
                return _min_centroid;
            }
        }
        private Point3D _min_centroid = new Point3D();

        /// <summary>
        /// String representation of the maximum centroid of the Block Model. String is in the form of (X, Y, Z).
        /// </summary>
        [DisplayName("Max Centroid (X, Y, Z)")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Max Centroid (X, Y, Z)", "MaxCentroidDisplay")]
        public string MaxCentroidDisplay
        {
            get
            {
                return $"({MaxCentroid.X:g6},{MaxCentroid.Y:g6},{MaxCentroid.Z:g6})";
            }
        }

        /// <summary>
        /// Maximum centroid of the Block Model
        /// </summary>
        [BlockModelParameter]
        public Point3D MaxCentroid
        {
            get
            {
                _max_centroid.X = Parameters != null ? Parameters.MaxCentroidX : 0.0;
                _max_centroid.Y = Parameters != null ? Parameters.MaxCentroidY : 0.0;
                _max_centroid.Z = Parameters != null ? Parameters.MaxCentroidZ : 0.0;
                return _max_centroid;
            }
        }
        private Point3D _max_centroid = new Point3D();

        #endregion geometric parameters of block model

        private bool _showMaterials = true;

        /// <summary>
        /// Whether or not to show Material information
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
                RaisePropertyChanged("ShowMaterials");
            }
        }

        /// <summary>
        /// How the geometry of the Block Model was defined, which determines the parameters shown in the tree
        /// </summary>
        private BlockModelDefineType _defineType;
        public BlockModelDefineType DefineType
        {
            get
            {
                return _defineType;
            }
            set
            {
                _defineType = value;
                RaisePropertyChanged("DefineType");
            }
        }

        /// <summary>
        /// Convenience method to get where the block model contains any Blocks
        /// </summary>
        public bool ContainsBlocks
        {
            get
            {
                return (this.BlockModel?.Blocks != null && this.BlockModel.Blocks.Count > 0);
            }
        }

        /// <summary>
        /// Name of the type of this strength function. "Block Model Function" for all instances in the class.
        /// Also, the string returned by this function is used when displaying the property in the tree
        /// </summary>
        public string DisplayNameOfType
        {
            get { return "Block Model Function"; }
        }

        /// <summary>
        /// Name of the Block Model
        /// </summary>
        [DisplayName("Block Model")]
        [SearchableProperty]
        [ReadOnly(true)]
        [DisplayProperty("Block Model", "Name")]
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // A null name is replaced with the default the first time it is read, so Name
                    // never returns null.
                    _name = "New Function";
                }

                return _name;
            }
            set
            {
                if (!string.Equals(_name, value))
                {
                    var old = _name;
                    _name = value;
                    // The event carries both the old and new value, and no event is raised when
                    // the name is set to the value it already has.
                    RaisePropertyChanged("Name", old, value);
                }
            }
        }

        /// <summary>
        /// Get all unique materials/their UIDs in the Block Model
        /// </summary>
        private IEnumerable<string> get_mat_uids()
        {
            // Blocks with a null or empty material are skipped, and each material UID appears only
            // once.
            return BlockModel?.Blocks?.Select(block => block.Material).Where(uid => !string.IsNullOrEmpty(uid)).Distinct();
        }

        /// <summary>
        /// The data contained in the Block Model. It is of type BlockModelWithMaterial, as this is the format that Geomorph reads in
        /// </summary>
        public BlockModelWithMaterial BlockModel
        {
            get { return _block_model; }
            set
            {
                // The material list is rebuilt before change events are raised, so listeners that
                // read NumMaterials see the new count.
                _block_model = value;
                UpdateMaterialList();
                RaiseAllPropertyChangedEvents();
                RaisePropertyChanged("BlockModel");
            }
        }

        /// <summary>
        /// Parameters of the block model
        /// </summary>
        public BlockModelParameters Parameters
        {
            get
            {
                return BlockModel?.Parameters as BlockModelParameters;
            }
        }

        #region convenience methods

        /// <summary>
        /// Rebuilds the list of (unique) MaterialData properties whose material UIDs exist in this Block Model
        /// </summary>
        /// <param name="mat_list"> material properties to pick from </param>
        public void CreateMaterialDictionary(List<MaterialData> mat_list)
        {
            // Writes the backing field directly, so only the single event at the end is raised.
            // Material UIDs with no match in mat_list are left out.
            _matDataList = new ObservableCollection<MaterialData>();
            if (MaterialList != null)
            {
                foreach (string name in MaterialList) // create a new list of material data based on which materials are in the block model
                {
                    MaterialData mat = mat_list.Find(val => val.ID == name);
                    if (mat != null)
                    {
                        _matDataList.Add(mat);
                    }
                }
            }

            RaisePropertyChanged("MatDataList");
        }

        #endregion convenience methods

        #region Constructors
        public BlockModelStrengthFunction() : this(Guid.NewGuid().ToString()) { }

        /// <summary>
        /// Private, so every instance gets an ID: either a new GUID or a non-empty ID passed
        /// through the factory.
        /// </summary>
        private BlockModelStrengthFunction(string ID)
            : base()
        {
            UUID = ID;
            MatDataList = new ObservableCollection<MaterialData>();
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="other">BlockModelStrengthFunction to use as data source</param>
        public BlockModelStrengthFunction(BlockModelStrengthFunction other) : this()
        {
            // copyProperties also copies the UUID, so a clone has the same ID as its source.
            copyProperties(other);
        }
        #endregion Constructors

        #region Factory methods
        /// <summary>
        /// Creates a BlockModelStrengthFunction with the given ID. Necessary for deserialization.
        /// </summary>
        /// <param name="ID">UUID to use</param>
        /// <returns></returns>
        public static BlockModelStrengthFunction MakeBlockModelStrengthFunctionWithID(string ID)
        {
            if (string.IsNullOrEmpty(ID))
            {
                throw new System.ArgumentException("Block Model Strength Function cannot be null or empty.");
            }

            return new BlockModelStrengthFunction(ID);
        }
        #endregion Factory methods

        /// <summary>
        /// With no SlideProject, the tree has only its root and no information nodes.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            // This tree gets accessed from the Properties class, so the convenience methods in this class take this project as a (more general) argument
            // The conversion between these two formats is not too difficult
            SlideProject project = proj as SlideProject;

            // Create this property's tree. This is a covariant tree.
            var tree = new RFCPropertyTree(this);

            if (project != null)
            {
                // Add a branch to the tree representing general block information for this Block Model and get its uid
                int infoUID = tree.AddNodeToRoot("Block Information");

                // Block Information
                tree.AddNodeAsChild(infoUID, "NumBlocks");
                tree.AddNodeAsChild(infoUID, "Rotation");
                tree.AddNodeAsChild(infoUID, "UnitDimensions");

                // Display different block model geometric parameters depending on how the information
                // was defined in the BlockModelWizard, which is stored in DefineType
                switch (this.DefineType)
                {
                    case BlockModelDefineType.SIZE_CORNER:
                        // Since block size is fixed, the block model can only ever be defined w.r.t. a minimum corner
                        // But still account for all possibilities in the switch statement
                        tree.AddNodeAsChild(infoUID, "NumBlocksDimensions");
                        tree.AddNodeAsChild(infoUID, "MinCornerDisplay");
                        break;
                    case BlockModelDefineType.SIZE_CENTROID:
                        // Since block size is fixed, the block model can only ever be defined w.r.t. a minimum centroid
                        // But still account for all possibilities in the switch statement
                        tree.AddNodeAsChild(infoUID, "NumBlocksDimensions");
                        tree.AddNodeAsChild(infoUID, "MinCentroidDisplay");
                        break;
                    case BlockModelDefineType.CORNERS:
                        tree.AddNodeAsChild(infoUID, "MinCornerDisplay");
                        tree.AddNodeAsChild(infoUID, "MaxCornerDisplay");
                        break;
                    case BlockModelDefineType.CENTROIDS:
                        tree.AddNodeAsChild(infoUID, "MinCentroidDisplay");
                        tree.AddNodeAsChild(infoUID, "MaxCentroidDisplay");
                        break;
                    default:
                        break;
                }

                // Material information
                tree.AddNodeAsChild(infoUID, "NumMaterials");
                if (_matDataList != null)  // add the material information in the correct format to this tree
                {
                    // Add the grid of materials with fields that are editable
                    tree.AddNodeAsChild(infoUID, "ShowMaterials");
                    if (ShowMaterials)
                    {
                        // Add a tree for each material and add it 
                        foreach (MaterialData md in _matDataList)
                        {
                            var materialNode = new BlockModelMaterial(md);
                            tree.AddSubTreeAsChild(infoUID, materialNode.buildTree(proj));
                        }
                    }
                }
            }

            // Return the tree
            return tree;
        }

        /// <summary>
        /// Raises a change event for every property marked BlockModelParameter. Display strings
        /// without that attribute, such as MinCornerDisplay, get no event.
        /// </summary>
        public void RaiseAllPropertyChangedEvents()
        {
            foreach (PropertyInfo p in typeof(BlockModelStrengthFunction).GetProperties().Where(prop => prop.IsDefined(typeof(BlockModelParameterAttribute))))
            {
                RaisePropertyChanged(p.Name);
            }
        }

        #region functions from base class
        /// <summary>
        /// Clones the given BlockStrengthFunction
        /// </summary>
        /// <returns>The clone</returns>
        public override FunctionData clone()
        {
            return new BlockModelStrengthFunction(this);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            var t_copy = to_copy as BlockModelStrengthFunction;
            if (t_copy != null)
            {
                this.UUID = to_copy.UUID;
                this.Name = to_copy.Name;

                this.DefineType = t_copy.DefineType;

                // Starts from an empty model so a source with no block model does not leave old
                // blocks behind.
                this.BlockModel = new BlockModelWithMaterial(0);
                
                if (t_copy.BlockModel != null)
                {
                    // Cloned, not shared, so editing the copy leaves the source untouched.
                    this.BlockModel = t_copy.BlockModel.Clone() as BlockModelWithMaterial;
                }
            }
        }
        #endregion functions from base class

        #region Serialization
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject,
                                                              SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null)
            {
                return shObject;
            }

            shObject.Write(UUID);
            shObject.Write(Name);

            // The enum is written as its file label, and fromSerialObject reads it back by label.
            shObject.Write(LORRAVIA.EnumViewConverter.GetEnumFileLabel(DefineType));

            if (this.BlockModel == null)
            {
                // A length of zero stands for "no block model"; fromSerialObject reads no bytes in
                // that case.
                shObject.Write(0);
            }
            else
            {
                var ms = new MemoryStream();
                var writer = new BinaryWriter(ms);
                this.BlockModel.Serialize(writer);

                var bytes = ms.ToArray();
                shObject.Write(bytes.Length);
                shObject.Write(bytes);
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // make sure we have a valid object
            if (shObject == null)
            {
                return;
            }

            UUID = shObject.ReadString();
            Name = shObject.ReadString();

            var defineTypeAsString = shObject.ReadString();

            if (!string.IsNullOrEmpty(defineTypeAsString))
            {
                DefineType = (BlockModelDefineType)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(BlockModelDefineType), defineTypeAsString);
            }
            else
            {
                // An empty define-type label ends the read before the length field, leaving
                // BlockModel unchanged.
                return;
            }

            int bytesLength = shObject.ReadInt32();
            
            if (bytesLength > 0)
            {
                var reader = new BinaryReader(new MemoryStream(shObject.ReadBytes(bytesLength)));
                // Field order must match toSerialObject: UUID, name, define-type label, byte
                // length, then bytes.
                this.BlockModel = new BlockModelWithMaterial(0);
                this.BlockModel.Deserialize(reader);
            }
        }
        #endregion Serialization

        #region IExportableClass Members

        public string GetExportFileName()
        {
            return "Block Model";
        }

        public string GetHeaders()
        {
            return "";
        }

        /// <summary>
        /// The block model parameters as CSV text, then the header of the block rows.
        /// </summary>
        public void WriteCSVString(StreamWriter sw)
        {
            if (Parameters != null)
                sw.Write(Parameters.CreateCSVString());
            sw.WriteLine("x,y,z,dx,dy,dz,material");
        }
        #endregion
    }
}
