using System;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// A 2D vector.
    /// </summary>
    public class Vector2DViewModel : PropertyChangedRaiser
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="Vector2DViewModel"/> class.
        /// </summary>
        /// <param name="model">An instance of the Vector2D class.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public Vector2DViewModel(Vector2D model)
        {
            // The wrapped vector is required because every coordinate getter and setter reads it
            // directly.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.Model2D = model;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector2DViewModel"/> class.
        /// </summary>
        public Vector2DViewModel()
        {
            // Starts from a new default Vector2D, so the model is never null.
            this.Model2D = new Vector2D();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the WrappedVector.
        /// </summary>
        public Vector2D Model2D { get; protected set; }

        /// <summary>
        /// Gets or sets the X coordinate of the vector.
        /// </summary>
        /// <value>The X coordinate.</value>
        public double X
        {
            get
            {
                return this.Model2D.X;
            }
            set
            {
                // Exact comparison means repeated writes of the same value raise no change event;
                // the old value is captured before the write so the event can report both.
                if (this.Model2D.X != value)
                {
                    var oldX = this.Model2D.X;
                    this.Model2D.X = value;
                    this.RaisePropertyChanged("X", value, oldX);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the vector.
        /// </summary>
        /// <value>The Y coordinate.</value>
        public double Y
        {
            get
            {
                return this.Model2D.Y;
            }
            set
            {
                if (this.Model2D.Y != value)
                {
                    var oldY = this.Model2D.Y;
                    this.Model2D.Y = value;
                    this.RaisePropertyChanged("Y", value, oldY);
                }
            }
        }

        #endregion

        // The STANDARD set of converter functions to convert a Vector2D into a vm and back again.
        public static Func<Vector2D, Vector2DViewModel> StandardVector2DViewModelCreator = m => new Vector2DViewModel(m);
        /// <summary>
        /// Returns the wrapped instance itself, so edits through the view model and the extracted
        /// vector affect the same object.
        /// </summary>
        public static Func<Vector2DViewModel, Vector2D> StandardVector2DModelExtractor = (Vector2DViewModel vm) => { return vm.Model2D; };
    }

    /// <summary>
    /// A 3D vector.
    /// </summary>
    public class Vector3DViewModel : Vector2DViewModel
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector3DViewModel"/> class.
        /// </summary>
        /// <param name="model">An instance of the Vector3D class.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public Vector3DViewModel(Vector3D model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // Stored through Model2D, so the base X and Y properties act on this same 3D vector.
            this.Model3D = model;
        }

        public Vector3DViewModel()
        {
            // The parameterless base constructor first assigns a Vector2D, which is then replaced
            // here by a Vector3D.
            this.Model3D = new Vector3D();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the WrappedVector.
        /// </summary>
        public Vector3D Model3D
        {
            // Casts the base model; if Model2D were ever set to a plain Vector2D this would return
            // null and Z would fail.
            get { return this.Model2D as Vector3D; }
            protected set { this.Model2D = value; }
        }

        /// <summary>
        /// Gets or sets the Z coordinate of the vector.
        /// </summary>
        /// <value>The Z coordinate.</value>
        public double Z
        {
            get
            {
                return this.Model3D.Z;
            }
            set
            {
                // Same no-op-on-equal rule as X and Y.
                if (this.Model3D.Z != value)
                {
                    var oldZ = this.Model3D.Z;
                    this.Model3D.Z = value;
                    this.RaisePropertyChanged("Z", value, oldZ);
                }
            }
        }

        #endregion

        // The STANDARD set of converter functions to convert a Vector3D into a vm and back again.
        public static Func<Vector3D, Vector3DViewModel> StandardVector3DViewModelCreator = m => new Vector3DViewModel(m);
        /// <summary>
        /// Returns the wrapped instance, not a copy.
        /// </summary>
        public static Func<Vector3DViewModel, Vector3D> StandardVector3DModelExtractor = (Vector3DViewModel vm) => { return vm.Model3D; };
    }
}
