/*
 * Lets the user describe a regular, possibly rotated block model grid and checks that grid against
 * a list of imported points. Rotation and block sizes are always inputs. The six generic
 * Value2/Value3 slots are routed through a reflection map, keyed by define type and slot name, to
 * different fields of one shared BlockModelParameters object, so each define type decides which
 * corners, centroids or block counts the user types. Every setter writes into that object and then
 * calls update_corresponding_values to recompute the derived corners, centroids, counts and model
 * sizes. verify and Estimate refresh the verification status and message that drive the icon, and
 * OnOkay proceeds only when verification passes.
 */
namespace BlockModel
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using LORRAVIA;
    using LORRAVIA.CSVControls;
    using LORRAVIA.GenericViewModel;
    using static LORRAVIA.NumericExtensions;
    using LORRAVIA.UserInterface;
    using devDept.Geometry;

    public class BlockModelParameterSelectionViewModel : DialogViewModelBase, IOkCancelDialogViewModel
    {
        /// <summary>
        /// Imported points that verify checks the parameters against. Estimate works on clones of
        /// them, and their count seeds NumBlocks.
        /// </summary>
        readonly IList<Point3D> points;

        string _verificationMessage;

        public DataGridControlVM dataGridControlVM { get; set; }
        /// <summary>
        /// The setter also raises IconSource because the icon depends on _status. verify assigns
        /// _status before this message, so the icon reads the new status when this notification
        /// fires.
        /// </summary>
        public string VerificationMessage
        {
            get => this._verificationMessage;
            set
            {
                this._verificationMessage = value;
                this.NotifyPropertyChanged(nameof(this.VerificationMessage));
                this.NotifyPropertyChanged(nameof(this.IconSource));
            }
        }

        /// <summary>
        /// Chooses the icon by status: VERIFIED gives Done, PARTIAL gives the exclamation mark, and
        /// anything else, including the initial WRONG, gives cancel. It prefers a 24 or 32 pixel
        /// wide frame and otherwise takes the narrowest one. First throws if the decoder has no
        /// frames.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                var path = "/ScientificComputing;component/Icons/cancel.ico";
                if (this._status == BlockModelParameters.eBlockModelVerificationStatus.VERIFIED)
                {
                    path = "/ScientificComputing;component/Icons/Done.ico";
                }
                else if (this._status == BlockModelParameters.eBlockModelVerificationStatus.PARTIAL)
                {
                    path = "/ScientificComputing;component/Icons/exclamation_mark.ico";
                }

                var decoder = IconControl.getBitmapDecoder(path);
                var icon = decoder.Frames.FirstOrDefault(f => f.Width == 24 || f.Width == 32);
                if (icon == null)
                {
                    icon = decoder.Frames.OrderBy(f => f.Width).First();
                }

                return icon;
            }
        }

        /// <summary>
        /// Changing the define type changes which parameter fields the six Value slots read and
        /// write, so all six are re-raised. The setter does not recompute derived values; that
        /// happens on the next edit.
        /// </summary>
        public BlockModelFunctionData.BlockModelDefineType LocationType
        {
            get => this._location_type;
            set
            {
                this._location_type = value;
                this.NotifyPropertyChanged(nameof(this.LocationType));
                this.NotifyPropertyChanged(nameof(this.Value2_X));
                this.NotifyPropertyChanged(nameof(this.Value2_Y));
                this.NotifyPropertyChanged(nameof(this.Value2_Z));
                this.NotifyPropertyChanged(nameof(this.Value3_X));
                this.NotifyPropertyChanged(nameof(this.Value3_Y));
                this.NotifyPropertyChanged(nameof(this.Value3_Z));
            }
        }

        /// <summary>
        /// Stored in radians in _parameters and shown in degrees, rounded to two decimals. For
        /// example, 0.5236 rad reads back as 30. Setting it recomputes the derived values, since
        /// the corner and centroid offsets depend on the axis vectors.
        /// </summary>
        public double Rotation
        {
            get => Math.Round(this._parameters.RotationInXY.ToDegrees(), this._rounding_decimals);
            set
            {
                this._parameters.RotationInXY = value.ToRadians();
                this.update_corresponding_values();
                this.NotifyPropertyChanged(nameof(this.Rotation));
            }
        }

        /// <summary>
        /// Getters round only for display, so the stored size keeps full precision. Every size
        /// setter recomputes corners, centroids, counts and model size before notifying.
        /// </summary>
        public double BlockSizeX
        {
            get => Math.Round(this._parameters.MinBlockSizeI, this._rounding_decimals);
            set
            {
                this._parameters.MinBlockSizeI = value;
                this.update_corresponding_values();
                this.NotifyPropertyChanged(nameof(this.BlockSizeX));
            }
        }

        public double BlockSizeY
        {
            get => Math.Round(this._parameters.MinBlockSizeJ, this._rounding_decimals);
            set
            {
                this._parameters.MinBlockSizeJ = value;
                this.update_corresponding_values();
                this.NotifyPropertyChanged(nameof(this.BlockSizeY));
            }
        }

        public double BlockSizeZ
        {
            get => Math.Round(this._parameters.MinBlockSizeK, this._rounding_decimals);
            set
            {
                this._parameters.MinBlockSizeK = value;
                this.update_corresponding_values();
                this.NotifyPropertyChanged(nameof(this.BlockSizeZ));
            }
        }

        public double Value2_X
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value2_X")), this._rounding_decimals);
            set => this.set_value("Value2_X", value);
        }

        public double Value2_Y
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value2_Y")), this._rounding_decimals);
            set => this.set_value("Value2_Y", value);
        }

        public double Value2_Z
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value2_Z")), this._rounding_decimals);
            set => this.set_value("Value2_Z", value);
        }

        /// <summary>
        /// Value3 is the maximum centroid for CENTROIDS, the maximum corner for CORNERS, the
        /// minimum centroid for SIZE_CENTROID and the minimum corner for SIZE_CORNER.
        /// </summary>
        public double Value3_X
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value3_X")), this._rounding_decimals);
            set => this.set_value("Value3_X", value);
        }

        public double Value3_Y
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value3_Y")), this._rounding_decimals);
            set => this.set_value("Value3_Y", value);
        }

        public double Value3_Z
        {
            get => Math.Round(Convert.ToDouble(this.get_value("Value3_Z")), this._rounding_decimals);
            set => this.set_value("Value3_Z", value);
        }

        /// <summary>
        /// Estimate sets this to true once an estimate has been run. The property notifies only on
        /// a real change.
        /// </summary>
        public bool EstimatedParameters { get => this._estimated;
            set
            {
                if (this._estimated != value)
                {
                    this._estimated = value;
                    this.NotifyPropertyChanged(nameof(this.EstimatedParameters));
                }
            } }

        public bool EditEstimatedParameters { get => this._edit_estimated;
           set
           {
               if (this._edit_estimated != value)
               {
                    this._edit_estimated = value;
                    this.NotifyPropertyChanged(nameof(this.EditEstimatedParameters));
               }
           }
        }
        /// <summary>
        /// Set once in the constructor to the number of imported points.
        /// </summary>
        public int NumBlocks { get; set; }

        public override string DefaultTitle => "Block Model Parameters";

        /// <summary>
        /// Starts as WRONG, so the cancel icon shows until verify has run.
        /// </summary>
        private BlockModelParameters.eBlockModelVerificationStatus _status = BlockModelParameters.eBlockModelVerificationStatus.WRONG;
        private BlockModelFunctionData.BlockModelDefineType _location_type;
        /// <summary>
        /// Number of decimals used by the display getters for rotation, block sizes and Value
        /// slots.
        /// </summary>
        private int _rounding_decimals = 2;
        /// <summary>
        /// The single parameter object that every setter mutates and that
        /// update_corresponding_values rewrites. Estimate can replace it with a new instance.
        /// </summary>
        protected BlockModelParameters _parameters = new BlockModelParameters();
        protected BlockModelWithMaterial _bm;
        private bool _estimated;
        private bool _edit_estimated;

        /// <summary>
        /// Order matters here. map_values must run before LocationType is assigned, because that
        /// setter raises the Value slots, whose getters read the map. verify runs last so that
        /// status and message describe the initial parameters.
        /// </summary>
        public BlockModelParameterSelectionViewModel(BlockModelFunctionData.BlockModelDefineType type, IList<Point3D> pointReader, DataGridControlVM dataGridVM)
        {
            this.points = pointReader;
            this.NumBlocks = this.points.Count;
            this.dataGridControlVM = dataGridVM;
            this.map_values();
            this.LocationType = type;
            this.verify();
        }

        /// <summary>
        /// Silently ignores a slot that has no mapping for the current define type.
        /// Convert.ChangeType converts the bound double to the target field's own type, for example
        /// an integer block count. After the write, the derived values are recomputed and only this
        /// slot is notified.
        /// </summary>
        private void set_value(string field_name, object value)
        {
            if (this._parameters == null || this._value_to_parameter_map == null || !this._value_to_parameter_map.TryGetValue((this.LocationType, field_name), out var field))
            {
                return;
            }

            field.SetValue(this._parameters, Convert.ChangeType(value, field.FieldType));

            this.update_corresponding_values();
            this.NotifyPropertyChanged(field_name);
        }

        /// <summary>
        /// Recomputes whichever values the current define type does not take as input. It uses the
        /// model axis vectors VectorI/J/K. A centroid and its corner differ by half a block along
        /// each axis: (vi*sizeI + vj*sizeJ + vk*sizeK) / 2.
        /// </summary>
        private void update_corresponding_values()
        {
            if (this._parameters == null)
            {
                return;
            }

            var vi = new Vector3D(this._parameters.VectorI.Item1, this._parameters.VectorI.Item2, this._parameters.VectorI.Item3);
            var vj = new Vector3D(this._parameters.VectorJ.Item1, this._parameters.VectorJ.Item2, this._parameters.VectorJ.Item3);
            var vk = new Vector3D(this._parameters.VectorK.Item1, this._parameters.VectorK.Item2, this._parameters.VectorK.Item3);

            // The span between the min and max centroids is projected onto each axis and divided
            // by that axis's block size, and one block is added for the min centroid's own block.
            // Counts round half away from zero, so 2.5 becomes 3. A
            // zero block size gives an infinite or NaN quotient before the int cast.
            void update_number_of_blocks(Point3D min_centroid, Point3D max_centroid)
            {
                var block_size = max_centroid - min_centroid;

                var number_of_blocks_x = Vector3D.Dot(block_size, vi);
                var number_of_blocks_y = Vector3D.Dot(block_size, vj);
                var number_of_blocks_z = Vector3D.Dot(block_size, vk);

                this._parameters.NumBlocksI = (int)Math.Round(number_of_blocks_x / this._parameters.MinBlockSizeI, MidpointRounding.AwayFromZero) + 1;
                this._parameters.NumBlocksJ = (int)Math.Round(number_of_blocks_y / this._parameters.MinBlockSizeJ, MidpointRounding.AwayFromZero) + 1;
                this._parameters.NumBlocksK = (int)Math.Round(number_of_blocks_z / this._parameters.MinBlockSizeK, MidpointRounding.AwayFromZero) + 1;
            }

            void update_min_corner(Point3D bm)
            {
                this._parameters.MinCornerX = bm.X;
                this._parameters.MinCornerY = bm.Y;
                this._parameters.MinCornerZ = bm.Z;
            }

            void update_max_corner(Point3D bw)
            {
                this._parameters.MaxCornerX = bw.X;
                this._parameters.MaxCornerY = bw.Y;
                this._parameters.MaxCornerZ = bw.Z;
            }

            void update_min_centroid(Point3D by)
            {
                this._parameters.MinCentroidX = by.X;
                this._parameters.MinCentroidY = by.Y;
                this._parameters.MinCentroidZ = by.Z;
            }

            void update_max_centroid(Point3D ck)
            {
                this._parameters.MaxCentroidX = ck.X;
                this._parameters.MaxCentroidY = ck.Y;
                this._parameters.MaxCentroidZ = ck.Z;
            }

            // CENTROIDS and CORNERS take both extremes as input and derive the counts. The SIZE
            // types take the counts and a minimum position as input and derive both maximum
            // positions.
            switch (this.LocationType)
            {
                case BlockModelFunctionData.BlockModelDefineType.CENTROIDS:
                    {
                        var min_centroid = new Point3D(this._parameters.MinCentroidX, this._parameters.MinCentroidY, this._parameters.MinCentroidZ);
                        // Example with unit axes and 10×10×10 blocks: a minimum centroid of
                        // (5,5,5) minus the half-block offset (5,5,5) gives a minimum corner of
                        // (0,0,0).
                        var min_corner = min_centroid - (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_min_corner(min_corner);

                        var max_centroid = new Point3D(this._parameters.MaxCentroidX, this._parameters.MaxCentroidY, this._parameters.MaxCentroidZ);
                        var max_corner = max_centroid + (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_max_corner(max_corner);

                        update_number_of_blocks(min_centroid, max_centroid);
                    }

                    break;
                case BlockModelFunctionData.BlockModelDefineType.CORNERS:
                    {
                        var min_corner = new Point3D(this._parameters.MinCornerX, this._parameters.MinCornerY, this._parameters.MinCornerZ);
                        // This is the inverse of the CENTROIDS case: a minimum corner of (0,0,0)
                        // plus half a block gives a minimum centroid of (5,5,5).
                        var min_centroid = min_corner + (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_min_centroid(min_centroid);

                        var max_corner = new Point3D(this._parameters.MaxCornerX, this._parameters.MaxCornerY, this._parameters.MaxCornerZ);
                        var max_centroid = max_corner - (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_max_centroid(max_centroid);

                        update_number_of_blocks(min_centroid, max_centroid);
                    }

                    break;
                case BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID:
                    {
                        var min_centroid = new Point3D(this._parameters.MinCentroidX, this._parameters.MinCentroidY, this._parameters.MinCentroidZ);
                        var min_corner = min_centroid - (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_min_corner(min_corner);

                        var corner_block_vector = (vi * this._parameters.MinBlockSizeI * this._parameters.NumBlocksI
                                                    + vj * this._parameters.MinBlockSizeJ * this._parameters.NumBlocksJ
                                                    + vk * this._parameters.MinBlockSizeK * this._parameters.NumBlocksK);

                        var max_corner = min_corner + corner_block_vector;
                        update_max_corner(max_corner);

                        var max_centroid = max_corner - (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                        update_max_centroid(max_centroid);
                    }

                    break;
                case BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER:
                {
                    var min_corner = new Point3D(this._parameters.MinCornerX, this._parameters.MinCornerY, this._parameters.MinCornerZ);
                    var min_centroid = min_corner + (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                    update_min_centroid(min_centroid);
                    // Here the variable max_centroid holds the minimum corner plus the full extent
                    // and is stored as the maximum corner. The variable max_corner, half a block
                    // back inward, is stored as the maximum centroid, which gives the same results
                    // as the SIZE_CENTROID branch.
                    var max_centroid = min_corner + (vi * this._parameters.MinBlockSizeI * this._parameters.NumBlocksI
                                                     + vj * this._parameters.MinBlockSizeJ * this._parameters.NumBlocksJ
                                                     + vk * this._parameters.MinBlockSizeK * this._parameters.NumBlocksK);
                    update_max_corner(max_centroid);

                    var max_corner = max_centroid - (vi * this._parameters.MinBlockSizeI + vj * this._parameters.MinBlockSizeJ + vk * this._parameters.MinBlockSizeK) / 2;
                    update_max_centroid(max_corner);
                }

                break;
            }

            // This runs after the switch so the CENTROIDS and CORNERS branches use the counts they
            // just derived. For example, block size 10 × 10 blocks gives a model size of 100.
            this._parameters.ModelSizeI = this._parameters.MinBlockSizeI * this._parameters.NumBlocksI;
            this._parameters.ModelSizeJ = this._parameters.MinBlockSizeJ * this._parameters.NumBlocksJ;
            this._parameters.ModelSizeK = this._parameters.MinBlockSizeK * this._parameters.NumBlocksK;
        }
        /// <summary>
        /// Returns null when there are no parameters, no map, or no mapping for the current define
        /// type and slot.
        /// </summary>
        private object get_value(string field_name)
        {
            if (this._parameters == null || this._value_to_parameter_map == null || !this._value_to_parameter_map.TryGetValue((this.LocationType, field_name), out var field))
            {
                return null;
            }

            return field.GetValue(this._parameters);
        }
        /// <summary>
        /// Builds the slot table: 4 define types × 6 slots = 24 entries, each pointing at a
        /// BlockModelParameters field found by reflection. The collection initializer uses Add, so
        /// a repeated key would throw here.
        /// </summary>
        private void map_values()
        {
            var map = new Dictionary<(BlockModelFunctionData.BlockModelDefineType, string), FieldInfo>()
            {
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value2_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksI))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value2_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksJ))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value2_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksK))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value3_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidX))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value3_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidY))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CENTROID, "Value3_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidZ))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value2_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksI))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value2_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksJ))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value2_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.NumBlocksK))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value3_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerX))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value3_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerY))},
                {(BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, "Value3_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerZ))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value2_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidX))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value2_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidY))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value2_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCentroidZ))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value3_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCentroidX))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value3_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCentroidY))},
                {(BlockModelFunctionData.BlockModelDefineType.CENTROIDS, "Value3_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCentroidZ))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value2_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerX))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value2_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerY))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value2_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MinCornerZ))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value3_X"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCornerX))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value3_Y"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCornerY))},
                {(BlockModelFunctionData.BlockModelDefineType.CORNERS, "Value3_Z"), typeof(BlockModelParameters).GetField(nameof(BlockModelParameters.MaxCornerZ))},
            };

            this._value_to_parameter_map = map;
        }

        /// <summary>
        /// Uses the dialog's current parameters, including any unsaved edits and estimates.
        /// </summary>
        public BlockModelCoordinateSystemWithOffset BuildCoords()
        {
            return BlockModelParameterSelectionViewModel.BuildCoords(this._parameters);
        }

        /// <summary>
        /// Builds the coordinate system from the rotation and block sizes. It then maps the minimum
        /// centroid to a grid index and back to that block's centroid. The difference from the real
        /// minimum centroid becomes the offset: a back-projected (5,5,5) against a minimum centroid
        /// of (7,5,5) gives (-2,0,0).
        /// </summary>
        public static BlockModelCoordinateSystemWithOffset BuildCoords(BlockModelParameters parameters)
        {
            var coords = new BlockModelCoordinateSystem(parameters.RotationInXY, (parameters.MinBlockSizeI, parameters.MinBlockSizeJ, parameters.MinBlockSizeK));
            var testindex2 = coords.WorldToIndex(parameters.MinCentroid);

            var testworldpos2 = coords.IndexToWorldPosition(testindex2, NamedBlockPositions.Centeroid);
            var test_error = (testworldpos2.Item1 - parameters.MinCentroid.Item1, testworldpos2.Item2 - parameters.MinCentroid.Item2, testworldpos2.Item3 - parameters.MinCentroid.Item3);

            return new BlockModelCoordinateSystemWithOffset(parameters.RotationInXY, (parameters.MinBlockSizeI, parameters.MinBlockSizeJ, parameters.MinBlockSizeK), test_error);
        }
        /// <summary>
        /// Public entry point used by OnOkay and ValidateCommand. It also refreshes the status,
        /// message and icon.
        /// </summary>
        public bool Verify() => this.verify();

        /// <summary>
        /// Created on first access and reused afterwards. It can always execute, and the
        /// verification result is discarded because the UI reads the status and message instead.
        /// </summary>
        public RelayCommand ValidateCommand
        {
            get
            {
                if (this._validateCommand == null)
                {
                    this._validateCommand = new RelayCommand(p => { this.Verify(); }, p => true);
                }

                return this._validateCommand;
            }
        }

        private bool verify()
        {
            // Returns the minimum of three values, starting from double.MaxValue. For example,
            // (10, 4, 6) gives 4.
            double min((double, double, double) d3)
            {
                var d = double.MaxValue;
                d = (d < d3.Item1) ? d : d3.Item1;
                d = (d < d3.Item2) ? d : d3.Item2;
                d = (d < d3.Item3) ? d : d3.Item3;

                return d;
            }

            // The tolerance is half the smallest block size, so sizes (10, 4, 6) give eps = 2.
            var min_block_size = min((this._parameters.MinBlockSizeI, this._parameters.MinBlockSizeJ, this._parameters.MinBlockSizeK)) / 2;
            var result = this._parameters.Validate(this.points.Select(block => (block.X, block.Y, block.Z)), out var verification_message, out var status, eps: min_block_size);
            // The status is assigned before the message because the message setter raises
            // IconSource, and the icon reads _status.
            this._status = status;
            this.VerificationMessage = verification_message;

            return result;
        }

        private RelayCommand _validateCommand;
        private RelayCommand _estimateCommand;
        private Dictionary<(BlockModelFunctionData.BlockModelDefineType, string), FieldInfo> _value_to_parameter_map;

        /// <summary>
        /// Created on first access and reused afterwards. It can always execute.
        /// </summary>
        public RelayCommand EstimateCommand
        {
            get
            {
                if (this._estimateCommand == null)
                {
                    this._estimateCommand = new RelayCommand(p => { this.Estimate(); }, p => true);
                }

                return this._estimateCommand;
            }
        }

        /// <summary>
        /// The estimator receives cloned points, so the imported list is not passed to it.
        /// Verification runs afterwards so the status and icon match the new parameters.
        /// </summary>
        private void Estimate()
        {
            this.Estimate(this.points.Select(x => (Point3D)(x.Clone())).ToList());
            this.EstimatedParameters = true;
            this.verify();
        }

        /// <summary>
        /// The wait cursor stays up for the whole estimate, including the notification. On success
        /// the whole parameter object is replaced; on failure the previous values are kept and a
        /// message box is shown. The 0.001 argument is passed straight to the estimator.
        /// </summary>
        private void Estimate(IList<Point3D> ps)
        {
            using (new WaitCursor())
            {
                var result = BlockModelEstimator.Estimate(ps, out var estimated_parameters, 0.001);
                if (result)
                {
                    this._parameters = estimated_parameters;
                }
                else
                {
                    System.Windows.MessageBox.Show("Automatic estimation of rotation and size of the block model could not be completed. Please manually enter the parameters or try adjusting the csv import column and start row inputs.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
                // An empty property name tells WPF bindings that all properties changed, which is
                // needed because _parameters may now be a different object.
                this.NotifyPropertyChanged("");
            }
        }
        /// <summary>
        /// Returns the live parameter object rather than a copy, so changes made by the caller also
        /// show up in this dialog.
        /// </summary>
        public BlockModelParameters GetParameters()
        {
            return this._parameters;
        }

        /// <summary>
        /// Verification runs again on OK. If it fails, a message is shown and the method returns
        /// without calling base.OnOkay.
        /// </summary>
        public override void OnOkay(object parameter)
        {
            var verify = this.Verify();
            if (!verify)
            {
                var result = System.Windows.MessageBox.Show("Please make sure that values conform to points before pressing OK.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            base.OnOkay(parameter);
        }
    }
}
