/*
 * Wraps devDept geometry points in view models that raise a change notification, with the new and
 * old value, whenever a coordinate really changes. The three classes form a chain, and all of them
 * keep their single point in the one Model2D slot, so Model3D and Model4D are typed casts of that
 * same object. Each derived constructor first runs its base constructor and then replaces the
 * stored point, so the last assignment wins. The static creator and extractor delegates map
 * between a point and its view model in both directions.
 */
using devDept.Geometry;
using System;

namespace LORRAVIA
{
    public class Point2DViewModel : PropertyChangedRaiser
    {
        public Point2DViewModel(Point2D model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            Model2D = model;
        }

        public Point2DViewModel()
        {
            Model2D = new Point2D();
        }

        public Point2D Model2D { get; protected set; }

        public double X
        {
            get { return Model2D.X; }
            set
            {
                // Exact comparison, so assigning the current value raises nothing; only a real
                // change reaches RaisePropertyChanged, which receives the new value before the old
                // one.
                if(Model2D.X != value)
                {
                    double oldValue = Model2D.X;
                    Model2D.X = value;
                    RaisePropertyChanged("X", value, oldValue);
                }
            }
        }
        public double Y
        {
            get { return Model2D.Y; }
            set
            {
                if (Model2D.Y != value)
                {
                    double oldValue = Model2D.Y;
                    Model2D.Y = value;
                    RaisePropertyChanged("Y", value, oldValue);
                }
            }
        }

        /// <summary>
        /// Public static fields, so a caller can swap in another mapping; the default wraps the
        /// given point and reads back Model2D.
        /// </summary>
        public static Func<Point2D, Point2DViewModel> StandardPoint2DViewModelCreator = m => new Point2DViewModel(m);
        public static Func<Point2DViewModel, Point2D> StandardPoint2DModelExtractor = vm => vm.Model2D;
    }
    public class Point3DViewModel : Point2DViewModel
    {
        public Point3DViewModel(Point3D model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Stored through the Model2D setter; the Point2D created by the base parameterless
            // constructor is dropped here.
            Model3D = model;
        }

        public Point3DViewModel()
        {
            Model3D = new Point3D();
        }

        /// <summary>
        /// Yields null when Model2D holds a point that is not a Point3D, and Z would then fail on
        /// that null.
        /// </summary>
        public Point3D Model3D { get { return Model2D as Point3D; } protected set { Model2D = value; }  }

        public double Z
        {
            get { return Model3D.Z; }
            set
            {
                if (Model3D.Z != value)
                {
                    double oldValue = Model3D.Z;
                    Model3D.Z = value;
                    RaisePropertyChanged("Z", value, oldValue);
                }
            }
        }

        public static Func<Point3D, Point3DViewModel> StandardPoint3DViewModelCreator = m => new Point3DViewModel(m);
        public static Func<Point3DViewModel, Point3D> StandardPoint3DModelExtractor = vm => vm.Model3D;
    }
    public class Point4DViewModel : Point3DViewModel
    {
        /// <summary>
        /// The null check runs in the Point3DViewModel constructor through base(model), so a null
        /// point throws there before Model4D is assigned.
        /// </summary>
        public Point4DViewModel(Point4D model) : base(model)
        {
            Model4D = model;
        }
        public Point4DViewModel()
        {
            // Replaces the Point3D created by the base parameterless constructor, so Model2D ends
            // up as this Point4D.
            Model4D = new Point4D();
        }

        public Point4D Model4D { get { return Model2D as Point4D; } protected set { Model2D = value; } }

        public double W
        {
            get { return Model4D.W; }
            set
            {
                if (Model4D.W != value)
                {
                    double oldValue = Model4D.W;
                    Model4D.W = value;
                    RaisePropertyChanged("W", value, oldValue);
                }
            }
        }

        public static Func<Point4D, Point4DViewModel> StandardPoint4DViewModelCreator = m => new Point4DViewModel(m);
        public static Func<Point4DViewModel, Point4D> StandardPoint4DModelExtractor = vm => vm.Model4D;
    }
}
