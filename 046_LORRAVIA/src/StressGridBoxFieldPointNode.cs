/*
 * Models a box-shaped stress grid as a lattice of field points between two corners, with a stack
 * of user transformations applied about the box centre. ConstructFieldPoints fills a regular X by
 * Y by Z lattice, moves it through getTransformationMatrix, and rebuilds the untransformed
 * box-edge points that the base class exposes. ReconstructEntities applies the same matrix to a
 * kept untransformed copy of the clean entity, so editing the stack and rebuilding never compounds
 * earlier transforms. While RefineAroundStressGrid is on, the clean entity also serves as a
 * uniform mesh refinement region.
 */
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public class StressGridBoxFieldPointNode : StressGridFieldPointNode, IApplyTransformation, IMeshRefinement
    {
        /// <summary>
        /// These are point counts along each axis, not distances. They default to 40 and are read
        /// by both the lattice and edge-point builders.
        /// </summary>
        int _gridSpacingX, _gridSpacingY, _gridSpacingZ;
        /// <summary>
        /// Captured from CleanEntity on the first ReconstructEntities call, or replaced by
        /// setUntransformedCleanEntity. Each rebuild transforms a clone, so this copy itself stays
        /// untouched.
        /// </summary>
        Entity untransformedCleanEntity; // We keep a copy of the field points and geometry without the transformation matrix so that when the user
        // changes a parameter we can have the enw clean entity be the original entity transformed versus applying the transformation to a transformed entity

        public PrimitiveBoxParameters BoxParameters { get; private set; }

        public override PrimitiveParameters GeometryPrimitiveParameters 
        {
            set
            {
                // Only box parameters are accepted. Any other PrimitiveParameters value is
                // ignored, and both BoxParameters and the base value stay as they were.
                if (value is PrimitiveBoxParameters boxParam)
                {
                    BoxParameters = boxParam;
                    base.GeometryPrimitiveParameters = value;
                }
            }
            get => base.GeometryPrimitiveParameters;
        }

        public int GridSpacingX
        {
            get { return _gridSpacingX; }
            // Notifies only on an actual change, so assigning the current value raises nothing.
            // The Y and Z setters follow the same rule.
            set { if (_gridSpacingX != value)
                {
                    _gridSpacingX = value;
                    RaisePropertyChanged("GridSpacingX");
                }
            }
        }

        public int GridSpacingY
        {
            get { return _gridSpacingY; }
            set { if (_gridSpacingY != value)
                {
                    _gridSpacingY = value;
                    RaisePropertyChanged("GridSpacingY");
                }
            }
        }

        public int GridSpacingZ
        {
            get { return _gridSpacingZ; }
            set { if (_gridSpacingZ != value)
                {
                    _gridSpacingZ = value;
                    RaisePropertyChanged("GridSpacingZ");
                }
            }
        }
          
        public StressGridBoxFieldPointNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater, string role, PrimitiveBoxParameters boxParameters, string fileLabel = null) :
            base(uid, name, origEnt, cleanEnt, graph, initializeLater, role, boxParameters)
        {
            _gridSpacingX = _gridSpacingY = _gridSpacingZ = 40;
            FileLabel = (fileLabel == null) ? "StressGridBoxNode" : fileLabel;
            if (Transformations == null) Transformations = new List<Transformation>();
            BoxParameters = boxParameters;
        }

        /// <summary>
        /// Writes the fields directly, which bypasses the per-axis notifications and raises at most
        /// one StressGridParameters change. No points are rebuilt here.
        /// </summary>
        public void SetParameters(int newGridSpacingX, int newGridSpacingY, int newGridSpacingZ, bool notifyOfChange)
        {
            _gridSpacingX = newGridSpacingX;
            _gridSpacingY = newGridSpacingY;
            _gridSpacingZ = newGridSpacingZ;
            if (notifyOfChange) RaisePropertyChanged(StressGridParameters);
        }

        public List<List<eStressGridLineAxis>> StressBoxLineDrawingAxes { get; protected set; }
        public List<Transformation> Transformations { get; set; }

        public bool IsTransformed()
        {
            return Transformations.Any();
        }

        /// <summary>
        /// Multiplies a translation to the centre, then the stack from last to first, then a
        /// translation back. Applied to a point, this moves the box centre to the origin, applies
        /// the transformations in the order they were added, and moves back, so rotations pivot on
        /// the centre. Example: with centre (5,5,5) and a 90 degree turn about Z, corner (10,5,5)
        /// goes to (5,0,0), then (0,5,0), then (5,10,5).
        /// </summary>
        public Transformation getTransformationMatrix()
        {
            Transformation rotation_matrix = new Transformation(1);
            //translate the model at the 0,0,0 so we can rotate it
            
            Point3D geometryCenter = (BoxParameters.Corner0 + BoxParameters.Corner1) / 2;
            Vector3D tv = new Vector3D(Point3D.Origin, geometryCenter);
            rotation_matrix *= new Translation(tv);

            //apply transfromations
            for (int t = Transformations.Count - 1; t >= 0; t--)
                rotation_matrix *= Transformations[t];
            
            //translate back
            rotation_matrix *= new Translation(new Vector3D(geometryCenter, Point3D.Origin));    

            return rotation_matrix;
        }

        /// <summary>
        /// Uses the same stack order but no centring, so rotations act about the world origin.
        /// </summary>
        public Transformation getTransformationMatrixWithoutTranslations()
        {
            Transformation rotation_matrix = new Transformation(1);

            //apply transformations
            for (int t = Transformations.Count - 1; t >= 0; t--)
                rotation_matrix *= Transformations[t];

            return rotation_matrix;
        }

        /// <summary>
        /// The new entry is appended last, so it is applied after all earlier ones.
        /// </summary>
        public void AddTransformation(Transformation transf)
        {
            //clone to avoid reference errors because we are passing in ref objects that might change while we are comparing
            Transformations.Add(transf.Clone() as Transformation);
        }

        /// <summary>
        /// Undoes the most recent AddTransformation, and does nothing when the stack is empty.
        /// </summary>
        public void RemoveTransformation()
        {
            var trans = Transformations.LastOrDefault();
            if (trans != null)
                Transformations.Remove(trans);
        }

        /// <summary>
        /// CleanEntity must be set on the first call, because that is when the baseline is
        /// captured. Later calls ignore the current CleanEntity and always start from the baseline.
        /// </summary>
        public void ReconstructEntities()
        {
            if (untransformedCleanEntity == null)
                untransformedCleanEntity = CleanEntity.Clone() as Entity;

            Entity transformedEntity = untransformedCleanEntity.Clone() as Entity;

            transformedEntity.TransformBy(getTransformationMatrix());
            
            setCleanEntity(transformedEntity, false, true);
          
            updateOriginalEntityFromClean(false);
        }

        /// <summary>
        /// Stores the entity as given, without cloning, so changes made to it later show up in the
        /// next ReconstructEntities.
        /// </summary>
        public void setUntransformedCleanEntity(Entity cleanEnt)
        {
            untransformedCleanEntity = cleanEnt;
        }

        /// <summary>
        /// Builds a regular grid of X*Y*Z points including both corners. For example, with 40
        /// points over 0..78 the step is 78/39 = 2. A count of 1 gives a single plane at the first
        /// corner.
        /// </summary>
        public override void ConstructFieldPoints()
        {
            // Capacity is the full lattice size, which is 64000 points at the default of 40 per
            // axis.
            List<Point3D> newStressPoints = new List<Point3D>(_gridSpacingX * _gridSpacingY * _gridSpacingZ);
            // Max(1, count - 1) stops a count of 1 from dividing by zero. The step then equals the
            // full side length, but only index 0 is used.
            var delX = (BoxParameters.Corner1.X - BoxParameters.Corner0.X) / System.Math.Max(1, _gridSpacingX - 1);
            var delY = (BoxParameters.Corner1.Y - BoxParameters.Corner0.Y) / System.Math.Max(1, _gridSpacingY - 1);
            var delZ = (BoxParameters.Corner1.Z - BoxParameters.Corner0.Z) / System.Math.Max(1, _gridSpacingZ - 1);

            for (int xCount = 0; xCount < _gridSpacingX; xCount++)
                for (int yCount = 0; yCount < _gridSpacingY; yCount++)
                    for (int zCount = 0; zCount < _gridSpacingZ; zCount++)
                        newStressPoints.Add
                                (new Point3D(
                                    BoxParameters.Corner0.X + xCount * delX,
                                    BoxParameters.Corner0.Y + yCount * delY,
                                    BoxParameters.Corner0.Z + zCount * delZ));

            // Since this points are only the stress points, we need to apply the transformation matrix ourselves
            Transformation rotation_matrix = getTransformationMatrix();
            newStressPoints.ForEach
                (pt => pt.TransformBy(rotation_matrix));

            // Construct the clean stresspointsonoutline to dovetail with the fieldpointbox 
            ConstructCleanStressGridPointsOnOutline(BoxParameters, delX, delY, delZ);

            // Publishes the list through the WPF dispatcher so the CleanFieldPoints setter runs on
            // the UI thread. Invoke waits for it, so the points are in place when this method
            // returns.
            Application.Current.Dispatcher.Invoke(() => CleanFieldPoints = newStressPoints);
        }

        /// <summary>
        /// The base getter calls this lazily when no edge points exist yet. It recomputes the
        /// per-axis steps and delegates to the overload below.
        /// </summary>
        protected override void ConstructCleanStressGridPointsOnOutline()
        {
            var delX = (BoxParameters.Corner1.X - BoxParameters.Corner0.X) / (_gridSpacingX - 1);
            var delY = (BoxParameters.Corner1.Y - BoxParameters.Corner0.Y) / (_gridSpacingY - 1);
            var delZ = (BoxParameters.Corner1.Z - BoxParameters.Corner0.Z) / (_gridSpacingZ - 1);
            ConstructCleanStressGridPointsOnOutline(BoxParameters, delX, delY, delZ);
        }

        /// <summary>
        /// Lists the lattice points on the twelve box edges, corners excluded, in untransformed box
        /// coordinates. Each axis adds count - 2 interior points on each of its four parallel
        /// edges. At 40 per axis that is 4 * (38 + 38 + 38) = 456 points, and the axes list holds
        /// one entry per point in the same order.
        /// </summary>
        void ConstructCleanStressGridPointsOnOutline(PrimitiveBoxParameters boxParameters, double xDelta, double yDelta, double zDelta)
        {
            double xSide = boxParameters.Corner1.X - boxParameters.Corner0.X,
                   ySide = boxParameters.Corner1.Y - boxParameters.Corner0.Y;
            // Equals 4 * ((X - 2) + (Y - 2) + (Z - 2)), so the counts must sum to at least 6 to
            // give a valid capacity.
            int outlineSize = 4 * (_gridSpacingX + _gridSpacingY + _gridSpacingZ - 6);

            CleanStressGridPointsOnOutline = new List<Point3D>(outlineSize);
            StressBoxLineDrawingAxes = new List<List<eStressGridLineAxis>>(outlineSize);
            for (int x = 1; x < _gridSpacingX - 1; x++)
            {
                // These are the edges parallel to X. The first two lie at Corner0.Z on the low and
                // high Y sides. The next two lie at Corner1.Z and walk back from Corner1, which
                // reaches the same interior x values.
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X + x * xDelta, boxParameters.Corner0.Y, boxParameters.Corner0.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X + x * xDelta, boxParameters.Corner0.Y + ySide, boxParameters.Corner0.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X - x * xDelta, boxParameters.Corner1.Y, boxParameters.Corner1.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X - x * xDelta, boxParameters.Corner1.Y - ySide, boxParameters.Corner1.Z));
                // Each point records the two axes perpendicular to its edge. Repeat adds the same
                // list instance four times, so those four entries share one object.
                StressBoxLineDrawingAxes.AddRange(Enumerable.Repeat(new List<eStressGridLineAxis>() { eStressGridLineAxis.Z, eStressGridLineAxis.Y }, 4));
            }
            for (int y = 1; y < _gridSpacingY - 1; y++)
            {
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X, boxParameters.Corner0.Y + y * yDelta, boxParameters.Corner0.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X + xSide, boxParameters.Corner0.Y + y * yDelta, boxParameters.Corner0.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X, boxParameters.Corner1.Y - y * yDelta, boxParameters.Corner1.Z));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X - xSide, boxParameters.Corner1.Y - y * yDelta, boxParameters.Corner1.Z));
                StressBoxLineDrawingAxes.AddRange(Enumerable.Repeat(new List<eStressGridLineAxis>() { eStressGridLineAxis.Z, eStressGridLineAxis.X }, 4));
            }
            for (int z = 1; z < _gridSpacingZ - 1; z++)
            {
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X, boxParameters.Corner0.Y, boxParameters.Corner0.Z + z * zDelta));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner0.X, boxParameters.Corner0.Y + ySide, boxParameters.Corner0.Z + z * zDelta));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X, boxParameters.Corner1.Y, boxParameters.Corner1.Z - z * zDelta));
                CleanStressGridPointsOnOutline.Add(new Point3D(boxParameters.Corner1.X, boxParameters.Corner1.Y - ySide, boxParameters.Corner1.Z - z * zDelta));
                StressBoxLineDrawingAxes.AddRange(Enumerable.Repeat(new List<eStressGridLineAxis>() { eStressGridLineAxis.X, eStressGridLineAxis.Y }, 4));
            }
        }
        /// <summary>
        /// Refinement uses the transformed clean entity, so the refined region follows the box
        /// after rotation.
        /// </summary>
        public Entity RefinementRegion => CleanEntity;
        /// <summary>
        /// Fixed settings: no absolute element size (-1), relative element size 4, with uniform
        /// distribution.
        /// </summary>
        public MeshRefinementSettings RefinementSettings => new MeshRefinementSettings(absolute_size: -1, relative_size: 4, MeshRefinementSettings.DistributionType.UNIFORM);
        /// <summary>
        /// Refinement applies only while RefineAroundStressGrid is on.
        /// </summary>
        public bool Active => RefineAroundStressGrid;
    }
}
