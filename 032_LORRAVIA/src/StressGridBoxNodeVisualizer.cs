/*
 * Builds the Eyeshot line entities that draw a box-shaped stress grid: a lattice of grid lines
 * across the box faces, and short tick marks through each outline point. The constructor picks or
 * builds box view options, sets the tick half-length from the box's smallest side, and subscribes
 * to the node's extended property-change event so that length is recomputed when the box or its
 * spacings change. disconnectListeners removes that subscription. Both construction methods build
 * lines in box-local coordinates and then apply the node's transformation matrix, and each line
 * carries the parent view as EntityData.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Translators;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Linq;

namespace LORRAVIA
{
    public class StressGridBoxNodeVisualizer : StressGridNodeVisualizer
    {
        /// <summary>
        /// Casts the base StressNode and yields null if it is not a box node. The members below
        /// dereference it without a check, so this visualizer relies on being given a
        /// StressGridBoxFieldPointNode.
        /// </summary>
        public StressGridBoxFieldPointNode StressBoxNode
        {
            get
            {
                return StressNode as StressGridBoxFieldPointNode;
            }
        }

        private const String defaultMeshEnableLabel = "Grid lines";

        public StressGridBoxNodeVisualizer(CADProjectViewContext CADContext, GeometryNode stressNode, StressGridFieldPointNodeView parentView, System.Windows.Media.Color entityColor, StressGridViewOptions viewOptions = null, bool inResultsView = false)
            : base(CADContext, stressNode, parentView, entityColor)
        {
            //keep this above the below initialisation, because that sets the view options to those stored in the view, requiring the view to have already been set in a vie for setting things to visible
            if (viewOptions != null)
            {
                // Options that are already of the box type are kept as passed. Any other options
                // are copied into a new box options object that uses the default label but keeps
                // their colour, mesh flag and visualization setting.
                if (viewOptions is StressGridBoxViewOptions)
                {
                    ViewOptions = viewOptions;
                }
                else
                {
                    ViewOptions = new StressGridBoxViewOptions(defaultMeshEnableLabel, viewOptions.StressGridPointsColor, viewOptions.IsMeshOptionChecked,
                    viewOptions.stress_grid_visualization, inResultsView);
                }
            }
            else
            {
                // With no options given, the grid shows edges only, mesh lines start unchecked and
                // the points take the entity colour.
                ViewOptions = new StressGridBoxViewOptions(defaultMeshEnableLabel, entityColor, false, StressGridVisualizationSetting.EDGES_ONLY, inResultsView);
            }

            // Runs before subscribing so the tick length matches the current box even if no
            // property ever changes afterwards.
            UpdateLineDelta();
            // The node's event holds a reference to this handler until disconnectListeners removes
            // it, so a dropped visualizer keeps receiving updates until that call.
            StressBoxNode.PropertyChangedExtended += UpdateLineDeltaHandler;
        }

        private void UpdateLineDeltaHandler(object sender, PropertyChangedExtendedEventArgs args)
        {
            String propName = args.PropertyName;
            // Only these four property names trigger a recompute; any other change leaves the tick
            // length as it is.
            if (propName == "GeometryPrimitiveParameters" || propName == "GridSpacingX" || propName == "GridSpacingY" || propName == "GridSpacingZ")
            {
                UpdateLineDelta();
            }
        }

        private void UpdateLineDelta()
        {
            PrimitiveBoxParameters box = StressBoxNode.BoxParameters;
            // The tick half-length is one fiftieth of the smallest side. For example, a 10 x 4 x
            // 20 box gives 4 / 50 = 0.08, so each tick spans 0.16. A zero-size side gives
            // zero-length ticks.
            double minSize = Math.Min(box.SizeOfX(), Math.Min(box.SizeOfY(), box.SizeOfZ()));
            edgeLineDelta = minSize / 50;
        }

        protected override double edgeLineDelta
        {
            get { return _edgeLineDelta; }
            set { _edgeLineDelta = value; }
        }
        /// <summary>
        /// The value 0.2 only holds until the constructor calls UpdateLineDelta.
        /// </summary>
        private double _edgeLineDelta = 0.2;


        public override void disconnectListeners()
        {
            StressBoxNode.PropertyChangedExtended -= UpdateLineDeltaHandler;
        }


        public override List<Entity> ConstructMeshLineEntities()
        {
            // Each grid plane yields four lines, so the capacity equals what the three helpers
            // add: spacings 3, 4 and 5 reserve 4 * 12 = 48 entries.
            List<Entity> allLineEntities = new List<Entity>(4 * (StressBoxNode.GridSpacingX + StressBoxNode.GridSpacingY + StressBoxNode.GridSpacingZ));

            PrimitiveBoxParameters boxParams = StressBoxNode.BoxParameters;

            // GridSpacing counts grid planes including both faces, hence the divide by count minus
            // one: 5 planes across 0..8 give a step of 2 at 0, 2, 4, 6, 8. A spacing of 1 gives
            // a single plane at the first corner.
            double xDelta = (boxParams.Corner1.X - boxParams.Corner0.X) / Math.Max(1, StressBoxNode.GridSpacingX - 1);
            // Math.Max keeps the divisor at least 1, so a spacing of 0 or 1 cannot divide by zero.
            // A spacing of 0 also makes the helper loop add nothing.
            double yDelta = (boxParams.Corner1.Y - boxParams.Corner0.Y) / Math.Max(1, StressBoxNode.GridSpacingY - 1);
            double zDelta = (boxParams.Corner1.Z - boxParams.Corner0.Z) / Math.Max(1, StressBoxNode.GridSpacingZ - 1);

            // These are the full extents, used as the lengths of the lines each helper draws
            // across the faces.
            double xSize = boxParams.Corner1.X - boxParams.Corner0.X;
            double ySize = boxParams.Corner1.Y - boxParams.Corner0.Y;
            double zSize = boxParams.Corner1.Z - boxParams.Corner0.Z;

            AddMeshLineEntitiesVaryingInX(allLineEntities, boxParams.Corner0,
                ySize, zSize, xDelta);

            AddMeshLineEntitiesVaryingInY(allLineEntities, boxParams.Corner0,
                xSize, zSize, yDelta);
            AddMeshLineEntitiesVaryingInZ(allLineEntities, boxParams.Corner0,
                xSize, ySize, zDelta);

            // Lines are built axis-aligned from Corner0 and placed by the node's transformation
            // only here, so a moved or rotated box needs no change in the helpers.
            Transformation transf_matrix = StressBoxNode.getTransformationMatrix();
            allLineEntities.ForEach(line => line.TransformBy(transf_matrix));

            foreach (Entity line in allLineEntities)
            {
                // byEntity makes Eyeshot use the colour set on each line rather than one taken
                // from its layer.
                line.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                line.Color = LineEntityColorAsDrawingColor;
            }

            return allLineEntities;
        }

        /// <summary>
        /// For each of the GridSpacingX planes at position x, adds the four sides of the rectangle
        /// where that plane cuts the box. Two lines run along Z at the low and high Y faces, and
        /// two run along Y at the low and high Z faces. For example, a 0..8 box with spacing 5
        /// gives planes at x = 0, 2, 4, 6 and 8, which is 20 lines.
        /// </summary>
        private void AddMeshLineEntitiesVaryingInX(List<Entity> allLineEntities, Point3D Corner0, double ySize, double zSize, double xDelta)
        {
            for (int i = 0; i < StressBoxNode.GridSpacingX; ++i)
            {
                double x = Corner0.X + i * xDelta;
                allLineEntities.Add(new Line(new Point3D(x, Corner0.Y, Corner0.Z),
                    new Point3D(x, Corner0.Y, Corner0.Z + zSize)) { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(x, Corner0.Y + ySize, Corner0.Z),
                    new Point3D(x, Corner0.Y + ySize, Corner0.Z + zSize))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(x, Corner0.Y, Corner0.Z),
                   new Point3D(x, Corner0.Y + ySize, Corner0.Z))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(x, Corner0.Y, Corner0.Z + zSize),
                   new Point3D(x, Corner0.Y + ySize, Corner0.Z + zSize))
                { EntityData = _parentView });
            }
        }
        /// <summary>
        /// Same pattern for planes across Y. Each plane gets two lines along X at the low and high
        /// Z faces, and two lines along Z at the low and high X faces.
        /// </summary>
        private void AddMeshLineEntitiesVaryingInY(List<Entity> allLineEntities, Point3D Corner0, double xSize, double zSize, double yDelta)
        {
            for (int i = 0; i < StressBoxNode.GridSpacingY; ++i)
            {
                double y = Corner0.Y + i * yDelta;
                allLineEntities.Add(new Line(new Point3D(Corner0.X, y, Corner0.Z),
                    new Point3D(Corner0.X + xSize, y, Corner0.Z))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X, y, Corner0.Z + zSize),
                    new Point3D(Corner0.X + xSize, y, Corner0.Z + zSize))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X, y, Corner0.Z),
                    new Point3D(Corner0.X, y, Corner0.Z + zSize))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X + xSize, y, Corner0.Z),
                   new Point3D(Corner0.X + xSize, y, Corner0.Z + zSize))
                { EntityData = _parentView });
            }

        }
        /// <summary>
        /// Same pattern for planes across Z. Each plane gets two lines along X at the low and high
        /// Y faces, and two lines along Y at the low and high X faces.
        /// </summary>
        private void AddMeshLineEntitiesVaryingInZ(List<Entity> allLineEntities, Point3D Corner0, double xSize, double ySize, double zDelta)
        {
            for (int i = 0; i < StressBoxNode.GridSpacingZ; ++i)
            {
                double z = Corner0.Z + i * zDelta;
                allLineEntities.Add(new Line(new Point3D(Corner0.X, Corner0.Y, z),
                    new Point3D(Corner0.X + xSize, Corner0.Y, z))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X, Corner0.Y + ySize, z),
                    new Point3D(Corner0.X + xSize, Corner0.Y + ySize, z))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X, Corner0.Y, z),
                    new Point3D(Corner0.X, Corner0.Y + ySize, z))
                { EntityData = _parentView });
                allLineEntities.Add(new Line(new Point3D(Corner0.X + xSize, Corner0.Y, z),
                   new Point3D(Corner0.X + xSize, Corner0.Y + ySize, z))
                { EntityData = _parentView });
            }
        }


        /// <summary>
        /// Draws a short tick through each outline point for every axis listed against that point,
        /// so a point may get zero to several ticks.
        /// </summary>
        public override List<Entity> ConstructEdgeLineEntities()
        {

            // Axes are looked up by the same index i as the points, so StressBoxLineDrawingAxes
            // needs at least as many entries as this point list.
            List<Point3D> boxPoints = StressNode.CleanStressGridPointsOnOutline;
            // The capacity assumes one tick per point; the list grows when a point lists several
            // axes.
            List<Entity> lineEntities = new List<Entity>(boxPoints.Count);

            List<List<eStressGridLineAxis>> axes = StressBoxNode.StressBoxLineDrawingAxes;

            for (int i = 0; i < boxPoints.Count; ++i)
            {
                for (int j = 0; j < axes[i].Count; j++)
                {
                    switch (axes[i][j])
                    {
                        case eStressGridLineAxis.X:
                            // The tick runs edgeLineDelta to either side of the point along the
                            // chosen axis. For example, a delta of 0.08 at x = 2 gives a line from
                            // 1.92 to 2.08.
                            lineEntities.Add(new Line(new Point3D(boxPoints[i].X - edgeLineDelta, boxPoints[i].Y, boxPoints[i].Z),
                            new Point3D(boxPoints[i].X + edgeLineDelta, boxPoints[i].Y, boxPoints[i].Z)) { EntityData = _parentView });
                            break;
                        case eStressGridLineAxis.Y:
                            lineEntities.Add(new Line(new Point3D(boxPoints[i].X, boxPoints[i].Y - edgeLineDelta, boxPoints[i].Z),
                            new Point3D(boxPoints[i].X, boxPoints[i].Y + edgeLineDelta, boxPoints[i].Z)) { EntityData = _parentView });
                            break;
                        case eStressGridLineAxis.Z:
                            lineEntities.Add(new Line(new Point3D(boxPoints[i].X, boxPoints[i].Y, boxPoints[i].Z - edgeLineDelta),
                            new Point3D(boxPoints[i].X, boxPoints[i].Y, boxPoints[i].Z + edgeLineDelta)) { EntityData = _parentView });
                            break;
                    }
                }
            }

            // The same transform as for the mesh lines is applied afterwards, so the outline
            // points are treated as being in the same box-local frame.
            Transformation transf_matrix = StressBoxNode.getTransformationMatrix();
            lineEntities.ForEach(line => line.TransformBy(transf_matrix));

            return lineEntities;
        }
    }
}
